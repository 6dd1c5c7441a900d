/*
 * The program's root, created by the main window with the settings file path, started when the
 * window loads and stopped when it closes. It reads the application and pump settings (writing
 * the defaults on first start), checks the licence, builds one Device per unit slot with the valve
 * control, autorate and diagnostic messages, and starts and stops every link and service. It also
 * computes the combined data of the active pumps per group, and passes messages to the screens.
 */
using NLog;
using PumpControl.Models;
using System.ComponentModel;
using rollcan;
using static PumpControl.Commands.DeviceCommands;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl
{
    public class MultiPumpControl : INotifyPropertyChanged
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public const string DEFAULT_SETTINGS_FILENAME = "default.json";
        public const string LICENSE_FILENAME = "License.json";
        public const string LICENSE_MESSAGE_ID = "License";
        private static readonly string[] GROUPS = { "A", "B", "C", "D" };

        private readonly string settingsFilepath;
        // Written from the links' threads and the window's.
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, double> combinedRateSetpoints_m3min = new();
        // Keeps MultiPumpData current for the data logger, the data streams and the HTTP API while the program runs.
        private Timer combinedDataTimer;
        private bool firstDeviceSettingsLoaded;
        private string hardwareCode;

        public AppSettings AppSettings { get; private set; }
        public MultiPumpSettings Settings { get; private set; }
        public LicenseData License { get; } = new LicenseData();
        public Device[] Devices { get; private set; } = Array.Empty<Device>();
        public MultiMissileValveControl MultiMissileValveControl { get; private set; }
        public OptaSystem OptaSystem { get; private set; }
        public MultiPumpData MultiPumpData { get; } = new MultiPumpData();
        public AutorateControl AutorateControl { get; private set; }
        public MPCDiagnosticMessages DiagnosticMessages { get; private set; }
        private List<DiagMessageModel> _diagMessages = new List<DiagMessageModel>();
        /// <summary>
        /// The program's own messages in the language setting; the Diagnostics window lists them.
        /// </summary>
        public List<DiagMessageModel> DiagMessages
        {
            get => _diagMessages;
            private set { _diagMessages = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DiagMessages))); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        // The CAN adapters (one here), started with the Rolligon CAN pumps and by the Rolligon pump search.
        public List<HandleCAN> handleCANs { get; set; } = new List<HandleCAN> { new HandleCAN() };
        public telnorel.TelnoRel telnoRel { get; set; }
        /// <summary>
        /// The MQTT protocol of the Lime pumps, handed to their links (created with the Lime links).
        /// </summary>
        public PrimeWrapper.ProtocolController ProtocolController { get; set; }
        public DataLogger DataLogger { get; private set; }
        public DataStream DataStream { get; private set; }
        public DataStream DataStream2 { get; private set; }
        public DbLoggerAndCloud DBLoggerAndCloud { get; private set; }
        public ApiService ApiService { get; private set; }
        private List<ExtensionDeviceControlBase> extensionDevices = new List<ExtensionDeviceControlBase>();

        /// <summary>
        /// Where the settings files live: the application data folder.
        /// </summary>
        public string MPCDataFolder => ApplicationSettings.DataFolder;
        /// <summary>
        /// Set by Save As: the settings are then written to this file instead.
        /// </summary>
        public string AlternativeSettingsFilepath { get; set; }
        public bool IsStarted { get; private set; }

        public delegate void PopupMessageEvent(string message);
        public event PopupMessageEvent PopupMessage;
        public delegate void FirstDeviceSettingsLoadedEvent(object sender);
        public event FirstDeviceSettingsLoadedEvent FirstDeviceSettingsLoaded;

        public MultiPumpControl(string settingsFilepath)
        {
            this.settingsFilepath = string.IsNullOrWhiteSpace(settingsFilepath) ? null : settingsFilepath;
            AppSettings = ApplicationSettings.Read();
            Settings = ReadSettings();
            DiagnosticMessages = new MPCDiagnosticMessages(Settings, "MPC");
            DiagnosticMessages.DiagnosticMessagesChanged += DiagnosticMessages_MessagesChanged;

            // Waited for off the calling (window) thread, whose context the licence check's await would return to.
            Task.Run(CheckLicense).GetAwaiter().GetResult();

            MultiMissileValveControl = new MultiMissileValveControl(this, Settings.MultiMissileValveControlSettings);
            AutorateControl = new AutorateControl(this);
            OptaSystem = new OptaSystem(this, Settings.OptaSystemSettings, ref extensionDevices);
            if (Settings.DeviceSettings.Any(s => s.Enabled && s.CommType == DeviceSettings.CommTypes.MELVARIA))
                telnoRel = new telnorel.TelnoRel(ApplicationSettings.DataFolder);
            // The Lime links' ProtocolController and the services are created here, before the devices.
            if (Settings.DeviceSettings.Any(s => s.CommType == DeviceSettings.CommTypes.LimeMqtt))
                ProtocolController = new PrimeWrapper.ProtocolController(AppSettings.LimeServerAddress, AppSettings.LimeServerPort,
                    $"{{\"Address\":\"{AppSettings.LimeServerAddress}\",\"Port\":{AppSettings.LimeServerPort}}}");

            Devices = Settings.DeviceSettings.Select(s => new Device(this, s, License, handleCANs, ProtocolController, telnoRel)).ToArray();
            foreach (var device in Devices)
                device.DeviceSettingsLoaded += Device_DeviceSettingsLoaded;
            DataLogger = new DataLogger(this);
            DataStream = new DataStream(this, Settings.DataStreamSettings, DataStream.DataStreamModes.Job);
            DataStream2 = new DataStream(this, Settings.DataStream2Settings, DataStream.DataStreamModes.Units);
            DBLoggerAndCloud = new DbLoggerAndCloud(this);
            ApiService = new ApiService(this);
        }

        #region settings
        public string GetDefaultSettingsFolder() => MPCDataFolder;

        public string GetSettingsFilepath()
        {
            return AlternativeSettingsFilepath ?? settingsFilepath ?? Path.Combine(GetDefaultSettingsFolder(), DEFAULT_SETTINGS_FILENAME);
        }

        /// <summary>
        /// Reads the settings file; on first start (no file) the defaults are written to it.
        /// </summary>
        private MultiPumpSettings ReadSettings()
        {
            string fileName = GetSettingsFilepath();
            var settings = new MultiPumpSettings();
            settings.CompleteDeviceSettings();
            if (File.Exists(fileName))
            {
                try
                {
                    return MultiPumpSettings.Read(fileName);
                }
                catch (Exception e)
                {
                    logger.Error(e, $"Unable to read the settings {fileName}; defaults are used");
                    return settings;
                }
            }
            settings.Language = AppSettings.Language;
            SaveSettings(settings, fileName);
            return settings;
        }

        public void SaveSettings()
        {
            SaveSettings(Settings, GetSettingsFilepath());
        }

        private static void SaveSettings(MultiPumpSettings settings, string fileName)
        {
            try
            {
                settings.Write(fileName);
            }
            catch (Exception e)
            {
                logger.Error(e, $"Unable to write the settings {fileName}");
            }
        }
        #endregion

        #region licence
        /// <summary>
        /// Validates the licence file of the licence ID (the saved file, else one downloaded from the
        /// licence server) for this computer's hardware code, and fills License. Its status is shown
        /// as a diagnostic message while the program is unlicensed.
        /// </summary>
        public async Task CheckLicense()
        {
            var status = dmsl.LicenseLibrary.Statuses.Null;
            dmsl.Models.LicenseType licenseType = null;
            try
            {
                string licenseId = AppSettings.LicenseID;
                string hwCode = GetHardwareCode();
                string licenseFile = Path.Combine(MPCDataFolder, LICENSE_FILENAME);
                string content = File.Exists(licenseFile) ? File.ReadAllText(licenseFile) : "";
                if (string.IsNullOrEmpty(hwCode))
                    status = dmsl.LicenseLibrary.Statuses.HardwareCodeIsEmpty;
                else if (string.IsNullOrEmpty(content) && !dmsl.LicenseLibrary.DownloadLicenseFile(licenseId, hwCode, Version, out content, out status))
                    content = "";
                if (!string.IsNullOrEmpty(content))
                {
                    licenseType = await dmsl.LicenseLibrary.ValidateLicenseAsync(licenseId, hwCode, content);
                    status = licenseType.LicenseStatus;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Licence check failed");
            }
            bool valid = status == dmsl.LicenseLibrary.Statuses.OK && licenseType != null;
            License.IsLoaded = valid && licenseType.AnyModuleValid;
            License.AutorateIsValid = valid && licenseType.Module(dmsl.Models.LicenseType.AppModules.Autorate).IsValid;
            License.CloudExportIsValid = valid && licenseType.Module(dmsl.Models.LicenseType.AppModules.CloudExport).IsValid;
            License.Status = status.ToString();
            DiagnosticMessages.SetOrUpdateDiagnosticMessage(LICENSE_MESSAGE_ID, MessageSources.System, MessageType.Warning, !License.IsLoaded, $"Unlicensed: {License.Status}");
            logger.Info($"Licence: loaded={License.IsLoaded} status={License.Status}");
        }

        /// <summary>
        /// Applies the licence: downloads the licence file for the licence ID, saves it and checks it.
        /// </summary>
        public void ExecuteLicense()
        {
            try
            {
                if (dmsl.LicenseLibrary.DownloadLicenseFile(AppSettings.LicenseID, GetHardwareCode(), Version, out string content, out var status))
                {
                    Directory.CreateDirectory(MPCDataFolder);
                    File.WriteAllText(Path.Combine(MPCDataFolder, LICENSE_FILENAME), content);
                }
                else
                {
                    logger.Warn($"Licence download failed: {status}");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Licence download failed");
            }
            Task.Run(CheckLicense).GetAwaiter().GetResult();
        }

        public string GetHardwareCode()
        {
            if (hardwareCode == null)
            {
                try
                {
                    dmsl.LicenseLibrary.GenerateHardwareCode(out hardwareCode, out _);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Hardware code cannot be generated");
                }
                hardwareCode ??= "";
            }
            return hardwareCode;
        }

        private static string Version => typeof(MultiPumpControl).Assembly.GetName().Version?.ToString() ?? "";
        #endregion

        #region start and stop
        public void Start()
        {
            if (ActiveDevices.Any(d => d.DeviceSettings.CommType == DeviceSettings.CommTypes.RolligonCAN))
                foreach (var handleCAN in handleCANs)
                    handleCAN.Start();
            if (telnoRel != null)
                _ = telnoRel.StartAsync();
            foreach (var device in ActiveDevices.Where(d => d.DeviceComm != null && d.DeviceSettings.CommType != DeviceSettings.CommTypes.LimeMqtt))
                device.Start();
            if (ProtocolController != null)
                _ = Task.Run(StartLimeUnitsAsync);
            MultiMissileValveControl.Start();
            OptaSystem.Start();
            DataLogger.Start();
            DataStream.Start();
            DataStream2.Start();
            _ = ApiService.StartAsync(AppSettings.ApiServicePort);
            combinedDataTimer = new Timer(_ => GetCombinedData(), null, 0, 500);
            IsStarted = true;
            logger.Info($"Started with {ActiveDevices.Length} active units");
        }

        public void Stop()
        {
            combinedDataTimer?.Dispose();
            foreach (var device in ActiveDevices)
                device.Stop();
            MultiMissileValveControl.Stop();
            OptaSystem.Stop();
            DataLogger.Stop();
            DataStream.Stop();
            DataStream2.Stop();
            DBLoggerAndCloud.Stop();
            // Waited for off the calling (window) thread, so their continuations can't wait for it.
            Task.Run(ApiService.StopAsync).GetAwaiter().GetResult();
            if (telnoRel != null)
                Task.Run(telnoRel.StopAsync).GetAwaiter().GetResult();
            if (ProtocolController != null)
            {
                Task.Run(ProtocolController.StopServerAsync).GetAwaiter().GetResult();
                ProtocolController.Dispose();
            }
            foreach (var handleCAN in handleCANs)
                handleCAN.Stop();
            IsStarted = false;
            logger.Info("Stopped");
        }

        /// <summary>
        /// Starts the Lime unit server and its client off the calling thread, then adds each active Lime unit to
        /// the server and starts its link once added. A failure is reported on the units it concerns.
        /// </summary>
        private async Task StartLimeUnitsAsync()
        {
            var limeUnits = ActiveDevices.Where(d => d.DeviceSettings.CommType == DeviceSettings.CommTypes.LimeMqtt).ToArray();
            try
            {
                if (!await ProtocolController.StartServerAsync() || !await ProtocolController.StartClientAsync())
                {
                    LimeStartFailed(limeUnits, $"The Lime unit server on {AppSettings.LimeServerAddress}:{AppSettings.LimeServerPort} could not be started");
                    return;
                }
                foreach (var device in limeUnits)
                {
                    if (await ProtocolController.AddDeviceToServerAsync(((Comm.Lime.LimeMqtt)device.DeviceComm).PumpId, device.DeviceSettings.IP) == "failed")
                        LimeStartFailed(new[] { device }, "The unit could not be added to the Lime unit server");
                    else
                        device.Start();
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "The Lime unit server could not be started");
                LimeStartFailed(limeUnits, "The Lime unit server could not be started: " + e.Message);
            }
        }

        private void LimeStartFailed(IEnumerable<Device> units, string message)
        {
            foreach (var device in units)
            {
                device.DeviceData.ErrorMessage = device.LogPrefix + message;
                device.DeviceData.ConnectingFailed = true;
                LogMsg(device.LogPrefix + message, MessageSources.Interface, MessageType.Error, true);
            }
        }

        private void Device_DeviceSettingsLoaded(object sender)
        {
            if (firstDeviceSettingsLoaded) return;
            firstDeviceSettingsLoaded = true;
            MultiPumpData.FirstLoadedSettingsDeviceData = ((Device)sender).DeviceData;
            FirstDeviceSettingsLoaded?.Invoke(sender);
        }
        #endregion

        #region devices
        /// <summary>
        /// Enabled units with a link type.
        /// </summary>
        public Device[] ActiveDevices => Devices.Where(d => d.DeviceSettings.Enabled && d.DeviceSettings.CommType != DeviceSettings.CommTypes.None).ToArray();
        public Device[] ActiveDevicesOnlyPumps => ActiveDevices.Where(d => !d.DeviceSettings.IsBoostPump).ToArray();
        public IEnumerable<Device> ActiveDevicesOnlyPumpsOnlyRunning => ActiveDevicesOnlyPumps.Where(d => d.DeviceData.EngineIsRunning);
        public Device[] ConnectedPumps => ActiveDevicesOnlyPumps.Where(d => d.DeviceData.Connected).ToArray();

        /// <summary>
        /// Active pumps whose group is among the selected ones: "ABCD" selects A to D, "-" none.
        /// </summary>
        public IEnumerable<Device> ActiveDevicesInGroup(string group)
        {
            return ActiveDevicesOnlyPumps.Where(d => !string.IsNullOrEmpty(d.DeviceSettings.Group) && group != null && group.Contains(d.DeviceSettings.Group));
        }

        /// <summary>
        /// Active units per main window (DeviceSettings.WindowIndex).
        /// </summary>
        public Device[][] ActiveDevicesWindow
        {
            get
            {
                var active = ActiveDevices;
                int windows = active.Length == 0 ? 1 : active.Max(d => d.DeviceSettings.WindowIndex) + 1;
                return Enumerable.Range(0, windows).Select(w => active.Where(d => d.DeviceSettings.WindowIndex == w).ToArray()).ToArray();
            }
        }

        /// <summary>
        /// The pump configuration may change (and the program restart) only while no engine runs.
        /// </summary>
        public bool CanChangePumpConfiguration => !ActiveDevices.Any(d => d.DeviceData.EngineIsRunning);

        /// <summary>
        /// Remembers the group chosen on group bar 1 or 2 of a main window.
        /// </summary>
        public void SelectedGroupChanged(int mpcControlBarID, int windowIndex, string group)
        {
            if (mpcControlBarID == 1) Settings.GetWindowSettings(windowIndex).SelectedGroup1 = group;
            else if (mpcControlBarID == 2) Settings.GetWindowSettings(windowIndex).SelectedGroup2 = group;
        }

        /// <summary>
        /// Remembers the unit shown in the details of a main window.
        /// </summary>
        public void DeviceDetailsDeviceSelectedChanged(int windowIndex, Device device)
        {
            if (device != null) Settings.GetWindowSettings(windowIndex).DeviceIndex = device.DeviceSettings.DeviceIndex;
        }

        /// <summary>
        /// The program's own channels: the combined data of MultiPumpData.
        /// </summary>
        public List<ChannelModel> DasChannels => CombinedChannels.ToList();
        #endregion

        #region combined data
        private IEnumerable<ChannelModel> CombinedChannels
        {
            get
            {
                var d = MultiPumpData;
                return new[] { d.PressureMax, d.PressureAverage, d.CombinedPumpRate, d.CombinedPumpTotal,
                    d.PressureMaxA, d.PressureAverageA, d.CombinedPumpRateA, d.CombinedPumpTotalA,
                    d.PressureMaxB, d.PressureAverageB, d.CombinedPumpRateB, d.CombinedPumpTotalB,
                    d.PressureMaxC, d.PressureAverageC, d.CombinedPumpRateC, d.CombinedPumpTotalC,
                    d.PressureMaxD, d.PressureAverageD, d.CombinedPumpRateD, d.CombinedPumpTotalD };
            }
        }

        /// <summary>
        /// Computes the combined data of the connected pumps (all, then groups A to D) and returns it
        /// in DasChannels order.
        /// </summary>
        public float[] GetCombinedData()
        {
            var d = MultiPumpData;
            SetCombined(ConnectedPumps, d.PressureMax, d.PressureAverage, d.CombinedPumpRate, d.CombinedPumpTotal);
            SetCombined(ConnectedInGroup("A"), d.PressureMaxA, d.PressureAverageA, d.CombinedPumpRateA, d.CombinedPumpTotalA);
            SetCombined(ConnectedInGroup("B"), d.PressureMaxB, d.PressureAverageB, d.CombinedPumpRateB, d.CombinedPumpTotalB);
            SetCombined(ConnectedInGroup("C"), d.PressureMaxC, d.PressureAverageC, d.CombinedPumpRateC, d.CombinedPumpTotalC);
            SetCombined(ConnectedInGroup("D"), d.PressureMaxD, d.PressureAverageD, d.CombinedPumpRateD, d.CombinedPumpTotalD);
            var result = CombinedChannels.Select(c => c.Value).ToArray();
            Helper.ReplaceNanAndInfinityValues(ref result);
            return result;
        }

        private Device[] ConnectedInGroup(string group) => ConnectedPumps.Where(p => p.DeviceSettings.Group == group).ToArray();

        private static void SetCombined(Device[] pumps, ChannelModel pressureMax, ChannelModel pressureAverage, ChannelModel rate, ChannelModel total)
        {
            if (pumps.Length > 0)
            {
                foreach (var channel in new[] { pressureMax, pressureAverage })
                    channel.SetUnit(pumps[0].DeviceData.PumpDischargePressure.Unit);
                rate.SetUnit(pumps[0].DeviceData.PumpRate.Unit);
                total.SetUnit(pumps[0].DeviceData.PumpTotal.Unit);
            }
            pressureMax.Value = pumps.Length == 0 ? 0 : pumps.Max(p => p.DeviceData.PumpDischargePressure.Value);
            pressureAverage.Value = pumps.Length == 0 ? 0 : pumps.Average(p => p.DeviceData.PumpDischargePressure.Value);
            rate.Value = pumps.Sum(p => p.DeviceData.PumpRate.Value);
            total.Value = pumps.Sum(p => p.DeviceData.PumpTotal.Value);
        }

        /// <summary>
        /// The combined measured rate of a group, in m3/min: the sum of its pumps' rates.
        /// </summary>
        public double GetCombinedRate_m3min(string group)
        {
            return ActiveDevicesInGroup(group).Sum(d => d.DeviceData.CalculatedPumpRateFeedback_m3min);
        }

        public double GetCombinedRateSetpoint_m3min(string group)
        {
            return combinedRateSetpoints_m3min.TryGetValue(group ?? "", out double setpoint) ? setpoint : 0;
        }

        /// <summary>
        /// The combined rate setpoint of a group in the unit of the combined rate.
        /// </summary>
        public double GetCombinedRateSetpoint(string group)
        {
            return Helper.Rate_m3minToRate(GetCombinedRateSetpoint_m3min(group), MultiPumpData.CombinedPumpRate.Unit);
        }

        public void SetCombinedRateSetpointData(string group, double rateSetpoint_m3min)
        {
            combinedRateSetpoints_m3min[group ?? ""] = rateSetpoint_m3min;
        }

        /// <summary>
        /// Takes each group's combined setpoint from the setpoints of its pumps.
        /// </summary>
        public void CalculateCombinedRateSetpointData()
        {
            foreach (var group in GROUPS.Append(string.Concat(GROUPS)))
                SetCombinedRateSetpointData(group, ActiveDevicesInGroup(group).Sum(d => d.DeviceData.PumpRateSetpoint_m3min));
        }
        #endregion

        #region messages
        public void ShowPopupMessage(string message)
        {
            logger.Info("Popup: " + message);
            PopupMessage?.Invoke(message);
        }

        /// <summary>
        /// Logs a message and, with showDiagMessage, lists it among the diagnostic messages until it
        /// is shown again without.
        /// </summary>
        public void ShowMessage(string message, MessageSources source, MessageType type, bool showDiagMessage)
        {
            logger.Info($"{source} {type}: {message}");
            DiagnosticMessages.SetOrUpdateDiagnosticMessage(message, source, type, showDiagMessage, message);
        }

        /// <summary>
        /// Sets (active) or clears a message of a service or link.
        /// </summary>
        public void LogMsg(string message, MessageSources source, MessageType type, bool active)
        {
            if (active) logger.Warn($"{source} {type}: {message}");
            DiagnosticMessages.SetOrUpdateDiagnosticMessage(message, source, type, active, message);
        }

        private void DiagnosticMessages_MessagesChanged(object sender)
        {
            DiagMessages = DiagnosticMessages.GetMessages(Settings.Language);
        }

        public Action<string, MessageSources, MessageType, bool, DateTime> GetLogFunc()
        {
            return (message, source, type, active, timestamp) => LogMsg(message, source, type, active);
        }

        /// <summary>
        /// The operator confirms the messages: the units are asked to confirm theirs, and the new
        /// message flags of every unit's lists are cleared. The messages stay listed while they hold.
        /// </summary>
        public void ConfirmDiagMessages()
        {
            foreach (var device in ActiveDevices)
            {
                device.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.ConfirmDiagnosticMessages, CommandModes.SetAndRelease, 1000));
                device.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.ConfirmDM1Messages, CommandModes.SetAndRelease, 1000));
                device.DeviceComm?.ConfirmAndRollbackActiveCodesForAllECUs();
            }
        }

        public void HighlightAcidPumpAndSupplementaryPumps()
        {
            var settings = MultiMissileValveControl.Settings;
            foreach (var device in Devices)
                device.DeviceData.AcidPumpHighlight = settings.AcidBoostPumpIsEnabled
                    && (device.DeviceSettings.DeviceIndex == settings.AcidPumpIndex || device.DeviceSettings.IsSupplementaryAcidPump);
        }

        /// <summary>
        /// The GPS position of the computer for the job properties of the DB logger.
        /// </summary>
        public void SaveLocationInJobProperties(double latitude, double longitude, double accuracy)
        {
            DBLoggerAndCloud.UpdateLocation(DBLoggerAndCloud.DB, latitude, longitude, accuracy);
            DBLoggerAndCloud.UpdateLocation(DBLoggerAndCloud.DB2, latitude, longitude, accuracy);
        }
        #endregion
    }
}
