// The licence state of the program: loaded or not, and the modules it grants.
namespace PumpControl.Models
{
    public class LicenseData
    {
        public bool IsLoaded { get; set; }
        public bool AutorateIsValid { get; set; }
        public bool CloudExportIsValid { get; set; }
        public string Status { get; set; } = "";
    }
}
