using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace PumpControl_UI
{  
    // Static helper class that handles reading and writing application settings
    public class ApplicationSettings
    {
        public static string DataFolder { get; set; } = @"c:\ProgramData\ExampleVendor\SPC2000\";

        // Method to read and return the settings.
        // Will return null if settings file was not found.
        public static AppSettings Read()
        {
            AppSettings settings = null;
            try
            {
                string configFile = DataFolder + "SPC2000_GUI_CL_settings.json";
                using StreamReader r = new StreamReader(configFile);
                string jsonString = r.ReadToEnd();
                settings = JsonSerializer.Deserialize<AppSettings>(jsonString);

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());

            }

            return settings;
        }

        // Method to save settings in settings file.
        public static bool Write(AppSettings settings)
        {
            // Check if object is null
            if (settings == null)
                return false;

            // Set file path of settings file
            string configFile = DataFolder + "SPC2000_GUI_CL_settings.json";

            try
            {
                // Check if data folder already exists and create it if neccessary
                if (!Directory.Exists(DataFolder))
                    Directory.CreateDirectory(DataFolder);

                var options = new JsonSerializerOptions
                {
                    WriteIndented = true
                };

                // Serialized settings object with help of json serializer
                string jsonString = JsonSerializer.Serialize(settings, options);

                using StreamWriter outputFile = new StreamWriter(configFile);
                outputFile.Write(jsonString);

                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }

            return false;
        }
    }

    // Class that contains multiple settings that get saved in json format.
    public class AppSettings
    {
        public string Language { get; set; }
        public string LicenseID { get; set; }
    }
}
