/*
 * Readings result whose samples are the SampleShort form, without the name and unit that Sample
 * adds.
 */
namespace PumpControl.Models.ApiService
{
    public class ReadingsShort : ReadingsBase
    {
        public List<SampleShort> Samples { get; set; } = new List<SampleShort>();
    }
}
