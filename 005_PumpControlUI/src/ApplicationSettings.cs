/*
 * Loads and saves an AppSettings object as JSON in AppSettings.json under DataFolder, which
 * defaults to an MPC folder in the machine-wide application data directory. Read and Write are
 * independent static calls that share only that folder and file name. Both catch any exception,
 * log it, and fall back to default settings or false.
 */
using System;
using System.IO;
using System.Text.Json;
using NLog;

namespace PumpControl_UI
{
    public class ApplicationSettings
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static and settable, so a change affects every later Read and Write.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MPC");
        private static string appSettingsFilename = "AppSettings.json";

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Read App settings from File.
        /// </summary>
        public static AppSettings Read()
        {
            try
            {
                var filePath = Path.Combine(DataFolder, appSettingsFilename);
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    // Properties absent from the JSON keep their initializer defaults; a file
                    // holding only the JSON literal null yields null here.
                    return JsonSerializer.Deserialize<AppSettings>(json);
                }
                return new AppSettings();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "AppSettings ReadFromFile error");
                return new AppSettings();
            }
        }

        //--------------------------------------------------------------------------------
        public static bool Write(AppSettings settings)
        {
            try
            {
                var filePath = Path.Combine(DataFolder, appSettingsFilename);
                var json = JsonSerializer.Serialize(settings);
                // DataFolder is not created here; if it is missing the write throws and Write
                // returns false.
                File.WriteAllText(filePath, json);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "AppSettings WriteToFile error. " );
                return false;
            }
        }


    }
}
