/*
 * The live state of one unit, as its link reads it: measured channels, raw register blocks,
 * diagnostic message lists, flags, gears and rates. Every change is announced for the screens.
 * A few values keep the DAS channels and events that follow them up to date: the gear feedback,
 * lockup and dual-fuel flags feed their channels, the engine start is time-stamped for the alarm
 * on-delay, and a change of the maximum gear or of a message count raises its event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PumpControl.Models
{
    /// <summary>
    /// Nearly every field-backed property goes through Set, so PropertyChanged fires only when the
    /// new value differs under EqualityComparer&lt;T&gt;.Default. For lists, arrays and
    /// ChannelModel objects that means a different reference, so changing their contents in place
    /// announces nothing. Auto-properties such as the channels, Readings and the data sub-objects
    /// raise no notice when replaced, and computed read-only properties are never announced on
    /// their own.
    /// </summary>
    public class DeviceData : INotifyPropertyChanged
    {
        /// <summary>
        /// Values follow declaration order: Manual 0, Autorate 1, Local 2. The WorkMode field
        /// starts at Manual, which is also default(WorkModes).
        /// </summary>
        public enum WorkModes
        {
            Manual,
            Autorate,
            Local
        }

        /// <summary>
        /// Drive is 0, the default of the type, and the starting value of ShiftingSchedule.
        /// </summary>
        public enum ShiftingSchedules
        {
            Drive,
            Sport
        }

        /// <summary>
        /// Raised only from OnPropertyChanged. That method is reached by every Set call that
        /// changes a field and by direct calls, and it also recounts messages when the name ends in
        /// DiagMessages or DM1Messages.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes no arguments. Handlers read GearControlMax, which already holds the new value when
        /// this fires, after that property's PropertyChanged notice.
        /// </summary>
        public event Action GearMaxChanged;
        /// <summary>
        /// This event and dm1MessagesChanged fire only when the matching total changes, not on
        /// every list swap. Replacing a 2-item engine list with a different 2-item list raises
        /// PropertyChanged for the list and reruns the sum, but the total stays the same, so no
        /// event is raised.
        /// </summary>
        public event Action diagnosticMessagesChanged;
        public event Action dm1MessagesChanged;
        /// <summary>
        /// Raised from Set when a bool property whose name ends in NewMessage or NewOrChanged goes
        /// from false to true. Writing true again while the flag is already true is an equal value
        /// and raises nothing, so the flag must drop back to false before the next rise can signal.
        /// </summary>
        public event Action diagnosticOrDM1MessagesNewOrChanged;

        /// <summary>
        /// Read only by UnitNameOrDefault. It may be null; the default name then uses index 0 and
        /// reads "Pump 1".
        /// </summary>
        private readonly DeviceSettings deviceSettings;

        /// <summary>
        /// Accepts null settings; nothing else in the class depends on them.
        /// </summary>
        public DeviceData(DeviceSettings deviceSettings)
        {
            this.deviceSettings = deviceSettings;
        }

        /// <summary>
        /// The four sub-objects are plain auto-properties. Replacing one raises no PropertyChanged
        /// here, and any change notice for their contents must come from their own types.
        /// </summary>
        public EngineData EngineData { get; set; } = new EngineData();
        public PumpData PumpData { get; set; } = new PumpData();
        public TransmissionData TransmissionData { get; set; } = new TransmissionData();
        public ValveData ValveData { get; set; } = new ValveData();
        /// <summary>
        /// A plain list with no change notice, whether it is replaced or edited.
        /// </summary>
        public List<ChannelModelExtended> Readings { get; set; } = new List<ChannelModelExtended>();

        private WorkModes _workMode = WorkModes.Manual;
        public WorkModes WorkMode { get => _workMode; set => Set(ref _workMode, value); }
        private ShiftingSchedules _shiftingSchedule = ShiftingSchedules.Drive;
        public ShiftingSchedules ShiftingSchedule { get => _shiftingSchedule; set => Set(ref _shiftingSchedule, value); }

        private string _unitName = "";
        public string UnitName
        {
            get => _unitName;
            // A second notice goes out for UnitNameOrDefault only when the name really changes,
            // because that property derives from UnitName. Example: with DeviceIndex 2, setting ""
            // shows "Pump 3", and setting "Unit A" shows "Unit A".
            set { if (Set(ref _unitName, value)) OnPropertyChanged(nameof(UnitNameOrDefault)); }
        }
        /// <summary>
        /// The name the unit reports, else "Pump N" after its one-based device index.
        /// </summary>
        public string UnitNameOrDefault => string.IsNullOrWhiteSpace(UnitName) ? $"Pump {(deviceSettings?.DeviceIndex ?? 0) + 1}" : UnitName;

        private bool _engineIsRunning;
        public bool EngineIsRunning
        {
            get => _engineIsRunning;
            set
            {
                // The time stamp is taken only on a false-to-true change, since Set returns false
                // for an equal value. Writing true on every poll keeps the first start time, and
                // going false keeps the old stamp. The EngineIsRunning notice fires inside Set,
                // before the stamp is updated, so its handlers still see the previous start time.
                if (Set(ref _engineIsRunning, value) && value)
                    EngineStartedTimeStamp = DateTime.Now;
            }
        }

        private short _gearControlMax;
        public short GearControlMax
        {
            get => _gearControlMax;
            // GearMaxChanged follows PropertyChanged and fires only on a real change; writing the
            // same maximum on every poll raises neither.
            set { if (Set(ref _gearControlMax, value)) GearMaxChanged?.Invoke(); }
        }

        private int _diagnosticMessagesCount;
        /// <summary>
        /// Kept by DeviceData: the number of listed diagnostic messages (unit and program ones).
        /// </summary>
        public int DiagnosticMessagesCount
        {
            get => _diagnosticMessagesCount;
            // The private setter means the count is written only from OnPropertyChanged, which
            // sums the seven diagnostic lists. Its own property name ends in Count, not
            // DiagMessages, so the notice it raises does not start another recount.
            private set
            {
                if (Set(ref _diagnosticMessagesCount, value))
                    diagnosticMessagesChanged?.Invoke();
            }
        }

        private int _dM1MessagesCount;
        /// <summary>
        /// Kept by DeviceData: the number of listed DM1 faults.
        /// </summary>
        public int DM1MessagesCount
        {
            get => _dM1MessagesCount;
            private set
            {
                // Written only from OnPropertyChanged as the sum of the four DM1 lists.
                // dm1MessagesChanged fires after this property's PropertyChanged and only when the
                // total differs from the last one.
                if (Set(ref _dM1MessagesCount, value))
                    dm1MessagesChanged?.Invoke();
            }
        }

        private short _transmissionCurrentGearFeedback;
        public short TransmissionCurrentGearFeedback
        {
            get => _transmissionCurrentGearFeedback;
            // Unlike the plain setters, this one writes the channel on every call, not only when
            // the gear changes. The short widens to float, so feedback 3 gives channel value 3.
            // The ChannelModel setter marks the channel available on each write but raises its own
            // events only on a change. TransmissionInGear, TransmissionInBrake and
            // TransmissionIsGearNeutral are not announced here.
            set { Set(ref _transmissionCurrentGearFeedback, value); _TransmissionCurrentGearFeedback.Value = value; }
        }

        private bool _transmissionLockupEngaged;
        public bool TransmissionLockupEngaged
        {
            get => _transmissionLockupEngaged;
            // The flag is mirrored into its channel as 1 for true and 0 for false, on every call.
            // The first write therefore makes the channel available even when it is false.
            set { Set(ref _transmissionLockupEngaged, value); _TransmissionLockupEngaged.Value = value ? 1 : 0; }
        }

        private bool _dualFuelActive;
        public bool DualFuelActive
        {
            get => _dualFuelActive;
            // Same pattern as the lockup flag: true writes 1 to _DualFuelActive and false writes
            // 0, on every call.
            set { Set(ref _dualFuelActive, value); _DualFuelActive.Value = value ? 1 : 0; }
        }

        /// <summary>
        /// Each channel is built with its property name as both Id and Name, and
        /// ChannelModel.Create later relabels that same instance in place. These are
        /// auto-properties, so assigning a new ChannelModel raises no notice here, and subscribers
        /// to the old instance's ValueChanged or PropertyChanged stay on the old object.
        /// </summary>
        public ChannelModel CPumpSpeedControl { get; set; } = new ChannelModel("CPumpSpeedControl");
        public ChannelModel EngineActualSubstitutionRate { get; set; } = new ChannelModel("EngineActualSubstitutionRate");
        public ChannelModel EngineBatteryVoltage { get; set; } = new ChannelModel("EngineBatteryVoltage");
        public ChannelModel EngineChargeAirPressure { get; set; } = new ChannelModel("EngineChargeAirPressure");
        public ChannelModel EngineChargeAirTemperature { get; set; } = new ChannelModel("EngineChargeAirTemperature");
        public ChannelModel EngineCoolantPressure { get; set; } = new ChannelModel("EngineCoolantPressure");
        public ChannelModel EngineCoolantTemperature { get; set; } = new ChannelModel("EngineCoolantTemperature");
        public ChannelModel EngineCrankasePressure { get; set; } = new ChannelModel("EngineCrankasePressure");
        public ChannelModel EngineDefLevel { get; set; } = new ChannelModel("EngineDefLevel");
        public ChannelModel EngineFuelLevel { get; set; } = new ChannelModel("EngineFuelLevel");
        public ChannelModel EngineFuelPressure { get; set; } = new ChannelModel("EngineFuelPressure");
        public ChannelModel EngineFuelRate { get; set; } = new ChannelModel("EngineFuelRate");
        public ChannelModel EngineFuelTemperature { get; set; } = new ChannelModel("EngineFuelTemperature");
        public ChannelModel EngineIntercoolerPressure { get; set; } = new ChannelModel("EngineIntercoolerPressure");
        public ChannelModel EngineIntercoolerTemperature { get; set; } = new ChannelModel("EngineIntercoolerTemperature");
        public ChannelModel EngineLoad { get; set; } = new ChannelModel("EngineLoad");
        public ChannelModel EngineOilPressure { get; set; } = new ChannelModel("EngineOilPressure");
        public ChannelModel EngineOilQuality { get; set; } = new ChannelModel("EngineOilQuality");
        public ChannelModel EngineOilTemperature { get; set; } = new ChannelModel("EngineOilTemperature");
        public ChannelModel EngineSpeed { get; set; } = new ChannelModel("EngineSpeed");
        public ChannelModel EngineSpeedControl { get; set; } = new ChannelModel("EngineSpeedControl");
        public ChannelModel EngineSpeedSetpoint { get; set; } = new ChannelModel("EngineSpeedSetpoint");
        public ChannelModel EngineSpeedSetpointOutput { get; set; } = new ChannelModel("EngineSpeedSetpointOutput");
        public ChannelModel EngineSpeedSetpointRpm { get; set; } = new ChannelModel("EngineSpeedSetpointRpm");
        public ChannelModel EngineSubstitutionSetpoint { get; set; } = new ChannelModel("EngineSubstitutionSetpoint");
        public ChannelModel EngineTorque { get; set; } = new ChannelModel("EngineTorque");
        public ChannelModel EngineTotalFuelUsed { get; set; } = new ChannelModel("EngineTotalFuelUsed");
        public ChannelModel EngineTotalHoursOfOperation { get; set; } = new ChannelModel("EngineTotalHoursOfOperation");
        public ChannelModel ExhaustTemperatureLeft { get; set; } = new ChannelModel("ExhaustTemperatureLeft");
        public ChannelModel ExhaustTemperatureRight { get; set; } = new ChannelModel("ExhaustTemperatureRight");
        public ChannelModel ExternalSensor1 { get; set; } = new ChannelModel("ExternalSensor1");
        public ChannelModel ExternalSensor2 { get; set; } = new ChannelModel("ExternalSensor2");
        public ChannelModel ExternalSensor3 { get; set; } = new ChannelModel("ExternalSensor3");
        public ChannelModel ExternalSensor4 { get; set; } = new ChannelModel("ExternalSensor4");
        public ChannelModel HydraulicCPumpChargePressure { get; set; } = new ChannelModel("HydraulicCPumpChargePressure");
        public ChannelModel HydraulicCPumpSpeed { get; set; } = new ChannelModel("HydraulicCPumpSpeed");
        public ChannelModel HydraulicCPumpSpeedSetpoint { get; set; } = new ChannelModel("HydraulicCPumpSpeedSetpoint");
        public ChannelModel HydraulicCPumpSpeedSetpointOutput { get; set; } = new ChannelModel("HydraulicCPumpSpeedSetpointOutput");
        public ChannelModel HydraulicCPumpWorkPressure { get; set; } = new ChannelModel("HydraulicCPumpWorkPressure");
        public ChannelModel HydraulicFANChargePressure { get; set; } = new ChannelModel("HydraulicFANChargePressure");
        public ChannelModel HydraulicFANSpeed { get; set; } = new ChannelModel("HydraulicFANSpeed");
        public ChannelModel HydraulicFANSpeedSetpoinOutput { get; set; } = new ChannelModel("HydraulicFANSpeedSetpoinOutput");
        public ChannelModel HydraulicFANSpeedSetpoint { get; set; } = new ChannelModel("HydraulicFANSpeedSetpoint");
        public ChannelModel HydraulicFANWorkPressure { get; set; } = new ChannelModel("HydraulicFANWorkPressure");
        public ChannelModel HydraulicOilQuality { get; set; } = new ChannelModel("HydraulicOilQuality");
        public ChannelModel HydraulicOilTemperature { get; set; } = new ChannelModel("HydraulicOilTemperature");
        public ChannelModel HydraulicTotalHoursOfOperation { get; set; } = new ChannelModel("HydraulicTotalHoursOfOperation");
        public ChannelModel HydraulicValveBlockWorkPressure { get; set; } = new ChannelModel("HydraulicValveBlockWorkPressure");
        public ChannelModel ITRBatteryVoltageStarter { get; set; } = new ChannelModel("ITRBatteryVoltageStarter");
        public ChannelModel ITRBatteryVoltageSystem { get; set; } = new ChannelModel("ITRBatteryVoltageSystem");
        public ChannelModel OverpressureSetPoint { get; set; } = new ChannelModel("OverpressureSetPoint");
        public ChannelModel PumpDischargePressure { get; set; } = new ChannelModel("PumpDischargePressure");
        public ChannelModel PumpDischargePressureBackup { get; set; } = new ChannelModel("PumpDischargePressureBackup");
        public ChannelModel PumpDischargePressurePrimary { get; set; } = new ChannelModel("PumpDischargePressurePrimary");
        public ChannelModel PumpFEOilPressure { get; set; } = new ChannelModel("PumpFEOilPressure");
        public ChannelModel PumpFEOilTemperature { get; set; } = new ChannelModel("PumpFEOilTemperature");
        public ChannelModel PumpFluidTemperature { get; set; } = new ChannelModel("PumpFluidTemperature");
        public ChannelModel PumpHydraulicHorsePower { get; set; } = new ChannelModel("PumpHydraulicHorsePower");
        public ChannelModel PumpOverpressureSetpoint { get; set; } = new ChannelModel("PumpOverpressureSetpoint");
        public ChannelModel PumpPEGearboxPressure { get; set; } = new ChannelModel("PumpPEGearboxPressure");
        public ChannelModel PumpPELubeOilPressure { get; set; } = new ChannelModel("PumpPELubeOilPressure");
        public ChannelModel PumpPELubeOilQuality { get; set; } = new ChannelModel("PumpPELubeOilQuality");
        public ChannelModel PumpPELubeOilTemperature { get; set; } = new ChannelModel("PumpPELubeOilTemperature");
        public ChannelModel PumpRate { get; set; } = new ChannelModel("PumpRate");
        public ChannelModel PumpRodLoad { get; set; } = new ChannelModel("PumpRodLoad");
        public ChannelModel PumpRodLoadPercent { get; set; } = new ChannelModel("PumpRodLoadPercent");
        public ChannelModel PumpSpeed { get; set; } = new ChannelModel("PumpSpeed");
        public ChannelModel PumpSuctionPressure { get; set; } = new ChannelModel("PumpSuctionPressure");
        public ChannelModel PumpTotal { get; set; } = new ChannelModel("PumpTotal");
        public ChannelModel PumpTotalHoursOfOperation { get; set; } = new ChannelModel("PumpTotalHoursOfOperation");
        public ChannelModel TransmissionInputSpeed { get; set; } = new ChannelModel("TransmissionInputSpeed");
        public ChannelModel TransmissionOilPressure { get; set; } = new ChannelModel("TransmissionOilPressure");
        public ChannelModel TransmissionOilQuality { get; set; } = new ChannelModel("TransmissionOilQuality");
        public ChannelModel TransmissionOilTemperature { get; set; } = new ChannelModel("TransmissionOilTemperature");
        public ChannelModel TransmissionOilTemperatureTorqueConverter { get; set; } = new ChannelModel("TransmissionOilTemperatureTorqueConverter");
        public ChannelModel TransmissionOutputSpeed { get; set; } = new ChannelModel("TransmissionOutputSpeed");
        public ChannelModel TransmissionRatio { get; set; } = new ChannelModel("TransmissionRatio");
        public ChannelModel TransmissionTotalHoursOfOperation { get; set; } = new ChannelModel("TransmissionTotalHoursOfOperation");
        public ChannelModel TurbineIntakeTemperature1 { get; set; } = new ChannelModel("TurbineIntakeTemperature1");
        public ChannelModel TurbineIntakeTemperature2 { get; set; } = new ChannelModel("TurbineIntakeTemperature2");
        public ChannelModel TurbineIntakeTemperature3 { get; set; } = new ChannelModel("TurbineIntakeTemperature3");
        public ChannelModel TurbineIntakeTemperature4 { get; set; } = new ChannelModel("TurbineIntakeTemperature4");
        public ChannelModel WorkhoursEngineITR { get; set; } = new ChannelModel("WorkhoursEngineITR");
        public ChannelModel WorkhoursEngineIdle { get; set; } = new ChannelModel("WorkhoursEngineIdle");
        public ChannelModel WorkhoursEngineRunning { get; set; } = new ChannelModel("WorkhoursEngineRunning");
        public ChannelModel WorkhoursIgnition { get; set; } = new ChannelModel("WorkhoursIgnition");
        public ChannelModel WorkhoursPumpFERunning { get; set; } = new ChannelModel("WorkhoursPumpFERunning");
        public ChannelModel WorkhoursPumpPERunning { get; set; } = new ChannelModel("WorkhoursPumpPERunning");
        public ChannelModel WorkhoursPumpRunning { get; set; } = new ChannelModel("WorkhoursPumpRunning");
        public ChannelModel WorkhoursReserve { get; set; } = new ChannelModel("WorkhoursReserve");
        public ChannelModel WorkhoursTransmissionInGear { get; set; } = new ChannelModel("WorkhoursTransmissionInGear");
        public ChannelModel WorkhoursTransmissionRunning { get; set; } = new ChannelModel("WorkhoursTransmissionRunning");
        /// <summary>
        /// These three are filled by the TransmissionCurrentGearFeedback, TransmissionLockupEngaged
        /// and DualFuelActive setters above. Replacing one of these objects sends later writes to
        /// the new instance only.
        /// </summary>
        public ChannelModel _DualFuelActive { get; set; } = new ChannelModel("_DualFuelActive");
        public ChannelModel _TransmissionCurrentGearFeedback { get; set; } = new ChannelModel("_TransmissionCurrentGearFeedback");
        public ChannelModel _TransmissionLockupEngaged { get; set; } = new ChannelModel("_TransmissionLockupEngaged");

        private bool _allowAutorate;
        public bool AllowAutorate { get => _allowAutorate; set => Set(ref _allowAutorate, value); }
        private bool _cPumpAvailable;
        public bool CPumpAvailable { get => _cPumpAvailable; set => Set(ref _cPumpAvailable, value); }
        private bool _calHighPressure;
        public bool CalHighPressure { get => _calHighPressure; set => Set(ref _calHighPressure, value); }
        /// <summary>The rate the pump reports, in m3/min.</summary>
        public double CalculatedPumpRateFeedback_m3min => Helper.RateToRate_m3min(PumpRate.Value, PumpRate.Unit);
        /// <summary>The rate of the pump's engine speed through its present gear, from the pump parameters.</summary>
        public double CalculatedPumpRate_m3min
        {
            get
            {
                // The ratio is looked up for the gear feedback, not for the requested gear, so the
                // result follows the gear the transmission reports.
                double ratio = TransmissionData.Ratio(TransmissionCurrentGearFeedback);
                // A ratio of zero or less returns 0 instead of dividing. Otherwise engine speed
                // divided by the ratio gives the shaft speed passed to PumpData.Rate_m3min;
                // example: EngineSpeed 1800 and ratio 4.5 give 400. The result is computed on each
                // read and never announced.
                return ratio > 0 ? PumpData.Rate_m3min(EngineSpeed.Value / ratio) : 0;
            }
        }
        private bool _canControl;
        public bool CanControl { get => _canControl; set => Set(ref _canControl, value); }
        private Memory<ushort> _configRawDataArray;
        /// <summary>
        /// Memory&lt;ushort&gt; compares by the region it covers, not by its contents. Assigning a
        /// Memory over the same array, start and length counts as equal, so Set raises no notice
        /// even when the words inside have changed. The same holds for every raw block below.
        /// </summary>
        public Memory<ushort> ConfigRawDataArray { get => _configRawDataArray; set => Set(ref _configRawDataArray, value); }
        private bool _connected;
        public bool Connected { get => _connected; set => Set(ref _connected, value); }
        private bool _connectingFailed;
        public bool ConnectingFailed { get => _connectingFailed; set => Set(ref _connectingFailed, value); }
        private Memory<ushort> _controlRawDataArray;
        public Memory<ushort> ControlRawDataArray { get => _controlRawDataArray; set => Set(ref _controlRawDataArray, value); }
        private short _currentGear;
        /// <summary>
        /// Stored apart from TransmissionCurrentGearFeedback and its Actual and Set variants
        /// further down. None of these setters updates the others or the gear channel.
        /// </summary>
        public short CurrentGear { get => _currentGear; set => Set(ref _currentGear, value); }
        private bool _deviceSettingsLoaded;
        public bool DeviceSettingsLoaded { get => _deviceSettingsLoaded; set => Set(ref _deviceSettingsLoaded, value); }
        private Memory<ushort> _diagRawDataArray1;
        public Memory<ushort> DiagRawDataArray1 { get => _diagRawDataArray1; set => Set(ref _diagRawDataArray1, value); }
        private Memory<ushort> _diagRawDataArray2;
        public Memory<ushort> DiagRawDataArray2 { get => _diagRawDataArray2; set => Set(ref _diagRawDataArray2, value); }
        private bool _dualFuelInstalled;
        public bool DualFuelInstalled { get => _dualFuelInstalled; set => Set(ref _dualFuelInstalled, value); }
        private bool _eStop;
        public bool EStop { get => _eStop; set => Set(ref _eStop, value); }
        private int _engineCondition;
        public int EngineCondition { get => _engineCondition; set => Set(ref _engineCondition, value); }
        /// <summary>
        /// Sixteen channels made with the parameterless constructor, so their Id and Name start
        /// empty, and their range is 0 to 100 until SetRange gives one for their unit. The array is
        /// compared by reference, so writing into an element announces nothing; only assigning a
        /// different array does.
        /// </summary>
        private ChannelModel[] _engineCylinderKnockLevel = Enumerable.Range(0, 16).Select(i => new ChannelModel()).ToArray();
        public ChannelModel[] EngineCylinderKnockLevel { get => _engineCylinderKnockLevel; set => Set(ref _engineCylinderKnockLevel, value); }
        private List<DiagMessageModel> _engineDM1Messages = new List<DiagMessageModel>();
        /// <summary>
        /// The message lists are compared by reference. Assigning a new list raises PropertyChanged
        /// and triggers the recount in OnPropertyChanged. Adding to the current list, or assigning
        /// the same list again, leaves both the notice and the counts unchanged.
        /// </summary>
        public List<DiagMessageModel> EngineDM1Messages { get => _engineDM1Messages; set => Set(ref _engineDM1Messages, value); }
        private bool _engineDM1MessagesNewOrChanged;
        /// <summary>
        /// The name ends in NewOrChanged, so its change to true also raises
        /// diagnosticOrDM1MessagesNewOrChanged. The DiagMessagesNewMessage flags do the same
        /// through their NewMessage suffix.
        /// </summary>
        public bool EngineDM1MessagesNewOrChanged { get => _engineDM1MessagesNewOrChanged; set => Set(ref _engineDM1MessagesNewOrChanged, value); }
        private List<DiagMessageModel> _engineDiagMessages = new List<DiagMessageModel>();
        public List<DiagMessageModel> EngineDiagMessages { get => _engineDiagMessages; set => Set(ref _engineDiagMessages, value); }
        private bool _engineDiagMessagesNewMessage;
        public bool EngineDiagMessagesNewMessage { get => _engineDiagMessagesNewMessage; set => Set(ref _engineDiagMessagesNewMessage, value); }
        private bool _engineError;
        public bool EngineError { get => _engineError; set => Set(ref _engineError, value); }
        private bool _engineIsEnabled;
        public bool EngineIsEnabled { get => _engineIsEnabled; set => Set(ref _engineIsEnabled, value); }
        private ushort[] _engineMessagesArray = new ushort[10];
        /// <summary>
        /// Holds ten words, all zero, until the link assigns an array. Only a new array reference
        /// counts as a change.
        /// </summary>
        public ushort[] EngineMessagesArray { get => _engineMessagesArray; set => Set(ref _engineMessagesArray, value); }
        private string _engineModel = "";
        public string EngineModel { get => _engineModel; set => Set(ref _engineModel, value); }
        private Memory<ushort> _engineRawDataArray;
        public Memory<ushort> EngineRawDataArray { get => _engineRawDataArray; set => Set(ref _engineRawDataArray, value); }
        private string _engineSerialNumber = "";
        public string EngineSerialNumber { get => _engineSerialNumber; set => Set(ref _engineSerialNumber, value); }
        private float _engineSpeedAutorateSetpoint;
        public float EngineSpeedAutorateSetpoint { get => _engineSpeedAutorateSetpoint; set => Set(ref _engineSpeedAutorateSetpoint, value); }
        private float _engineSpeed_rpm;
        public float EngineSpeed_rpm { get => _engineSpeed_rpm; set => Set(ref _engineSpeed_rpm, value); }
        private DateTime _engineStartedTimeStamp;
        /// <summary>
        /// Starts at DateTime.MinValue and is set to local time by EngineIsRunning. Its setter is
        /// public, so other code can also move it.
        /// </summary>
        public DateTime EngineStartedTimeStamp { get => _engineStartedTimeStamp; set => Set(ref _engineStartedTimeStamp, value); }
        private string _errorMessage = "";
        public string ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }
        private bool _exportingToCloud;
        public bool ExportingToCloud { get => _exportingToCloud; set => Set(ref _exportingToCloud, value); }
        private string _flowUnit = "";
        public string FlowUnit { get => _flowUnit; set => Set(ref _flowUnit, value); }
        private short _gearControl;
        public short GearControl { get => _gearControl; set => Set(ref _gearControl, value); }
        private short _gearControlAutorateSetpoint;
        public short GearControlAutorateSetpoint { get => _gearControlAutorateSetpoint; set => Set(ref _gearControlAutorateSetpoint, value); }
        private int _gearControlMaxBoth;
        public int GearControlMaxBoth { get => _gearControlMaxBoth; set => Set(ref _gearControlMaxBoth, value); }
        private string _hardwareCompany = "";
        public string HardwareCompany { get => _hardwareCompany; set => Set(ref _hardwareCompany, value); }
        private DateTime _hardwareExpirationDateTimeUtc;
        /// <summary>
        /// These UTC dates start at DateTime.MinValue, the default of the type, until they are
        /// written. Nothing in this class converts them.
        /// </summary>
        public DateTime HardwareExpirationDateTimeUtc { get => _hardwareExpirationDateTimeUtc; set => Set(ref _hardwareExpirationDateTimeUtc, value); }
        private string _hardwareLicenseId = "";
        public string HardwareLicenseId { get => _hardwareLicenseId; set => Set(ref _hardwareLicenseId, value); }
        private string _hardwareLicenseName = "";
        public string HardwareLicenseName { get => _hardwareLicenseName; set => Set(ref _hardwareLicenseName, value); }
        private ushort _hardwareLicenseStatus;
        public ushort HardwareLicenseStatus { get => _hardwareLicenseStatus; set => Set(ref _hardwareLicenseStatus, value); }
        private string _hardwareSoftwareVersion = "";
        public string HardwareSoftwareVersion { get => _hardwareSoftwareVersion; set => Set(ref _hardwareSoftwareVersion, value); }
        private DateTime _hardwareSubscriptionDateTimeUtc;
        public DateTime HardwareSubscriptionDateTimeUtc { get => _hardwareSubscriptionDateTimeUtc; set => Set(ref _hardwareSubscriptionDateTimeUtc, value); }
        private DateTime _hardwareValidityDateTimeUtc;
        public DateTime HardwareValidityDateTimeUtc { get => _hardwareValidityDateTimeUtc; set => Set(ref _hardwareValidityDateTimeUtc, value); }
        private bool _holdAutorate;
        public bool HoldAutorate { get => _holdAutorate; set => Set(ref _holdAutorate, value); }
        private short _hydraulicAdditionalFAN1Mode;
        public short HydraulicAdditionalFAN1Mode { get => _hydraulicAdditionalFAN1Mode; set => Set(ref _hydraulicAdditionalFAN1Mode, value); }
        private short _hydraulicAdditionalFAN2Mode;
        public short HydraulicAdditionalFAN2Mode { get => _hydraulicAdditionalFAN2Mode; set => Set(ref _hydraulicAdditionalFAN2Mode, value); }
        private short _hydraulicCPumpMode;
        public short HydraulicCPumpMode { get => _hydraulicCPumpMode; set => Set(ref _hydraulicCPumpMode, value); }
        private int _hydraulicCondition;
        public int HydraulicCondition { get => _hydraulicCondition; set => Set(ref _hydraulicCondition, value); }
        private List<DiagMessageModel> _hydraulicDM1Messages = new List<DiagMessageModel>();
        public List<DiagMessageModel> HydraulicDM1Messages { get => _hydraulicDM1Messages; set => Set(ref _hydraulicDM1Messages, value); }
        private bool _hydraulicDM1MessagesNewOrChanged;
        public bool HydraulicDM1MessagesNewOrChanged { get => _hydraulicDM1MessagesNewOrChanged; set => Set(ref _hydraulicDM1MessagesNewOrChanged, value); }
        private List<DiagMessageModel> _hydraulicDiagMessages = new List<DiagMessageModel>();
        public List<DiagMessageModel> HydraulicDiagMessages { get => _hydraulicDiagMessages; set => Set(ref _hydraulicDiagMessages, value); }
        private bool _hydraulicDiagMessagesNewMessage;
        public bool HydraulicDiagMessagesNewMessage { get => _hydraulicDiagMessagesNewMessage; set => Set(ref _hydraulicDiagMessagesNewMessage, value); }
        private bool _hydraulicError;
        public bool HydraulicError { get => _hydraulicError; set => Set(ref _hydraulicError, value); }
        private short _hydraulicFANMode;
        public short HydraulicFANMode { get => _hydraulicFANMode; set => Set(ref _hydraulicFANMode, value); }
        private ushort[] _hydraulicMessagesArray = new ushort[10];
        public ushort[] HydraulicMessagesArray { get => _hydraulicMessagesArray; set => Set(ref _hydraulicMessagesArray, value); }
        private string _hydraulicModel = "";
        public string HydraulicModel { get => _hydraulicModel; set => Set(ref _hydraulicModel, value); }
        private Memory<ushort> _hydraulicRawDataArray;
        public Memory<ushort> HydraulicRawDataArray { get => _hydraulicRawDataArray; set => Set(ref _hydraulicRawDataArray, value); }
        private string _hydraulicSerialNumber = "";
        public string HydraulicSerialNumber { get => _hydraulicSerialNumber; set => Set(ref _hydraulicSerialNumber, value); }
        private int _iTRCountdownToStartStop;
        public int ITRCountdownToStartStop { get => _iTRCountdownToStartStop; set => Set(ref _iTRCountdownToStartStop, value); }
        private bool _iTREnabled;
        public bool ITREnabled { get => _iTREnabled; set => Set(ref _iTREnabled, value); }
        private bool _iTRInstalled;
        public bool ITRInstalled { get => _iTRInstalled; set => Set(ref _iTRInstalled, value); }
        private int _iTRMode;
        public int ITRMode { get => _iTRMode; set => Set(ref _iTRMode, value); }
        private bool _iTRToggle;
        public bool ITRToggle { get => _iTRToggle; set => Set(ref _iTRToggle, value); }
        private Memory<ushort> _infoRawDataArray1;
        public Memory<ushort> InfoRawDataArray1 { get => _infoRawDataArray1; set => Set(ref _infoRawDataArray1, value); }
        private Memory<ushort> _infoRawDataArray2;
        public Memory<ushort> InfoRawDataArray2 { get => _infoRawDataArray2; set => Set(ref _infoRawDataArray2, value); }
        private Memory<ushort> _infoRawDataArray3;
        public Memory<ushort> InfoRawDataArray3 { get => _infoRawDataArray3; set => Set(ref _infoRawDataArray3, value); }
        private Memory<ushort> _infoRawDataArray4;
        public Memory<ushort> InfoRawDataArray4 { get => _infoRawDataArray4; set => Set(ref _infoRawDataArray4, value); }
        private Memory<ushort> _infoRawDataArray5;
        public Memory<ushort> InfoRawDataArray5 { get => _infoRawDataArray5; set => Set(ref _infoRawDataArray5, value); }
        private bool _instandNeutral;
        public bool InstandNeutral { get => _instandNeutral; set => Set(ref _instandNeutral, value); }
        private List<DiagMessageModel> _interfaceDiagMessages = new List<DiagMessageModel>();
        /// <summary>
        /// Interface and system parts have diagnostic lists but no DM1 list, so they enter
        /// DiagnosticMessagesCount only.
        /// </summary>
        public List<DiagMessageModel> InterfaceDiagMessages { get => _interfaceDiagMessages; set => Set(ref _interfaceDiagMessages, value); }
        private bool _interfaceDiagMessagesNewMessage;
        public bool InterfaceDiagMessagesNewMessage { get => _interfaceDiagMessagesNewMessage; set => Set(ref _interfaceDiagMessagesNewMessage, value); }
        private ushort[] _interfaceMessagesArray = new ushort[10];
        public ushort[] InterfaceMessagesArray { get => _interfaceMessagesArray; set => Set(ref _interfaceMessagesArray, value); }
        private bool _isActive;
        public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }
        private bool _isImpactLite;
        public bool IsImpactLite { get => _isImpactLite; set => Set(ref _isImpactLite, value); }
        /// <summary>
        /// Mirrors Connected, but a change of Connected raises PropertyChanged for Connected only,
        /// never for IsOnline.
        /// </summary>
        public bool IsOnline => Connected;
        private bool _limeCheckEngine;
        public bool LimeCheckEngine { get => _limeCheckEngine; set => Set(ref _limeCheckEngine, value); }
        private bool _limeCheckPump;
        public bool LimeCheckPump { get => _limeCheckPump; set => Set(ref _limeCheckPump, value); }
        private bool _limeCheckTrans;
        public bool LimeCheckTrans { get => _limeCheckTrans; set => Set(ref _limeCheckTrans, value); }
        private bool _limeDefLowLamp;
        public bool LimeDefLowLamp { get => _limeDefLowLamp; set => Set(ref _limeDefLowLamp, value); }
        private bool _limeDieselLow;
        public bool LimeDieselLow { get => _limeDieselLow; set => Set(ref _limeDieselLow, value); }
        private float _limeRpmMax;
        public float LimeRpmMax { get => _limeRpmMax; set => Set(ref _limeRpmMax, value); }
        private float _limeRpmMin;
        public float LimeRpmMin { get => _limeRpmMin; set => Set(ref _limeRpmMin, value); }
        private bool _limeWSPGearBoxOilPressureHighThreshold;
        public bool LimeWSPGearBoxOilPressureHighThreshold { get => _limeWSPGearBoxOilPressureHighThreshold; set => Set(ref _limeWSPGearBoxOilPressureHighThreshold, value); }
        private float _limeWSPGearBoxOilPressureHighThresholdSettings;
        /// <summary>
        /// The threshold settings are floats compared by float equality, so writing the same number
        /// again raises nothing. Each is stored apart from the bool of the same name without
        /// Settings, and neither is checked against the other here.
        /// </summary>
        public float LimeWSPGearBoxOilPressureHighThresholdSettings { get => _limeWSPGearBoxOilPressureHighThresholdSettings; set => Set(ref _limeWSPGearBoxOilPressureHighThresholdSettings, value); }
        private bool _limeWSPGearBoxOilPressureLowThreshold;
        public bool LimeWSPGearBoxOilPressureLowThreshold { get => _limeWSPGearBoxOilPressureLowThreshold; set => Set(ref _limeWSPGearBoxOilPressureLowThreshold, value); }
        private float _limeWSPGearBoxOilPressureLowThresholdSettings;
        public float LimeWSPGearBoxOilPressureLowThresholdSettings { get => _limeWSPGearBoxOilPressureLowThresholdSettings; set => Set(ref _limeWSPGearBoxOilPressureLowThresholdSettings, value); }
        private bool _limeWSPGearBoxOilTemperatureHighThreshold;
        public bool LimeWSPGearBoxOilTemperatureHighThreshold { get => _limeWSPGearBoxOilTemperatureHighThreshold; set => Set(ref _limeWSPGearBoxOilTemperatureHighThreshold, value); }
        private float _limeWSPGearBoxOilTemperatureHighThresholdSettings;
        public float LimeWSPGearBoxOilTemperatureHighThresholdSettings { get => _limeWSPGearBoxOilTemperatureHighThresholdSettings; set => Set(ref _limeWSPGearBoxOilTemperatureHighThresholdSettings, value); }
        private bool _limeWSPGearBoxOilTemperatureLowThreshold;
        public bool LimeWSPGearBoxOilTemperatureLowThreshold { get => _limeWSPGearBoxOilTemperatureLowThreshold; set => Set(ref _limeWSPGearBoxOilTemperatureLowThreshold, value); }
        private float _limeWSPGearBoxOilTemperatureLowThresholdSettings;
        public float LimeWSPGearBoxOilTemperatureLowThresholdSettings { get => _limeWSPGearBoxOilTemperatureLowThresholdSettings; set => Set(ref _limeWSPGearBoxOilTemperatureLowThresholdSettings, value); }
        private bool _limeWSPRodLoadHighThreshold;
        public bool LimeWSPRodLoadHighThreshold { get => _limeWSPRodLoadHighThreshold; set => Set(ref _limeWSPRodLoadHighThreshold, value); }
        private float _limeWSPRodLoadHighThresholdSettings;
        public float LimeWSPRodLoadHighThresholdSettings { get => _limeWSPRodLoadHighThresholdSettings; set => Set(ref _limeWSPRodLoadHighThresholdSettings, value); }
        private bool _limeWSPSuctionPressureHighThreshold;
        public bool LimeWSPSuctionPressureHighThreshold { get => _limeWSPSuctionPressureHighThreshold; set => Set(ref _limeWSPSuctionPressureHighThreshold, value); }
        private float _limeWSPSuctionPressureHighThresholdSettings;
        public float LimeWSPSuctionPressureHighThresholdSettings { get => _limeWSPSuctionPressureHighThresholdSettings; set => Set(ref _limeWSPSuctionPressureHighThresholdSettings, value); }
        private bool _limeWSPSuctionPressureLowThreshold;
        public bool LimeWSPSuctionPressureLowThreshold { get => _limeWSPSuctionPressureLowThreshold; set => Set(ref _limeWSPSuctionPressureLowThreshold, value); }
        private float _limeWSPSuctionPressureLowThresholdSettings;
        public float LimeWSPSuctionPressureLowThresholdSettings { get => _limeWSPSuctionPressureLowThresholdSettings; set => Set(ref _limeWSPSuctionPressureLowThresholdSettings, value); }
        private bool _lockupInhibit;
        public bool LockupInhibit { get => _lockupInhibit; set => Set(ref _lockupInhibit, value); }
        private List<DiagMessageModel> _mPCDiagMessages = new List<DiagMessageModel>();
        /// <summary>
        /// Program messages are summed with the unit's six other diagnostic lists, so
        /// DiagnosticMessagesCount covers both kinds in one total.
        /// </summary>
        public List<DiagMessageModel> MPCDiagMessages { get => _mPCDiagMessages; set => Set(ref _mPCDiagMessages, value); }
        private bool _mPCDiagMessagesNewMessage;
        public bool MPCDiagMessagesNewMessage { get => _mPCDiagMessagesNewMessage; set => Set(ref _mPCDiagMessagesNewMessage, value); }
        private bool _manualLockup;
        public bool ManualLockup { get => _manualLockup; set => Set(ref _manualLockup, value); }
        private bool _manualLockupEnabled;
        public bool ManualLockupEnabled { get => _manualLockupEnabled; set => Set(ref _manualLockupEnabled, value); }
        private bool _overpressureActive;
        public bool OverpressureActive { get => _overpressureActive; set => Set(ref _overpressureActive, value); }
        private bool _overpressureShutdownMPC;
        public bool OverpressureShutdownMPC { get => _overpressureShutdownMPC; set => Set(ref _overpressureShutdownMPC, value); }
        private bool _overpressureShutdownOPTA;
        public bool OverpressureShutdownOPTA { get => _overpressureShutdownOPTA; set => Set(ref _overpressureShutdownOPTA, value); }
        private short _pPAnswerHPPU;
        public short PPAnswerHPPU { get => _pPAnswerHPPU; set => Set(ref _pPAnswerHPPU, value); }
        private short _pPAnswerMPC;
        public short PPAnswerMPC { get => _pPAnswerMPC; set => Set(ref _pPAnswerMPC, value); }
        private short _pPValue;
        public short PPValue { get => _pPValue; set => Set(ref _pPValue, value); }
        private string _pressureUnit = "";
        public string PressureUnit { get => _pressureUnit; set => Set(ref _pressureUnit, value); }
        private string _productionNumber = "";
        public string ProductionNumber { get => _productionNumber; set => Set(ref _productionNumber, value); }
        private ushort _protocolNumber;
        public ushort ProtocolNumber { get => _protocolNumber; set => Set(ref _protocolNumber, value); }
        private int _pumpCondition;
        public int PumpCondition { get => _pumpCondition; set => Set(ref _pumpCondition, value); }
        private List<DiagMessageModel> _pumpDM1Messages = new List<DiagMessageModel>();
        public List<DiagMessageModel> PumpDM1Messages { get => _pumpDM1Messages; set => Set(ref _pumpDM1Messages, value); }
        private bool _pumpDM1MessagesNewOrChanged;
        public bool PumpDM1MessagesNewOrChanged { get => _pumpDM1MessagesNewOrChanged; set => Set(ref _pumpDM1MessagesNewOrChanged, value); }
        private List<DiagMessageModel> _pumpDiagMessages = new List<DiagMessageModel>();
        public List<DiagMessageModel> PumpDiagMessages { get => _pumpDiagMessages; set => Set(ref _pumpDiagMessages, value); }
        private bool _pumpDiagMessagesNewMessage;
        public bool PumpDiagMessagesNewMessage { get => _pumpDiagMessagesNewMessage; set => Set(ref _pumpDiagMessagesNewMessage, value); }
        private bool _pumpError;
        public bool PumpError { get => _pumpError; set => Set(ref _pumpError, value); }
        private ushort[] _pumpMessagesArray = new ushort[10];
        public ushort[] PumpMessagesArray { get => _pumpMessagesArray; set => Set(ref _pumpMessagesArray, value); }
        private string _pumpModel = "";
        public string PumpModel { get => _pumpModel; set => Set(ref _pumpModel, value); }
        private double _pumpRateMax_m3min;
        /// <summary>
        /// The _m3min values are stored as written, with no conversion, and setting one does not
        /// change another; for example, a minimum above the maximum is not corrected here.
        /// </summary>
        public double PumpRateMax_m3min { get => _pumpRateMax_m3min; set => Set(ref _pumpRateMax_m3min, value); }
        private double _pumpRateMinAdjusted_m3min;
        public double PumpRateMinAdjusted_m3min { get => _pumpRateMinAdjusted_m3min; set => Set(ref _pumpRateMinAdjusted_m3min, value); }
        private double _pumpRateMin_m3min;
        public double PumpRateMin_m3min { get => _pumpRateMin_m3min; set => Set(ref _pumpRateMin_m3min, value); }
        private double _pumpRateSetpoint_m3min;
        public double PumpRateSetpoint_m3min { get => _pumpRateSetpoint_m3min; set => Set(ref _pumpRateSetpoint_m3min, value); }
        private Memory<ushort> _pumpRawDataArray;
        public Memory<ushort> PumpRawDataArray { get => _pumpRawDataArray; set => Set(ref _pumpRawDataArray, value); }
        private string _pumpSerialNumber = "";
        public string PumpSerialNumber { get => _pumpSerialNumber; set => Set(ref _pumpSerialNumber, value); }
        private double _rateBaseStep;
        public double RateBaseStep { get => _rateBaseStep; set => Set(ref _rateBaseStep, value); }
        /// <summary>
        /// Converted on each read from RateBaseStep into the PumpRate channel's current unit
        /// through Helper.Rate_m3minToRate. No notice is raised for this property, whether
        /// RateBaseStep changes or the unit does.
        /// </summary>
        public double RateBaseStepInSelectedUnit => Helper.Rate_m3minToRate(RateBaseStep, PumpRate.Unit);
        private Memory<ushort> _rawDataArray0;
        public Memory<ushort> RawDataArray0 { get => _rawDataArray0; set => Set(ref _rawDataArray0, value); }
        private Memory<ushort> _rawDataArray1;
        public Memory<ushort> RawDataArray1 { get => _rawDataArray1; set => Set(ref _rawDataArray1, value); }
        private Memory<ushort> _rawDataArray2;
        public Memory<ushort> RawDataArray2 { get => _rawDataArray2; set => Set(ref _rawDataArray2, value); }
        private Memory<byte> _rawDataArray3;
        /// <summary>
        /// RawDataArray3 and RawDataArray4 hold bytes, unlike the ushort blocks around them;
        /// equality is again by region, not by contents.
        /// </summary>
        public Memory<byte> RawDataArray3 { get => _rawDataArray3; set => Set(ref _rawDataArray3, value); }
        private Memory<byte> _rawDataArray4;
        public Memory<byte> RawDataArray4 { get => _rawDataArray4; set => Set(ref _rawDataArray4, value); }
        private bool _readOrWriteData;
        public bool ReadOrWriteData { get => _readOrWriteData; set => Set(ref _readOrWriteData, value); }
        private bool _resetTotalizer;
        public bool ResetTotalizer { get => _resetTotalizer; set => Set(ref _resetTotalizer, value); }
        private string _rpmUnit = "";
        public string RpmUnit { get => _rpmUnit; set => Set(ref _rpmUnit, value); }
        private bool _showBJRemote;
        public bool ShowBJRemote { get => _showBJRemote; set => Set(ref _showBJRemote, value); }
        private bool _startEngine;
        public bool StartEngine { get => _startEngine; set => Set(ref _startEngine, value); }
        private bool _startEngineIsPressed;
        public bool StartEngineIsPressed { get => _startEngineIsPressed; set => Set(ref _startEngineIsPressed, value); }
        private string _state = "";
        public string State { get => _state; set => Set(ref _state, value); }
        private bool _stopEngine;
        public bool StopEngine { get => _stopEngine; set => Set(ref _stopEngine, value); }
        private bool _stopEngineIsPressed;
        public bool StopEngineIsPressed { get => _stopEngineIsPressed; set => Set(ref _stopEngineIsPressed, value); }
        private List<DiagMessageModel> _systemDiagMessages = new List<DiagMessageModel>();
        public List<DiagMessageModel> SystemDiagMessages { get => _systemDiagMessages; set => Set(ref _systemDiagMessages, value); }
        private bool _systemDiagMessagesNewMessage;
        public bool SystemDiagMessagesNewMessage { get => _systemDiagMessagesNewMessage; set => Set(ref _systemDiagMessagesNewMessage, value); }
        private ushort[] _systemMessagesArray = new ushort[10];
        public ushort[] SystemMessagesArray { get => _systemMessagesArray; set => Set(ref _systemMessagesArray, value); }
        private string _temperatureUnit = "";
        public string TemperatureUnit { get => _temperatureUnit; set => Set(ref _temperatureUnit, value); }
        private int _transmissionCondition;
        public int TransmissionCondition { get => _transmissionCondition; set => Set(ref _transmissionCondition, value); }
        private short _transmissionCurrentGearFeedbackActual;
        /// <summary>
        /// Unlike TransmissionCurrentGearFeedback, these two only store and announce their value.
        /// They feed no channel and do not affect TransmissionInGear or CalculatedPumpRate_m3min.
        /// </summary>
        public short TransmissionCurrentGearFeedbackActual { get => _transmissionCurrentGearFeedbackActual; set => Set(ref _transmissionCurrentGearFeedbackActual, value); }
        private short _transmissionCurrentGearFeedbackSet;
        public short TransmissionCurrentGearFeedbackSet { get => _transmissionCurrentGearFeedbackSet; set => Set(ref _transmissionCurrentGearFeedbackSet, value); }
        private List<DiagMessageModel> _transmissionDM1Messages = new List<DiagMessageModel>();
        public List<DiagMessageModel> TransmissionDM1Messages { get => _transmissionDM1Messages; set => Set(ref _transmissionDM1Messages, value); }
        private bool _transmissionDM1MessagesNewOrChanged;
        public bool TransmissionDM1MessagesNewOrChanged { get => _transmissionDM1MessagesNewOrChanged; set => Set(ref _transmissionDM1MessagesNewOrChanged, value); }
        private List<DiagMessageModel> _transmissionDiagMessages = new List<DiagMessageModel>();
        public List<DiagMessageModel> TransmissionDiagMessages { get => _transmissionDiagMessages; set => Set(ref _transmissionDiagMessages, value); }
        private bool _transmissionDiagMessagesNewMessage;
        public bool TransmissionDiagMessagesNewMessage { get => _transmissionDiagMessagesNewMessage; set => Set(ref _transmissionDiagMessagesNewMessage, value); }
        private bool _transmissionError;
        public bool TransmissionError { get => _transmissionError; set => Set(ref _transmissionError, value); }
        // From the gear feedback, as the tiles send gears: 0 is neutral, -2 the brake, any other gear is engaged.
        public bool TransmissionInBrake => TransmissionCurrentGearFeedback == -2;
        /// <summary>
        /// True for every feedback other than 0 and -2, negative values included, so -1 gives true.
        /// None of these three is announced when the feedback changes; a listener can watch
        /// TransmissionCurrentGearFeedback instead.
        /// </summary>
        public bool TransmissionInGear => !TransmissionIsGearNeutral && !TransmissionInBrake;
        public bool TransmissionIsGearNeutral => TransmissionCurrentGearFeedback == 0;
        private short _transmissionLockup;
        public short TransmissionLockup { get => _transmissionLockup; set => Set(ref _transmissionLockup, value); }
        private bool _transmissionLockupHighlight;
        public bool TransmissionLockupHighlight { get => _transmissionLockupHighlight; set => Set(ref _transmissionLockupHighlight, value); }
        private bool _transmissionLockupInhibitHighlight;
        public bool TransmissionLockupInhibitHighlight { get => _transmissionLockupInhibitHighlight; set => Set(ref _transmissionLockupInhibitHighlight, value); }
        private bool _acidPumpHighlight;
        public bool AcidPumpHighlight { get => _acidPumpHighlight; set => Set(ref _acidPumpHighlight, value); }
        private ushort[] _transmissionMessagesArray = new ushort[10];
        public ushort[] TransmissionMessagesArray { get => _transmissionMessagesArray; set => Set(ref _transmissionMessagesArray, value); }
        private string _transmissionModel = "";
        public string TransmissionModel { get => _transmissionModel; set => Set(ref _transmissionModel, value); }
        private Memory<ushort> _transmissionRawDataArray;
        public Memory<ushort> TransmissionRawDataArray { get => _transmissionRawDataArray; set => Set(ref _transmissionRawDataArray, value); }
        private short _transmissionRequestedGear;
        /// <summary>
        /// Kept apart from the gear feedback: setting a requested gear changes no gear channel and
        /// no derived gear state here.
        /// </summary>
        public short TransmissionRequestedGear { get => _transmissionRequestedGear; set => Set(ref _transmissionRequestedGear, value); }
        private bool _transmissionRequestedGearIsSet;
        public bool TransmissionRequestedGearIsSet { get => _transmissionRequestedGearIsSet; set => Set(ref _transmissionRequestedGearIsSet, value); }
        private short _transmissionRequestedGearOutput;
        public short TransmissionRequestedGearOutput { get => _transmissionRequestedGearOutput; set => Set(ref _transmissionRequestedGearOutput, value); }
        private string _transmissionSerialNumber = "";
        public string TransmissionSerialNumber { get => _transmissionSerialNumber; set => Set(ref _transmissionSerialNumber, value); }
        private bool _triggerDM11;
        public bool TriggerDM11 { get => _triggerDM11; set => Set(ref _triggerDM11, value); }
        private string _unitUID = "";
        public string UnitUID { get => _unitUID; set => Set(ref _unitUID, value); }
        private Memory<ushort> _unitsRawDataArray;
        public Memory<ushort> UnitsRawDataArray { get => _unitsRawDataArray; set => Set(ref _unitsRawDataArray, value); }
        private string _voltageUnit = "";
        public string VoltageUnit { get => _voltageUnit; set => Set(ref _voltageUnit, value); }
        private bool _warmUpInd;
        public bool WarmUpInd { get => _warmUpInd; set => Set(ref _warmUpInd, value); }
        private bool _zeroSetpoint;
        public bool ZeroSetpoint { get => _zeroSetpoint; set => Set(ref _zeroSetpoint, value); }

        /// <summary>
        /// Returns whether the field changed, so setters can do extra work only on a real change:
        /// UnitName, EngineIsRunning, GearControlMax and the two counts all depend on this.
        /// propertyName comes from CallerMemberName, the calling property's name, and
        /// OnPropertyChanged and the suffix tests below rely on it.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // This compares by value for numbers, strings, bools and enums, by reference for lists
            // and arrays, and by region for Memory<T>. For float, NaN equals NaN here, so a run of
            // NaN readings raises a single notice.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            // PropertyChanged, and any recount it causes, runs before the flag event below, so
            // handlers of diagnosticOrDM1MessagesNewOrChanged see the flag already announced.
            OnPropertyChanged(propertyName);
            // The pattern matches only the bool value true, so the event fires on a false-to-true
            // change of a flag named ...NewMessage or ...NewOrChanged. Example:
            // PumpDM1MessagesNewOrChanged going true raises it; going back to false does not.
            if (value is true && (propertyName.EndsWith("NewMessage") || propertyName.EndsWith("NewOrChanged")))
                diagnosticOrDM1MessagesNewOrChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Public, so a caller that edits a message list in place can pass that list's property
        /// name to announce it and force the recount that Set would have done.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Null lists count as 0. Example: engine 2, pump 1 and the other five empty or null
            // give a total of 3, and the count setter raises diagnosticMessagesChanged only if
            // that differs from the last total. A ...NewMessage or ...NewOrChanged name matches
            // neither suffix, so flags never trigger a recount.
            if (propertyName.EndsWith("DiagMessages"))
                DiagnosticMessagesCount = (EngineDiagMessages?.Count ?? 0) + (TransmissionDiagMessages?.Count ?? 0) + (PumpDiagMessages?.Count ?? 0) + (HydraulicDiagMessages?.Count ?? 0)
                    + (InterfaceDiagMessages?.Count ?? 0) + (SystemDiagMessages?.Count ?? 0) + (MPCDiagMessages?.Count ?? 0);
            else if (propertyName.EndsWith("DM1Messages"))
                DM1MessagesCount = (EngineDM1Messages?.Count ?? 0) + (TransmissionDM1Messages?.Count ?? 0) + (PumpDM1Messages?.Count ?? 0) + (HydraulicDM1Messages?.Count ?? 0);
        }
    }
}
