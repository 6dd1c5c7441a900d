/*
 * Wraps one pumping unit behind an MQTT client and a background poller for the unit's logic XML.
 * Incoming livedata messages for this unit's name are parsed into EquipmentData. Each reading is
 * enriched under _dataLock with values from the most recent LogicConfig, stored, and pushed to
 * listeners through DataIsUpdated and DataIsUpdatedAsString. Every operator command from the
 * control methods goes through SendDeviceCommand, which makes sure the client is connected and
 * publishes a JSON payload to the unit's commands topic. The configuration is downloaded and
 * parsed on the thread pool, once at construction and then on a timer after
 * StartConfigurationPolling. Each successful result replaces LatestConfig under _configLock and
 * raises LogicDataUpdated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using LogicProgram;
using MQTTnet;
using MQTTnet.Protocol;
using NLog;
using PrimeComm;
using Timer = System.Timers.Timer;

namespace PrimeWrapper;

/// <summary>
/// Owns one MQTT client and, while polling runs, one timer. Construction blocks for up to ten
/// seconds while Connect tries the broker, and it still completes when that fails. Callers should
/// therefore check IsConnected rather than assume a live link.
/// </summary>
public class SinglePumpController : IDisposable
{
    // Constants for values used in command sending
    private const int ECONOMY_MODE_VALUE = 1000;
    /// <summary>
    /// Used as the channel by SetOvertripSetpoint for an external setpoint and by SetPLube for an
    /// override, in place of 0 and 98 respectively.
    /// </summary>
    private const int EXTERNAL_OVERRIDE_VALUE = 1000;
    /// <summary>
    /// SHIFT_UP_VALUE and SHIFT_DOWN_VALUE go in the value slot of T_SHIFT. At plus and minus 1000
    /// they sit outside the 0 to 9 range that ShiftToSpecificGear sends on the same command.
    /// </summary>
    private const int SHIFT_UP_VALUE = 1000;
    private const int SHIFT_DOWN_VALUE = -1000;
    /// <summary>
    /// Value slot for SetFireSuppression when execute is true; false sends 0.
    /// </summary>
    private const int FIRE_AND_PROBLEM_ACK_VALUE = 199;
    /// <summary>
    /// Value slot for SetIdle when eKillAndIdle is true; false sends 0.
    /// </summary>
    private const int EKILL_AND_IDLE_VALUE = -1;
    /// <summary>
    /// Always the value slot of the Start_Request command; StartRequestCummins takes no input that
    /// could change it.
    /// </summary>
    private const int SECONDARY_START_REQUEST_VALUE = 1;
    /// <summary>
    /// Fixed value slot for T_BRAKE in SetTBrake, which takes no arguments.
    /// </summary>
    private const int BRAKE_COMMAND_VALUE = -1;
    private const int DIRECT_RPM_CHANNEL_THRESHOLD = 100;
        
    /// <summary>
    /// NLog is written only by the configuration fetch path. Everything else reports through
    /// Debug.WriteLine, which builds without the DEBUG symbol compile out.
    /// </summary>
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    
    /// <summary>
    /// Channel numbers sent in command payloads via (int) casts. Members without an explicit value
    /// count on by one from the previous member, so after CoolantTempRTD = 19 the run continues 20,
    /// 21 and so on. That count gives CPump1 82, FireSuppression 95, LubeManualOverride 98,
    /// AutorateMode 147, CPump2 149, GasCtrlModeOfOperation 179 and StrokeCounts 232. Several
    /// control methods send those numbers as literals. Inserting or reordering a member shifts
    /// every later number and changes what those methods and any (int)channel call put on the wire.
    /// </summary>
    public enum Channel
    {
        Speed = 0,
        TransFilter,
        LockUp,
        EKillRoad,
        EKillCurb,
        SpareRate,
        ExtEKillIdleN,
        BackLightBtn,
        Brake,
        RqstdGear,          // Target gear - CW
        ActualGear,         // Actual gear - CW
        RqstdRPM,           // Target rpm - CLW
        TransOilPress,
        PumpOilPress,
        DischPress,
        SuctionPress,
        TorqConvPress,
        TransOilTemp = 17,
        PumpOilTemp = 18,
        CoolantTempRTD = 19,
        OvertripAlrm,
        CheckPump,
        PumpTotal,
        HHorsepower,
        TransOutRPM,
        PumpRate,
        ThrottlePercent,
        CoolantPress,
        FuelPress,
        EngLoadPercent,
        TorquePercent,
        RPM,
        EngOilPress,
        AlternatorVoltage,
        EngineHours,
        CurrentGear,
        CheckTrans,
        CheckEngine,
        StopEngine,
        TorqueConverter,
        TransStop,
        TransSumpTemp,
        EngOilTemp,
        CoolantTemp,
        TransOutRPMCAN,
        BoostPSI,
        TorqueConvOutTemp,
        EngineSPN,
        EngineFMI,
        EngineOC,
        EngineCM,
        TransSPN,
        TransFMI,
        TransOC,
        TransCM,
        Address,
        OtherSPN,
        OtherFMI,
        OtherOC,
        OtherCM,
        AmberLightOther,
        RedStopOther,
        AnalogIn5Spare,
        AnalogIn6Spare,
        PumpHours,
        EngOilTempRTD,
        ProblemDetected,
        FireDetected,
        GreaseLogic,
        GearIndex,
        Valve1,
        Valve2,
        Valve3,
        Valve4,
        Valve5,
        Valve6,
        Valve7,
        Valve8,
        Valve9,
        Valve10,
        Valve11,
        CPumpSelector,
        CPump1,
        PressureSwtich,
        SpareAI7,
        SpareRateTot,
        FuelRate,
        GasFuelPercent,
        EngDualFuelMode,
        EngineFuelValve1IntakeAbsolutePressure,
        EngineGasSupplyPressure,
        RequestedEngGasFuelSubstitutionPercent,
        PTOStatus,
        RodLoadPercent,
        LubeStatus,
        FireSuppression,
        LowGrease,
        HiGreasePressure,
        LubeManualOverride,
        WSPSuctionPressure,
        WSPDischargePressure,
        WSPGearBoxOilPressure,
        WSPGearBoxOilTemperature,
        WSPSpeed,
        WSPRodLoad,
        WSPCavitationStatus,
        WSPFluidEndValveLeak,
        WSPFlowRate,
        WSPFluidEndWorkingHours,
        WSPPowerEndWorkingHours,
        WSPWorkingHours,
        WSPCycleCount,
        WSPPlungerDiameter,
        WSPStrokeLength,
        WSPGearRatio,
        WSPRatedSpeed,
        WSPOilViscosity,
        WSPOilDensity,
        WSPOilRelativeDielectricity,
        WSPOilTemperature,
        WSPGearBoxOilPressureLowThreshold,
        WSPGearBoxOilPressureHighThreshold,
        WSPGearBoxOilTemperatureLowThreshold,
        WSPGearBoxOilTemperatureHighThreshold,
        WSPSuctionPressureLowThreshold,
        WSPSuctionPressureHighThreshold,
        WSPDischargePressureHighThreshold,
        WSPCrankshaftSpeedLowThreshold,
        WSPCrankshaftSpeedHighThreshold,
        WSPRodLoadHighThreshold,
        WSPPlungerFiringOrder,
        WSPMaintenanceIntervalHours,
        WSPValveOperationHours,
        WSPPackingOperationHours,
        WSPValveSeatOperationHours,
        WSPGearBoxOilPressureLowThresholdSetting,
        WSPGearBoxOilPressureHighThresholdSetting,
        WSPGearBoxOilTemperatureLowThresholdSetting,
        WSPGearBoxOilTemperatureHighThresholdSetting,
        WSPSuctionPressureLowThresholdSetting,
        WSPSuctionPressureHighThresholdSetting,
        WSPDischargePressureHighThresholdSetting,
        WSPCrankshaftSpeedLowThresholdSetting,
        WSPCrankshaftSpeedHighThresholdSetting,
        WSPRodLoadHighThresholdSetting,
        WSPPlungerFiringOrderSetting,
        ASCState,
        AutorateMode,
        AutorateStpt,
        CPump2,
        EIRSPendingEventBeacon,
        EIRSActiveBeacon,
        EIRSSecondaryStartInhibit,
        EIRSEngStartLatchStatus,
        EIRSFeatureEnabled,
        EIRSStartRqstOut,
        Formula1,
        EngChargeAirCoolerTemp,
        RTD4,
        RTD5,
        RTD6,
        RTD7,
        GreaserPressureSwitch,
        GreaserMaxTemp,
        TempIndex,
        CycleStrokes,
        TotalStrokes,
        GreaserPaused,
        StrokesRemaining,
        TimeRemaining,
        EIMStatus,
        EIMRestartReason,
        EIMShutdownReason,
        EngOilPrimingState,
        EngOilPrimingPumpCtrl,
        EIRSPendingEventCountdown,
        WSPOilFilterDifferentialPressure,
        WSPOilFilterOutletPressure,
        WSPOilFilterBypassSwitchStatus,
        GasCtrlModeOfOperation,
        DieselLowStatus,
        CoolantTempIntercooler,
        IntakeAirTemp,
        EngIntakeManifold1Temp,
        EngIntakeManifold2Temp,
        EngFuelTemp,
        SCRAftertreatmentLamp,
        DEFLevel,
        DEFLowLamp,
        DEFConcentrationPercent,
        DEFTankTemp,
        PumpRate100PercentEff,
        MaintenanceAlarm,
        DischargePressMin,
        DischargePressMax,
        SuctionPressMin,
        SuctionPressMax,
        SpareAI8,
        SpareAI9,
        SpareAI10,
        SpareAI11,
        SpareAI12,
        SpareAI13,
        SpareAI14,
        SpareAI15,
        ASCEconModeInstFuelSavingsRate,
        ASCEconModeInstFuelSavingsPercent,
        ASCEconModeFuelUsed,
        ASCEconModeTripFuelUsed,
        ASCEconModeEstFuelSaved,
        ASCEconModeTripEstFuelSaved,
        ASCEconomyModeStatus,
        MB_00,
        MB_01,
        MB_02,
        MB_03,
        MB_04,
        MB_05,
        MB_06,
        MB_07,
        MB_08,
        MB_09,
        MB_10,
        MB_11,
        MB_12,
        MB_13,
        MB_14,
        MB_15,
        MB_16,
        MB_17,
        MB_18,
        MaintenanceStatus,
        StrokeCounts,
        CANBusLoadPercent,
        CANFramesPerSec,
        TMDDynamicTwistLevel,
        TMDShiftInhibit,
        TransMode8Indicator,
        TransOilLevel1HighLow,
        TransOilLevel1MeasurementStatus,
        TransOilLevel1CountdownTimer,
        sbRIOHighTempWarning,
        RTD8,
        RTD9,
        RTD10,
    };


    /// <summary>
    /// Guards _latestConfig and LastConfigUpdateTime, which the fetch task writes from a
    /// thread-pool thread and LatestConfig reads from callers' threads.
    /// </summary>
    private readonly object _configLock = new();
    /// <summary>
    /// The two SFTP paths and the FTP path are handed together to FileDownloader.DownloadLogicXml
    /// on every fetch; which one it uses is decided there.
    /// </summary>
    private string _configSftpPath1 = "/home/lvuser/natinst/bin/config/logic.xml";
    private string _configSftpPath2 = "/home/lvuser/natinst/bin/logic.xml";
    private string _configFtpPath = "/ni-rt/startup/logic.xml";
    /// <summary>
    /// Milliseconds, with a default of 15 s; the public view in seconds is
    /// ConfigRefreshIntervalSeconds.
    /// </summary>
    private double _configRefreshInterval = 15000; 
    /// <summary>
    /// Both flags are passed by ref to the downloader on every fetch. Any value it sets is kept in
    /// the field and seen by the next poll for the life of this controller.
    /// </summary>
    private bool _ignoreSFTP1 = false;
    private bool _ignoreSFTP2 = false;
    /// <summary>
    /// Local time of the last successful parse, stamped onto each EquipmentData. It stays
    /// DateTime.MinValue until the first fetch succeeds.
    /// </summary>
    public DateTime LastConfigUpdateTime { get; private set; } = DateTime.MinValue;

    /// <summary>
    /// _name forms the MQTT topics. PrimeComm/{_name}/livedata is subscribed at connect time, while
    /// PrimeComm/{_name}/commands is rebuilt on every send. Changing _name later therefore
    /// redirects commands but not the subscription already made. Of the other fields, _protocol is
    /// copied into every command payload and _ipCom is the host for configuration downloads.
    /// </summary>
    public string _name;
    public string _ipCom;
    public string _protocol;
    public int _portBaud;
    public int _minBytes;
    public string _rxType;
    public string _queryString;
    public string _trailerNumber;
    public string _termString;
    public string _mode;
    public string _begString;

    /// <summary>
    /// Null whenever polling is not running. StartConfigurationPolling and StopConfigurationPolling
    /// use that null as the running flag, and the interval setter only touches the timer when it
    /// exists.
    /// </summary>
    private Timer _configTimer;
    /// <summary>
    /// Replaced as a whole on each successful fetch and never modified in place by this class, so a
    /// reference taken from LatestConfig keeps its values.
    /// </summary>
    private LogicConfig _latestConfig;
    private string _configLocalPath;
    /// <summary>
    /// Guards _latestData. It is held while a message is enriched and stored, and released before
    /// events are raised.
    /// </summary>
    private readonly object _dataLock = new();

    /// <summary>
    /// Created once by InitializeMqttClientAsync and reused for every reconnect, so its handlers
    /// and _options are fixed from the first connect attempt.
    /// </summary>
    private IMqttClient _client;
    private MqttClientOptions _options;
    private EquipmentData _latestData;

    /// <summary>
    /// DataIsUpdated and DataIsUpdatedAsString fire on the MQTT client's receive path for each
    /// valid livedata message of this unit. LogicDataUpdated fires on a thread-pool thread after
    /// each successful configuration parse. Handlers run synchronously, so slow work in them holds
    /// up the thread that raised them.
    /// </summary>
    public event EventHandler<EquipmentData> DataIsUpdated;
    public event EventHandler<string> DataIsUpdatedAsString;
    /// <summary>
    /// Raised from the client's ConnectedAsync and DisconnectedAsync callbacks with a fixed text.
    /// Handler exceptions are caught and logged there.
    /// </summary>
    public event EventHandler<string> OnClientDisconnected;
    public event EventHandler<string> OnClientConnected;
    public event EventHandler<LogicConfig> LogicDataUpdated;

    private bool _disposed = false;

    /// <summary>
    /// Seconds outside, milliseconds inside: setting 30 stores 30000 and, if polling runs, retimes
    /// the live timer at once. The timer rejects an interval of zero or less with
    /// ArgumentException, which happens after the field has already been overwritten.
    /// </summary>
    public double ConfigRefreshIntervalSeconds
    {
        get => _configRefreshInterval/1000;
        set 
        { 
            _configRefreshInterval = value*1000;
            if (_configTimer != null)
            {
                _configTimer.Interval = _configRefreshInterval;
            }
        }
    }

    /// <summary>
    /// Null until the first successful fetch. The lock gives a consistent read of the reference
    /// that the fetch task swaps in.
    /// </summary>
    public LogicConfig LatestConfig
    {
        get
        {
            lock (_configLock) { return _latestConfig; }
        }
    }
    /// <summary>
    /// Host and port joined with a colon. It is derived on every read, so it tracks later changes
    /// to the two public fields.
    /// </summary>
    public string _device_IPPORT => $"{_ipCom}:{_portBaud}";


    /// <summary>
    /// Read only when the client is first built. The constructor already makes that first attempt,
    /// so changing these afterwards has no effect on this instance.
    /// </summary>
    public string mqttIP = "127.0.0.1";
    public int mqttPort = 1884;
    /// <summary>
    /// False before any client exists, so callers need no null check.
    /// </summary>
    public bool IsConnected => _client?.IsConnected ?? false;

    /// <summary>
    /// Only name, ipCom and protocol are null-checked; the rest are stored as given. The
    /// constructor subscribes to this unit's livedata topic alone, blocking up to ten seconds and
    /// ignoring Connect's result. It then starts one background configuration fetch. Periodic
    /// refresh needs a separate StartConfigurationPolling call.
    /// </summary>
    public SinglePumpController(string name, string ipCom, string protocol, int portBaud, 
            int minBytes, string rxType, string queryString, string trailerNumber, string termString, string mode, string begString, int logicXMLRefreshInterval = 15000,
            string mqttIP = "127.0.0.1", int mqttPort = 1884)
    {
        // The broker the unit server runs, as given to the ProtocolController.
        this.mqttIP = mqttIP;
        this.mqttPort = mqttPort;
        _name = name ?? throw new ArgumentNullException(nameof(name));
        _ipCom = ipCom ?? throw new ArgumentNullException(nameof(ipCom));
        _protocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
        _portBaud = portBaud;
        _minBytes = minBytes;
        _rxType = rxType;
        _queryString = queryString;
        _trailerNumber = trailerNumber;
        _termString = termString;
        _mode = mode;
        _begString = begString;
        _configRefreshInterval = logicXMLRefreshInterval;

        // Initialize the connection with specific topic for this device
        Connect("PrimeComm/" + _name + "/livedata");
        // Initial config load
        FetchConfiguration();
    }

    /// <summary>
    /// Returns at once when already connected. Otherwise it creates the client on first use,
    /// connects with the stored options and subscribes. A failure at any step is logged and
    /// rethrown to the caller.
    /// </summary>
    public async Task ConnectAsync(string specificTopics = "")
    {
        if (IsConnected) return;

        try
        {
            // Must run before ConnectAsync so the handlers are attached before the first message
            // can arrive.
            await InitializeMqttClientAsync();
            
            await _client.ConnectAsync(_options, CancellationToken.None);
            // An empty specificTopics, which every reconnect through EnsureConnected passes,
            // subscribes to the broad set rather than the single topic the constructor uses.
            await SubscribeToTopicsAsync(specificTopics);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error connecting MQTT client for {_name}: {ex.Message}");
            throw;
        }
    }
    
    /// <summary>
    /// Blocking wrapper that waits at most ten seconds. On timeout it returns false while the
    /// connect task keeps running, so IsConnected may still turn true later. A failed connect makes
    /// Wait throw an AggregateException, which the catch turns into false, so exceptions never
    /// leave this method.
    /// </summary>
    public bool Connect(string specificTopics = "")
    {
        try
        {
            // Create a Task for the connection
            var connectTask = ConnectAsync(specificTopics);
                
            // Wait with timeout
            var completed = connectTask.Wait(10000); // 10 second timeout
                
            if (!completed)
            {
                System.Diagnostics.Debug.WriteLine($"Connection timed out for {_name}");
                return false;
            }
                
            if (connectTask.IsFaulted)
            {
                System.Diagnostics.Debug.WriteLine($"Connection failed for {_name}: {connectTask.Exception?.InnerException?.Message ?? connectTask.Exception?.Message}");
                return false;
            }
                
            return connectTask.IsCompleted && !connectTask.IsFaulted;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Connection failed for {_name}: {ex.Message}");
            return false;
        }
    }

    private async Task InitializeMqttClientAsync()
    {
        // Does nothing when a client already exists, which keeps the three handlers from being
        // attached twice across reconnects.
        if (_client == null)
        {
            var factory = new MqttClientFactory();
            _client = factory.CreateMqttClient();
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(mqttIP, mqttPort, AddressFamily.Unspecified)
                .Build();

            // Messages are handled synchronously inside the callback; the await only satisfies the
            // async delegate shape.
            _client.ApplicationMessageReceivedAsync += async e =>
            {
                OnMessageReceived(e);
                await Task.CompletedTask;
            };
            _client.ConnectedAsync += async e =>
            {
                // Listener exceptions are swallowed here so they do not propagate into the
                // client's connect handling.
                try
                {
                    OnClientConnected?.Invoke(this, "Client connected");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in connected handler for {_name}: {ex.Message}");
                }
                await Task.CompletedTask;
            };
            _client.DisconnectedAsync += async e =>
            {
                try
                {
                    OnClientDisconnected?.Invoke(this, "Client disconnected");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in disconnected handler for {_name}: {ex.Message}");
                }
                await Task.CompletedTask;
            };
        }
    }

    /// <summary>
    /// An explicit topic gives exactly one filter. An empty string gives 31: this unit's livedata
    /// topic plus PrimeComm/Pump1/livedata through PrimeComm/Pump30/livedata. Messages on the extra
    /// topics still arrive, but OnMessageReceived drops any whose middle segment is not _name.
    /// </summary>
    private async Task SubscribeToTopicsAsync(string specificTopics)
    {
        var subscribeOptionsBuilder = new MqttClientSubscribeOptionsBuilder();

        if (!string.IsNullOrEmpty(specificTopics))
        {
            // Subscribe only to the specific topic for this device
            subscribeOptionsBuilder.WithTopicFilter(f => f.WithTopic(specificTopics));
        }
        else
        {
            // Subscribe to all topics with a default pattern
            subscribeOptionsBuilder.WithTopicFilter(f => f.WithTopic("PrimeComm/" + _name + "/livedata"));
                
            // Optionally subscribe to other predefined topics
            for (int index = 1; index <= 30; index++)
            {
                subscribeOptionsBuilder.WithTopicFilter(f => f.WithTopic($"PrimeComm/Pump{index}/livedata"));
            }
        }

        var subscribeOptions = subscribeOptionsBuilder.Build();
        // Subscribes all filters in one request. An exception propagates to ConnectAsync, which
        // logs and rethrows it.
        await _client.SubscribeAsync(subscribeOptions);
    }

    /// <summary>
    /// Skipped when not connected. Errors are logged, never thrown, and the client object is kept
    /// for reuse.
    /// </summary>
    public async Task DisconnectAsync()
    {
        if (IsConnected)
        {
            try
            {
                await _client.DisconnectAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error disconnecting MQTT client for {_name}: {ex.Message}");
            }
        }
    }
    
    /// <summary>
    /// Disposes the client outright rather than sending a disconnect. The field is then cleared, so
    /// InitializeMqttClientAsync builds a replacement on a later connect.
    /// </summary>
    public void Disconnect()
    {
        _client.Dispose();
        _client = null;
    }

    /// <summary>
    /// Accepts only topics of exactly three segments, PrimeComm/&lt;name&gt;/livedata, whose name
    /// equals _name. For example, PrimeComm/Pump7/livedata is ignored unless _name is Pump7. The
    /// payload is read as UTF-8 JSON. Malformed JSON and any other error are logged and the message
    /// dropped, leaving the previous data in place.
    /// </summary>
    private void OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            string receivedTopic = e.ApplicationMessage.Topic;
            string receivedMessage = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);

            // Topic format: "PrimeComm/{name}/livedata"
            string[] topicParts = receivedTopic.Split('/');
            
            // Check if this message is for our device
            if (topicParts.Length == 3 && topicParts[0] == "PrimeComm" && 
                topicParts[2] == "livedata")
            {
                if (topicParts[1] == _name)
                {
                    EquipmentData parsedData = JsonSerializer.Deserialize<EquipmentData>(receivedMessage);

                    // Deserialize returns null for a JSON null literal; such messages are skipped.
                    if (parsedData != null)
                    {
                        SetLatestData(parsedData);
                    }
                }
            }
        }
        catch (JsonException ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error deserializing data for {_name}: {ex.Message}");
        }
        catch (Exception ex) 
        {
            System.Diagnostics.Debug.WriteLine($"Unexpected error processing message for {_name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Enriches and stores one reading, then notifies listeners. With a config loaded, eighteen
    /// setup values are appended as triplets of key, value and unit text. Before the first
    /// successful fetch none are added and the timestamp is DateTime.MinValue. A config change
    /// therefore reaches listeners only with the next livedata message after the fetch completes.
    /// </summary>
    private void SetLatestData(EquipmentData value)
    {
        lock (_dataLock)
        lock (_configLock)
        {
            if (_latestConfig != null)
            {
                value.AddOneTriplet("GearRatio", _latestConfig.GearRatio, "ratio");
                value.AddOneTriplet("NumberOfTeeth", _latestConfig.NumberOfTeeth, "ratio");
                value.AddOneTriplet("Efficiency", _latestConfig.Efficiency, "%");
                value.AddOneTriplet("Diameter", _latestConfig.Diameter, "");
                value.AddOneTriplet("NumberOfPlungers", _latestConfig.NumberOfPlungers, "");
                value.AddOneTriplet("MaxRodLoad", _latestConfig.MaxRodLoad, "lbs");
                value.AddOneTriplet("LowDischTrip", _latestConfig.LowDischTrip, "");
                value.AddOneTriplet("LubeOffSpeedLimit", _latestConfig.LubeOffSpeedLimit, "");
                value.AddOneTriplet("MinSuctPsiThres", _latestConfig.MinSuctPsiThres, "PSI");
                value.AddOneTriplet("MinSuctPsiThresEnabled", _latestConfig.MinSuctPsiThresEnabled, "");
                value.AddOneTriplet("OvertripStpt", _latestConfig.OvertripStpt, "PSI");
                value.AddOneTriplet("DumpValveTime", _latestConfig.DumpValveTime, "");
                value.AddOneTriplet("LubeTempAlrm", _latestConfig.LubeTempAlrm, "");
                value.AddOneTriplet("LubePsiAlrm", _latestConfig.LubePsiAlrm, "");
                value.AddOneTriplet("TorqConvTempStpt", _latestConfig.TorqConvTempStpt, "");
                value.AddOneTriplet("IdleOnLowLubePress", _latestConfig.IdleOnLowLubePress, "");
                value.AddOneTriplet("AllowShiftInLockup", _latestConfig.AllowShiftInLockup, "");
                value.AddOneTriplet("AstmEngineSpeedAccelerationRateLimit", _latestConfig.AstmEngineSpeedAccelerationRateLimit, "");
            }

            // Lets consumers tell how old the appended setup values are.
            value.ConfigUpdateTimestamp = LastConfigUpdateTime;
            _latestData = value;
        }

        // Events are raised after the lock is released, so slow handlers, or handlers that call
        // GetLatestData, do not hold up other readers. If a DataIsUpdated handler throws,
        // DataIsUpdatedAsString is skipped for that message.
        try
        {
            DataIsUpdated?.Invoke(this, value);
            DataIsUpdatedAsString?.Invoke(this, value.ToJson());
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error in DataIsUpdated event handler for {_name}: {ex.Message}");
        }
    }

    /// <summary>
    /// Null until the first valid livedata message. Otherwise it returns the same object the events
    /// carried, appended setup values included, so a caller that modifies it changes what later
    /// callers see.
    /// </summary>
    public EquipmentData GetLatestData()
    {
        lock (_dataLock)
        {
            return _latestData;
        }
    }

    // Public command sending using typed payload
    public async Task SendDeviceCommandAsync(string cmd, double channel, string str, double value, 
        string[] parameters, string actionType)
    {
        // Reconnects first when needed, which subscribes to the broad topic set. A failed connect
        // throws out of this method before any payload is built.
        await EnsureConnectedAsync();

        // A null str becomes an empty string and null parameters an empty array, while Status and
        // Time are always 0 and empty. The anonymous object serialises with its property names as
        // written, so renaming one changes the JSON the unit receives.
        try
        {
            // Create a typed command payload with defaults for missing values
            var payload = new
            {
                Protocol = _protocol,
                Command = cmd,
                Status = 0,
                Channel = channel,
                Value = value,
                Time = "",
                Message = str ?? "",
                DeviceParams = parameters ?? Array.Empty<string>(),
                ActionType = actionType ?? ""
            };
                
            // Build topic
            string topic = $"PrimeComm/{_name}/commands";

            // Create and send message
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(JsonSerializer.Serialize(payload))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                .Build();

            // Published at QoS 2, exactly once; any failure here is logged and rethrown to the
            // blocking wrapper.
            await _client.PublishAsync(message);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error sending command {cmd} for {_name}: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Blocking wrapper used by every control method. It may first wait up to ten seconds for a
    /// reconnect, then waits 500 ms for the publish. False means the publish failed or did not
    /// finish in time. After a timeout the publish keeps running, so the command can still reach
    /// the unit. Exceptions never leave this method.
    /// </summary>
    public bool SendDeviceCommand(string cmd, double channel, string str, double value, string[] parameters, string actionType)
    {
        try
        {
            if (!EnsureConnected())
            {
                System.Diagnostics.Debug.WriteLine($"Failed to establish connection for command {cmd} on {_name}");
                return false;
            }
                    
            // Create a Task for the async command
            var commandTask = SendDeviceCommandAsync(cmd, channel, str, value, parameters, actionType);
                
            // Wait with timeout
            var completed = commandTask.Wait(500); // 500ms timeout
                
            if (!completed)
            {
                System.Diagnostics.Debug.WriteLine($"Command {cmd} timed out for {_name}");
                return false;
            }
                
            if (commandTask.IsFaulted)
            {
                System.Diagnostics.Debug.WriteLine($"Command {cmd} failed for {_name}: {commandTask.Exception?.InnerException?.Message ?? commandTask.Exception?.Message}");
                return false;
            }
                
            return commandTask.IsCompleted && !commandTask.IsFaulted;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Command {cmd} failed for {_name}: {ex.Message}");
            return false;
        }
    }
    
    //this function is for compatability with integer values
    public void SendDeviceCommand(string cmd, int channel, string str, int value, string[] parameters, string actionType)
    {
        // Both integers widen exactly to double. The bool result of the double overload is
        // discarded.
        SendDeviceCommand(cmd, Convert.ToDouble(channel), str, Convert.ToDouble(value), parameters, actionType);
    }
    // Private helper methods
    private async Task EnsureConnectedAsync() 
    {
        if (!IsConnected)
        {
            await ConnectAsync();
        }
    }

    private bool EnsureConnected()
    {
        // May block up to ten seconds inside Connect; returns its result, or true straight away
        // when already connected.
        if (!IsConnected)
        {
            return Connect();
        }
        return true;
    }

    #region Control Methods
    /// <summary>
    /// Every control method below returns true once SendDeviceCommand has returned. That method
    /// does not throw and its result is not consulted, so true means the command was handed over,
    /// not delivered. Here the literal zeros pick the int overload, and the null parameters are
    /// sent as an empty array.
    /// </summary>
    public bool AcknowledgeOvertrip()
    {
        try
        {
            SendDeviceCommand("Acknowledge_Overtrip", 0, "", 0, null, "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error acknowledging overtrip for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// The mode goes in the channel slot: economyMode gives 1000 whatever isOn says, otherwise 1 or
    /// 0. The value slot is always 147, the number Channel.AutorateMode gets from the enum count.
    /// For example, AutoRateCAT(true, false) sends channel 1, value 147.
    /// </summary>
    public bool AutoRateCAT(bool isOn, bool economyMode)
    {
        try
        {
            int value = economyMode ? ECONOMY_MODE_VALUE : (isOn ? 1 : 0);
            SendDeviceCommand("Auto", value, "", 147, null, "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting AutoRate CAT for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ClearAllisonDTCs()
    {
        try
        {
            SendDeviceCommand("Buffer", 0, "", 0, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error clearing Allison DTCs for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// directRPM selects channel 0, otherwise 1, and rpmValue travels unchanged in the value slot.
    /// For example, (false, 1450) sends channel 1, value 1450. The double argument selects the
    /// double overload directly.
    /// </summary>
    public bool CATAutoRateSetpoint(bool directRPM, double rpmValue)
    {
        try
        {
            int channel = directRPM ? 0 : 1;
            SendDeviceCommand("Correct_Rate", channel, "", rpmValue, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting CAT AutoRate setpoint for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Channel 82 is the number Channel.CPump1 gets from the enum count. scaledValue is sent as
    /// given, with no range check.
    /// </summary>
    public bool SetCPump1(double scaledValue)
    {
        try
        {
            SendDeviceCommand("CPump", 82, "", scaledValue, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting CPump1 for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Same layout as SetCPump1, on channel 149, Channel.CPump2's number.
    /// </summary>
    public bool SetCPump2(double scaledValue)
    {
        try
        {
            SendDeviceCommand("CPump", 149, "", scaledValue, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting CPump2 for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetCycleHours(double hours)
    {
        // The negative check sits outside the try, so a negative value throws
        // ArgumentOutOfRangeException to the caller instead of returning false, and zero is
        // accepted. Every validated setter below follows the same pattern.
        if (hours < 0) throw new ArgumentOutOfRangeException(nameof(hours), "Hours cannot be negative");
        
        try
        {
            SendDeviceCommand("CycleHours", 0, "", hours, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting cycle hours for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Relative change. The specific target of 0 routes it to channel 0, so an increment of -50
    /// sends channel 0, value -50.
    /// </summary>
    public bool SetERPMByIncrement(double rpmIncrement)
    {
        return SetERPM(rpmIncrement, 0);
    }

    /// <summary>
    /// Absolute target. Only a value above zero takes the channel 101 branch. A target of 0 or
    /// below falls through and goes out on channel 0 as an increment of that size.
    /// </summary>
    public bool SetERPMBySpecificRPM(double specificRPM)
    {
        return SetERPM(0, specificRPM);
    }

    private bool SetERPM(double rpmIncrement, double specificRPM)
    {
        try
        {
            // The test looks at specificRPM alone, so a call with both arguments non-zero sends
            // only the absolute target.
            if (specificRPM > 0)
            {
                SendDeviceCommand("E_RPM", 101, "", specificRPM, Array.Empty<string>(), "");
            }
            else
            {
                SendDeviceCommand("E_RPM", 0, "", rpmIncrement, Array.Empty<string>(), "");
            }
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting ERPM for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetEKill(bool isOn)
    {
        try
        {
            // Convert.ToInt32 turns true into 1 and false into 0, sent in the value slot.
            SendDeviceCommand("EKILL", 0, "", Convert.ToInt32(isOn), Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting EKill for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetEngineHours(double hours)
    {
        // Negative hours throw before the try; zero is allowed and sent as is.
        if (hours < 0) throw new ArgumentOutOfRangeException(nameof(hours), "Hours cannot be negative");
        
        try
        {
            SendDeviceCommand("EngHrs", 0, "", hours, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting engine hours for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetFan(double value)
    {
        try
        {
            SendDeviceCommand("Fan", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting fan control for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetFireSuppression(bool execute)
    {
        try
        {
            // True sends 199 and false sends 0, on channel 95, Channel.FireSuppression's number
            // from the enum count.
            int value = execute ? FIRE_AND_PROBLEM_ACK_VALUE : 0;
            SendDeviceCommand("FireSuppression", 95, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting fire suppression for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetIdle(bool eKillAndIdle)
    {
        try
        {
            // True sends -1 and false sends 0 in the value slot of IDLE.
            int value = eKillAndIdle ? EKILL_AND_IDLE_VALUE : 0;
            SendDeviceCommand("IDLE", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting idle for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Puts the on/off flag in the channel slot with value 0. ToggleIgnitionV2 sends the same
    /// Startup/Run command with the flag in the value slot and channel 0, so the two give different
    /// payloads.
    /// </summary>
    public bool ToggleIgnition(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("Startup/Run", value, "", 0, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting ignition for {_name}: {ex.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// Flag in the value slot, channel 0; see ToggleIgnition for the other layout.
    /// </summary>
    public bool ToggleIgnitionV2(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("Startup/Run", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting ignition for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Sends the STOPENGINE command with 1 for true and 0 for false. SetStartupRunModePTO is the
    /// method that sends the PTO command.
    /// </summary>
    public bool SetPTOEngaged(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("STOPENGINE", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting ignition for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetOvertripSetpoint(double setpoint, bool externalOvertrip)
    {
        try
        {
            // externalOvertrip selects channel 1000, otherwise 0, and the setpoint goes unchanged
            // in the value slot. For example, (9500, false) sends channel 0, value 9500.
            int channel = externalOvertrip ? EXTERNAL_OVERRIDE_VALUE : 0;
            SendDeviceCommand("OVERTRIP_SETPT", channel, "", setpoint, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting overtrip setpoint for {_name}: {ex.Message}");
            return false;
        }
    }
    
    private void FetchConfigurationDelayed(int delayMs = 100)
    {
        Task.Run(async () => { await Task.Delay(delayMs); await FetchConfigurationAsync(); });
    }

    public bool SetPLube(double value, bool overrideCommand)
    {
        try
        {
            // overrideCommand selects channel 1000, otherwise 98, Channel.LubeManualOverride's
            // number. The value is sent unchanged.
            int channel = overrideCommand ? EXTERNAL_OVERRIDE_VALUE : 98;
            SendDeviceCommand("Lube_Override_Toggle", channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting P_LUBE for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool RequestConfiguration()
    {
        throw new Exception("RequestConfiguration not implemented in PrimeWrapper");
    }



    public bool RequestDGBControl(double controlType)
    {
        // The range check compares a double, so fractional values such as 2.5 pass and are sent as
        // is. Values below 1 or above 3 throw before the try. Channel 179 is
        // Channel.GasCtrlModeOfOperation's number from the enum count.
        if (controlType < 1 || controlType > 3) throw new ArgumentOutOfRangeException(nameof(controlType), "Control type must be 1, 2, or 3");

        try
        {
            SendDeviceCommand("Request Control", 179, "", controlType, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error requesting DGB control for {_name}: {ex.Message}");
            return false;
        }
    }

    public List<string> RequestAlarms()
    {
        try
        {
            SendDeviceCommand("Request_Alarms", 0, "", 0, Array.Empty<string>(), "");
            return new List<string> { "No active alarms" };
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error requesting alarms for {_name}: {ex.Message}");
            return new List<string> { "Error retrieving alarms" };
        }
    }

    public List<string> RequestErrors()
    {
        throw new Exception("RequestErrors not implemented in PrimeWrapper");
    }

    /// <summary>
    /// Sends the same Set_Stroke command as SetStroke, but on channel 232, Channel.StrokeCounts'
    /// number, instead of channel 0. It also skips SetStroke's positive check, so 0 is allowed.
    /// </summary>
    public bool ResetStroke(double value)
    {
        try
        {
            SendDeviceCommand("Set_Stroke", 232, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error resetting stroke for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ResetTotal(int value, Channel channel)
    {
        try
        {
            // The slots are crossed: value goes in the channel slot and the channel's number in
            // the value slot. For example, ResetTotal(1, Channel.PumpTotal) sends channel 1, value
            // 22.
            SendDeviceCommand("RESET_TOTAL", value, "", (int)channel, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error resetting total for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetBoostLpSpeed(double speed)
    {
        try
        {
            SendDeviceCommand("Set_BoostLpSpeed", 0, "", speed, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting boost LP speed for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetDiameter(double diameter)
    {
        // Zero or negative throws before the try; any positive value is sent on channel 0.
        if (diameter <= 0) throw new ArgumentOutOfRangeException(nameof(diameter), "Diameter must be positive");
        
        try
        {
            SendDeviceCommand("Set_Diam", 0, "", diameter, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting diameter for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetDischargeValve(double percentOpen, Channel channel)
    {
        // Bounds are inclusive, so 0 and 100 pass. The channel's number goes in the channel slot,
        // so 50 on Channel.DischPress sends channel 14, value 50.
        if (percentOpen < 0 || percentOpen > 100) throw new ArgumentOutOfRangeException(nameof(percentOpen), "Percent open must be between 0 and 100");
            
        try
        {
            SendDeviceCommand("Set_DischValve", (int)channel, "", percentOpen, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting discharge valve for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetEfficiency(double efficiency)
    {
        // Inclusive bounds; a value outside 0 to 100 throws before the try.
        if (efficiency < 0 || efficiency > 100) throw new ArgumentOutOfRangeException(nameof(efficiency), "Efficiency must be between 0 and 100");
            
        try
        {
            SendDeviceCommand("Set_Efficiency", 0, "", efficiency, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting efficiency for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetGearRatio(double ratio)
    {
        if (ratio <= 0) throw new ArgumentOutOfRangeException(nameof(ratio), "Gear ratio must be positive");
            
        try
        {
            SendDeviceCommand("Set_GearRatio", 0, "", ratio, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting gear ratio for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetKFactor(double value)
    {
        try
        {
            SendDeviceCommand("Set_KFactor", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting K-factor for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetLubePSIAlarm(double psiThreshold)
    {
        try
        {
            SendDeviceCommand("Set_LubePSIAlarm", 0, "", psiThreshold, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting lube PSI alarm for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetLubeTempAlarm(double tempThreshold)
    {
        try
        {
            SendDeviceCommand("Set_LubeTempAlrm", 0, "", tempThreshold, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting lube temp alarm for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// SetMaxMA, SetMaxScale, SetZeroMA and SetZeroScale share one layout. The channel's enum
    /// number goes in the channel slot and the calibration value in the value slot, with no range
    /// check. For example, SetZeroMA(4, Channel.DischPress) sends Set_Zero_mA with channel 14,
    /// value 4.
    /// </summary>
    public bool SetMaxMA(double value, Channel channel)
    {
        try
        {
            SendDeviceCommand("Set_Max_mA", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting max mA for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetMaxScale(double value, Channel channel)
    {
        try
        {
            SendDeviceCommand("Set_Max_Nom", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting max scale for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetNumberOfPlungers(double count)
    {
        // Takes a double, so a count such as 2.5 passes the positive check and is sent unchanged.
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count), "Number of plungers must be positive");
            
        try
        {
            SendDeviceCommand("Set_NumPlungers", 0, "", count, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting number of plungers for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetNumberOfTeeth(double count)
    {
        if (count <= 0) throw new ArgumentOutOfRangeException(nameof(count), "Number of teeth must be positive");
            
        try
        {
            SendDeviceCommand("Set_NumTeeth", 0, "", count, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting number of teeth for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetSamples(double value, Channel channel)
    {
        // Positive check only; fractional sample counts pass.
        if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value), "Number of samples must be positive");
            
        try
        {
            SendDeviceCommand("Set_Samples", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting samples for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetStroke(double stroke)
    {
        // Positive only; ResetStroke sends the same command on channel 232 without this check.
        if (stroke <= 0) throw new ArgumentOutOfRangeException(nameof(stroke), "Stroke must be positive");
            
        try
        {
            SendDeviceCommand("Set_Stroke", 0, "", stroke, Array.Empty<string>(), "");
            FetchConfigurationDelayed();
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting stroke for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetZeroMA(double value, Channel channel)
    {
        try
        {
            SendDeviceCommand("Set_Zero_mA", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting zero mA for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetZeroScale(double value, Channel channel)
    {
        try
        {
            SendDeviceCommand("Set_Zero_Nom", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting zero scale for {_name}: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Flag in the value slot with channel 0. SetStartV2 swaps the slots, putting the flag in the
    /// channel slot and 0 in the value slot.
    /// </summary>
    public bool SetStart(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("Start", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting start for {_name}: {ex.Message}");
            return false;
        }
    }
    
    public bool SetStartV2(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("Start", value, "", 0, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting start for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool StartRequestCummins()
    {
        try
        {
            // Takes no input: always channel 0, value 1.
            SendDeviceCommand("Start_Request", 0, "", SECONDARY_START_REQUEST_VALUE, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error sending Cummins start request for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetStartupRunModePTO(bool isEngaged)
    {
        try
        {
            // Sends the PTO command; SetPTOEngaged sends STOPENGINE instead.
            int value = isEngaged ? 1 : 0;
            SendDeviceCommand("PTO", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting startup/run mode PTO for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetTBrake()
    {
        try
        {
            SendDeviceCommand("T_BRAKE", 0, "", BRAKE_COMMAND_VALUE, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting T-brake for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ShiftDownOneGear()
    {
        try
        {
            // Step shifts send plus or minus 1000 on channel 0 of T_SHIFT. ShiftToSpecificGear's 0
            // to 9 check never lets it send these values, so the two kinds of request stay
            // distinct on the same command.
            SendDeviceCommand("T_SHIFT", 0, "", SHIFT_DOWN_VALUE, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error shifting down for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ShiftUpOneGear()
    {
        try
        {
            SendDeviceCommand("T_SHIFT", 0, "", SHIFT_UP_VALUE, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error shifting up for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ShiftToSpecificGear(double gearNumber)
    {
        // Inclusive 0 to 9, checked as a double, so 2.5 passes and is sent unchanged while 10
        // throws before the try. ShiftToSpecificGear(3) sends channel 0, value 3.
        if (gearNumber < 0 || gearNumber > 9) throw new ArgumentOutOfRangeException(nameof(gearNumber), "Gear number must be between 0 and 9");
        
        try
        {
            SendDeviceCommand("T_SHIFT", 0, "", gearNumber, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error shifting to gear {gearNumber} for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool ToggleStrobeLight(bool isOn)
    {
        try
        {
            int value = isOn ? 1 : 0;
            SendDeviceCommand("Toggle", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error toggling strobe light for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetTorqueConverter(bool enableTorqueLimitAndLockupInhibit)
    {
        try
        {
            int value = enableTorqueLimitAndLockupInhibit ? 1 : 0;
            SendDeviceCommand("TorqConv", 0, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting torque converter for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool SetValveState(bool isOpen, Channel channel)
    {
        try
        {
            // Open sends 1 and closed sends 0, on the channel's enum number. Channel.Valve3 is 72,
            // so SetValveState(true, Channel.Valve3) sends channel 72, value 1. Any Channel member
            // is accepted, not only the valve members.
            int value = isOpen ? 1 : 0;
            SendDeviceCommand("Valve", (int)channel, "", value, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error setting valve state for {_name}: {ex.Message}");
            return false;
        }
    }

    public bool Zero(Channel channel)
    {
        try
        {
            // The channel's number fills both slots, so Channel.SuctionPress sends channel 15,
            // value 15.
            SendDeviceCommand("ZERO", (int)channel, "", (int)channel, Array.Empty<string>(), "");
            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error zeroing channel {channel} for {_name}: {ex.Message}");
            return false;
        }
    }
    #endregion

    #region Configuration Handling
    
    public void StartConfigurationPolling(int refreshIntervalInMs = 15000)
    {
        // Values of 1000 ms or less are ignored and the previous interval kept, so 500 leaves
        // 15000. If polling already runs, the method returns after storing any new interval
        // without retiming the live timer; ConfigRefreshIntervalSeconds does that. A fresh start
        // fetches once immediately, on top of the fetch the constructor already started.
        if (refreshIntervalInMs > 1000)
        {
            _configRefreshInterval = refreshIntervalInMs;
        }
        
        // If timer already exists, don't create a new one
        if (_configTimer != null)
        {
            System.Diagnostics.Debug.WriteLine($"Configuration polling already started for {_name}");
            return;
        }
        
        try
        {
            // Use System.Timers.Timer which has proper disposal handling
            _configTimer = new Timer(_configRefreshInterval);
            _configTimer.Elapsed += OnConfigTimerElapsed;
            // AutoReset keeps it firing, and each tick starts an independent fetch. A download
            // slower than the interval therefore overlaps the next one, and whichever fetch
            // finishes last wins.
            _configTimer.AutoReset = true;
            _configTimer.Start();
            
            System.Diagnostics.Debug.WriteLine($"Configuration polling started for {_name} every {ConfigRefreshIntervalSeconds} seconds");
            
            // Immediately fetch configuration once
            FetchConfiguration();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error starting configuration polling for {_name}: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Detaches and disposes the timer and clears the field, so a later StartConfigurationPolling
    /// builds a new one. A fetch already started keeps running and can still replace the config.
    /// </summary>
    public void StopConfigurationPolling()
    {
        try
        {
            if (_configTimer != null)
            {
                _configTimer.Stop();
                _configTimer.Elapsed -= OnConfigTimerElapsed;
                _configTimer.Dispose();
                _configTimer = null;
                
                System.Diagnostics.Debug.WriteLine($"Configuration polling stopped for {_name}");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error stopping configuration polling for {_name}: {ex.Message}");
        }
    }

    // Timer event handler
    private void OnConfigTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Avoid potential deadlocks by running this on a separate thread
        Task.Run(async () => await FetchConfigurationAsync());
    }

    /// <summary>
    /// Downloads and parses on the thread pool, then swaps in the result. An empty or null download
    /// leaves the previous config and timestamp untouched. Exceptions from download or parse, and
    /// from the event handler, are logged to both Debug and NLog and never escape. That matters
    /// because every caller fires and forgets.
    /// </summary>
    private async Task FetchConfigurationAsync()
    {
        try
        {
            System.Diagnostics.Debug.WriteLine($"Fetching configuration for {_name} from {_ipCom}");
            
            // Download the configuration
            var xmlContent = await Task.Run(() => FileDownloader.DownloadLogicXml(_ipCom, ref _ignoreSFTP1, _configSftpPath1, ref _ignoreSFTP2, _configSftpPath2, _configFtpPath));
            
            if (!string.IsNullOrEmpty(xmlContent))
            {
                // Parse the configuration
                var config = await Task.Run(() => LogicXmlParser.ParseLogicXml(xmlContent));
                
                // Store the configuration
                lock (_configLock)
                {
                    // Config and timestamp are set together under _configLock; the event below is
                    // raised only after the lock is released.
                    _latestConfig = config;
                    LastConfigUpdateTime = DateTime.Now;
                }
                
                System.Diagnostics.Debug.WriteLine($"Configuration successfully fetched and parsed for {_name}");
                
                // Notify subscribers
                try
                {
                    // Raised on the thread-pool thread running this fetch. A throwing handler is
                    // logged and does not undo the stored config.
                    LogicDataUpdated?.Invoke(this, config);
                }
                catch (Exception eventEx)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in ConfigurationUpdated event handler for {_name}: {eventEx.Message}");
                    logger.Error($"Error in ConfigurationUpdated event handler for {_name}: {eventEx.Message}");
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine($"Failed to download configuration for {_name}");
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error fetching configuration for {_name}: {ex.Message}");
            logger.Error($"Error fetching configuration for {_name}: {ex.Message}");
        }
    }


    // Helper method to call the async version from non-async code
    private void FetchConfiguration()
    {
        // Fire and forget: the returned task is dropped, so all error handling lives inside
        // FetchConfigurationAsync.
        Task.Run(async () => await FetchConfigurationAsync());
    }
    #endregion
    
    #region IDisposable Implementation

    public void Dispose()
    {
        Dispose(true);
        // SuppressFinalize keeps the finalizer from running once this cleanup has happened.
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Cleanup runs only when disposing is true, and the configuration timer and MQTT client
        // are released here.
        if (!_disposed)
        {
            if (disposing)
            {
                try
                {
                    StopConfigurationPolling();
                    // Disconnect MQTT. If no client was ever created, Disconnect throws a
                    // NullReferenceException, and the catch below logs it.
                    Disconnect();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error disposing SinglePumpController for {_name}: {ex.Message}");
                }
                finally
                {
                    // Set in finally, so a failed cleanup is never retried.
                    _disposed = true;
                }
            }
        }
    }

    ~SinglePumpController()
    {
        // Dispose(false) does nothing here because all cleanup sits under disposing.
        Dispose(false);
    }

    #endregion
}
