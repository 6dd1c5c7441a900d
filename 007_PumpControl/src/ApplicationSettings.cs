/*
 * Loads and saves AppSettings as appsettings.json in DataFolder. Read starts from defaults and
 * replaces them with the file's contents when the file exists. If a fixed external install folder
 * exists, Read then takes the license ID from that folder's license file, or sets it empty when
 * that file is missing. When no settings file existed, Read writes the result so later runs find
 * one. Any failure is logged and yields fresh defaults or false instead of an exception.
 */
using System.Text.Json;
using NLog;

namespace PumpControl;

public class ApplicationSettings
{
    /// <summary>
    /// Sits under the machine-wide application data folder; the backslashes make it a Windows path,
    /// and callers may reassign it before calling Read or Write.
    /// </summary>
    public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sample Vendor\\PumpControl\\");

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    public static AppSettings Read()
    {
        try
        {
            var result = new AppSettings();
            var fileName = Path.Combine(DataFolder, "appsettings.json");
            if (File.Exists(fileName))
            {
                var jsonString = File.ReadAllText(fileName);
                result = JsonSerializer.Deserialize<AppSettings>(jsonString);
            }

            // Special case: check for PrimeCare present. If so, and if no licenseId, read from there.
            var primeCare = @"C:\Clinical\PrimeCare";
            var primeCareLicense = Path.Combine(primeCare, @"CPPC", "license.txt");
            if (Directory.Exists(primeCare))
            {
                // Set even when the license file is missing, so the flag records only that the
                // folder exists; the file text is used as-is, trailing newline included.
                result.LicenseIdFromPrimeCare = true;
                if (Path.Exists(primeCareLicense))
                    result.LicenseID = File.ReadAllText(primeCareLicense);
                else
                    result.LicenseID = "";
            }

            // Checked after the folder override, so a first run also saves the license taken from
            // the folder; an existing file is never rewritten here.
            if (!File.Exists(fileName))
            {
                Write(result);
            }

            return result;
        }
        catch (Exception e)
        {
            logger.Error(e,"Unable to read application settings");
            return new AppSettings();
        }
    }

    public static bool Write(AppSettings settings)
    {
        try
        {
            var fileName = Path.Combine(DataFolder, "appsettings.json");
            // CreateDirectory does nothing when the folder already exists and creates any missing
            // parent folders on the first save.
            Directory.CreateDirectory(DataFolder);
            var jsonString = JsonSerializer.Serialize(settings);
            File.WriteAllText(fileName, jsonString);

            return true;
        }
        catch (Exception e)
        {
            logger.Error(e, "Unable to write application settings");
            return false;
        }
    }
}
