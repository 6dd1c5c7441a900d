// Options of the file data logger: how long files are kept and how rows are formatted.
namespace PumpControl.Models
{
    public class DataLoggerSettings
    {
        /// <summary>Files created more than this many months ago are deleted when the logger is built.</summary>
        public int DeleteFilesPeriod { get; set; } = 12;
        /// <summary>Row time-stamp format; "&lt;DS&gt;" is replaced by the data separator (Date and Time columns).</summary>
        public string DateTimeFormat { get; set; } = "yyyy-MM-dd<DS>HH:mm:ss";
        public string DataSeparator { get; set; } = ";";
        public string DecimalSeparator { get; set; } = ".";
        public int Rounding { get; set; } = 2;
    }
}
