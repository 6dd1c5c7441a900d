/*
 * The pump settings of one settings file: one DeviceSettings per unit slot (pumps, then boost
 * pumps), alarms, autorate, valve control, window and group-bar settings, units and limits.
 * Read and Write keep it as JSON; a file that is missing or unreadable gives the defaults.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public class MultiPumpSettings
    {
        public const int NUMBER_OF_PUMPS = 34;
        public const int NUMBER_OF_BOOSTPUMPS = 4;
        public const int NUMBER_OF_VALVES_TOTAL = 32;

        public string Language { get; set; } = "en";
        public string LicenseID { get; set; } = "";
        public List<DeviceSettings> DeviceSettings { get; set; } = new List<DeviceSettings>();
        public AlarmsSettings AlarmsSettings { get; set; } = new AlarmsSettings();
        public AutorateSettings AutorateSettings { get; set; } = new AutorateSettings();
        public MultiMissileValveControlSettings MultiMissileValveControlSettings { get; set; } = new MultiMissileValveControlSettings();
        public OptaSystemSettings OptaSystemSettings { get; set; } = new OptaSystemSettings();
        public MeasurementUnitsSettings MeasurementUnitsSettings { get; set; } = new MeasurementUnitsSettings();
        public DataLoggerSettings DataLoggerSettings { get; set; } = new DataLoggerSettings();
        public DbLoggerAndCloudSettings DBLoggerAndCloudSettings { get; set; } = new DbLoggerAndCloudSettings();
        public DataStreamSettings DataStreamSettings { get; set; } = new DataStreamSettings();
        public DataStreamSettings DataStream2Settings { get; set; } = new DataStreamSettings();
        public List<WindowSettings> WindowsSettings { get; set; } = new List<WindowSettings>();
        public bool MultiControlBar1Visible { get; set; } = true;
        public bool MultiControlBar2Visible { get; set; } = true;
        public float OverpressureSetpointLimit { get; set; } = 15000;
        public bool ShowDataTestWindow { get; set; }
        // Screens: pump tile style and size, full screen, diagnostic box, and the pump and diagnostic windows to reopen.
        public int DeviceBoxStyle { get; set; }
        public double ItemsSize { get; set; } = 1;
        public bool FullScreenMode { get; set; }
        public bool DiagnosticBoxVisible { get; set; }
        public List<WindowSettings> SinglePumpWindows { get; set; } = new List<WindowSettings>();
        public List<WindowSettings> DiagnosticWindows { get; set; } = new List<WindowSettings>();

        /// <summary>
        /// The saved size and position of main window windowIndex, if it has one.
        /// </summary>
        public bool GetWindowSizeAndPosition(int windowIndex, out WindowSettings windowSettings)
        {
            windowSettings = windowIndex >= 0 && windowIndex < WindowsSettings.Count ? WindowsSettings[windowIndex] : null;
            return windowSettings != null;
        }

        /// <summary>
        /// The settings of main window windowIndex, created on first use.
        /// </summary>
        public WindowSettings GetWindowSettings(int windowIndex)
        {
            while (WindowsSettings.Count <= windowIndex)
                WindowsSettings.Add(new WindowSettings());
            return WindowsSettings[windowIndex];
        }

        /// <summary>
        /// Fills the unit slots up to NUMBER_OF_PUMPS, each with its index; the last
        /// NUMBER_OF_BOOSTPUMPS slots are boost pumps.
        /// </summary>
        public void CompleteDeviceSettings()
        {
            for (int i = DeviceSettings.Count; i < NUMBER_OF_PUMPS; i++)
            {
                DeviceSettings.Add(new DeviceSettings { DeviceIndex = i, IsBoostPump = i >= NUMBER_OF_PUMPS - NUMBER_OF_BOOSTPUMPS });
            }
        }

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        public static MultiPumpSettings Read(string fileName)
        {
            var settings = JsonSerializer.Deserialize<MultiPumpSettings>(File.ReadAllText(fileName), jsonOptions) ?? new MultiPumpSettings();
            settings.CompleteDeviceSettings();
            return settings;
        }

        public void Write(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonSerializer.Serialize(this, jsonOptions));
        }
    }

    public class MeasurementUnitsSettings
    {
        public int PumpRateDecimalPlaces { get; set; } = 2;
        public int PumpTotalDecimalPlaces { get; set; } = 1;
    }
}
