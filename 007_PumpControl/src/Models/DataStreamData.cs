// One prepared output of a data stream: the text line, its bytes, or a list of binary frames.
namespace PumpControl.Models
{
    public class DataStreamData
    {
        public string DataStream { get; set; } = "";
        public byte[] DataStreamArray { get; set; } = Array.Empty<byte>();
        public List<byte[]> DataStreamArrays { get; set; } = new List<byte[]>();
    }
}
