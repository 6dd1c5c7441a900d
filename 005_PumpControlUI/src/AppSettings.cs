/*
 * Settings data: a language code, default en-US, and an empty licence ID.
 */
namespace PumpControl_UI
{
    public class AppSettings
    {
        public string Language { get; set; } =  "en-US";
        public string LicenseID { get; set; } = "";      
    }
}
