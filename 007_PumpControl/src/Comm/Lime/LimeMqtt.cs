/*
 * Connects one pump device to a shared PrimeWrapper protocol controller and keeps its DeviceData
 * in step with the pump. The constructor subscribes to the controller's connection and pump-added
 * events. Once the pump with this device's id appears, the class attaches to that pump's
 * single-pump controller. Data updates then flow through ParseData into readings, gear and speed
 * values, diagnostic bit arrays and DM1 lists, and config updates set the overpressure setpoint. A
 * background loop started on attach drains the device's command queue, turns each command into a
 * wrapper call through RetryTask, and refreshes ReadOrWriteData from the time of the last update.
 * Start and Stop toggle a flag; a lost pump or a stop removes it from the server and drops the
 * controller reference.
 */
using FluentFTP.Helpers;
using TelnoRel;
using Microsoft.Extensions.Primitives;
using NLog;
using PrimeWrapper;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Comm.SolnoNor;
using PumpControl.Models;
using System.Data;
using System.Diagnostics;
using static System.Collections.Specialized.BitVector32;
using static System.Formats.Asn1.AsnWriter;
using static PumpControl.Models.DeviceData;
using static PumpControl.Models.DiagMessageModel;
using Constants = Localization.Constants;
using static TelnoRel.MelvariaApi;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PumpControl.Comm.Lime
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;
    /// <summary>
    /// Device communication object for one pump; everything it learns from the pump is written into
    /// the shared device.DeviceData model, and everything it sends goes through
    /// singlePumpController.
    /// </summary>
    public class LimeMqtt : DeviceComm
    {
        /// <summary>
        /// Data older than this many milliseconds makes the command loop report ReadOrWriteData
        /// false, so a pump that stops sending updates is flagged within about five seconds of its
        /// last update.
        /// </summary>
        private const UInt16 MaxWaitTimeMsec = 5000;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly Device device;
        private readonly LicenseData license = null;
        /// <summary>
        /// True between Start and Stop; HandleClientConnectionState only reacts to a lost pump
        /// while this is set, and Start and Stop use it to run their side effects only on the
        /// transition.
        /// </summary>
        private bool start = false;
        /// <summary>
        /// Set by the first data update so the snapshot, settings-loaded hook and unit id run once
        /// per instance; it is never reset, so a reconnect of the same instance does not repeat
        /// them.
        /// </summary>
        private bool isInitialized = false;
        private List<string> PersistentRequest = new List<string>();
        /// <summary>
        /// Snapshot taken from the first data update; InitChannelSettings returns without doing
        /// anything while it is still null.
        /// </summary>
        private EquipmentData data = null;
        /// <summary>
        /// Handle of the command loop, kept so a new loop is started only when none exists or the
        /// previous one has finished.
        /// </summary>
        private Task WriteCommandsTask = null;
        /// <summary>
        /// UTC time of the latest data update; starting at MinValue keeps ReadOrWriteData false
        /// until the first update arrives.
        /// </summary>
        private DateTime LastReceivedData = DateTime.MinValue;

        /// <summary>
        /// Lookup tables used below: DM1 texts by SPN and FMI, diagnostic texts for the bit arrays,
        /// and unit translations for the device language.
        /// </summary>
        private SolnoNorDM1Mess modbusdm1mess = new SolnoNorDM1Mess();
        private SolnoNorDiagMess modbusdiagmess = new SolnoNorDiagMess(Constants.GOES_DIAG_MESS);
        private GoesMessUnits modbusunits = new GoesMessUnits();

        /// <summary>
        /// The shared controller is passed in once; singlePumpController is the per-pump handle
        /// obtained when the pump is added and set back to null when it is removed, so every
        /// wrapper call needs it to be non-null.
        /// </summary>
        PrimeWrapper.ProtocolController? protocolController;
        PrimeWrapper.SinglePumpController? singlePumpController;       
        /// <summary>
        /// Subscribes to the shared controller's events right away, so pump-added and connection
        /// callbacks can reach this instance even before Start is called.
        /// </summary>
        public LimeMqtt(Device device, LicenseData license, PrimeWrapper.ProtocolController protocolController) : base(device)
        {
            this.device = device;
            this.license = license;
            this.protocolController = protocolController;
            protocolController.ClientIsConnected += HandleClientConnectionState;
            protocolController.PumpIsAdded += HandlePumpIsAdded;
        }

        /// <summary>
        /// Pump ids are one-based: DeviceIndex 0 gives the LIME_PUMP_ID prefix followed by 1, index
        /// 2 gives the prefix followed by 3. The same id is used for lookup, removal and DM
        /// confirmation.
        /// </summary>
        public string PumpId => $"{Constants.LIME_PUMP_ID}{device.DeviceSettings.DeviceIndex + 1}";
        /// <summary>
        /// Reports false both when no protocol controller is held and when the controller does not
        /// report this id as connected.
        /// </summary>
        public bool IsPumpConnected => protocolController?.IsDeviceConnected(PumpId) ?? false;
        
        /// <summary>
        /// Runs for any pump being added, not only this one, so it checks by id whether this unit's
        /// pump is now connected; the null check on singlePumpController keeps a second event from
        /// subscribing the handlers twice.
        /// </summary>
        private void HandlePumpIsAdded(object? sender, string e)
        {
            if (IsPumpConnected)
            {
                if(this.singlePumpController == null)
                {
                    device.DeviceData.Connected = true;
                    Debug.WriteLine($"{device.LogPrefix}Pump is connected.");
                    log.Info($"{device.LogPrefix}Pump is connected.");
                    this.singlePumpController = protocolController?.GetSinglePumpControllerByName(PumpId);
                    // From here on, data and config updates arrive through the wrapper's events;
                    // the first data update performs the one-time initialization in
                    // HandleDataIsUpdated.
                    this.singlePumpController.DataIsUpdated += this.HandleDataIsUpdated;
                    this.singlePumpController.LogicDataUpdated += HandleConfigIsUpdated;
                    // Starts the command loop only if none is running; the loop ends by itself
                    // once IsPumpConnected turns false, so a later re-add starts a fresh one.
                    if (WriteCommandsTask == null || (WriteCommandsTask?.IsCompleted ?? true))
                    {
                        WriteCommandsTask = Task.Run(StartWriteCommandsTask);
                    }
                }             
            }
        }
        private void HandleConfigIsUpdated(object? sender, LogicConfig e)
        {
            ParseConfig(e);
        }
        /// <summary>
        /// The first update after construction takes a snapshot, fires the settings-loaded hook and
        /// reads the unit id before any parsing; every update, including the first, is then parsed.
        /// </summary>
        private void HandleDataIsUpdated(object? sender, EquipmentData e)
        {
            if (!this.isInitialized)
            {
                this.isInitialized = true;
                this.data = e.CreateSnapshot();
                DeviceConnectedOrSettingsLoaded();
                GetUnitUniqueID();
            }
            ParseData(e);
            // Stamped only after ParseData returns, so an update whose parsing throws leaves the
            // timestamp unchanged and the data counts as stale once MaxWaitTimeMsec has passed.
            this.LastReceivedData = DateTime.UtcNow;
        }

        /// <summary>
        /// Runs on client connection changes; only while started, and only when this pump is no
        /// longer reported connected, does it mark the device disconnected and remove the pump.
        /// </summary>
        private void HandleClientConnectionState(object? sender, string e)
        {
            if (this.start)
            {
                if (!IsPumpConnected)
                {
                    DoStopped();
                }
            }
        }

        public override void DeviceConnectedOrSettingsLoaded()
        {
            OnDeviceCommSettingsLoaded();
        }

        public override void GetUnitUniqueID()
        {
            // The unit id is the MAC address that Helper resolves for the device's configured IP.
            device.DeviceData.UnitUID = Helper.GetMacAddress(device.DeviceSettings.IP);
        }

        /// <summary>
        /// Nothing to prepare up front; every value is filled from the pump's data updates.
        /// </summary>
        public override void InitializeData()
        {
        }

        /// <summary>
        /// On the transition into the started state, a client that is connected but lacks this pump
        /// takes the disconnected path at once. If the client is not yet connected, nothing happens
        /// here and HandleClientConnectionState covers later changes. Repeated calls only keep the
        /// flag set.
        /// </summary>
        public override void Start()
        {
            if (!this.start)
            {
                if (this.protocolController.IsClientConnected && !IsPumpConnected)
                {
                    DoStopped();
                }
            }
            this.start = true;
        }
        /// <summary>
        /// Marks the device disconnected with an error message, then removes the pump on a
        /// background task that is not awaited, so the caller returns before the removal completes.
        /// </summary>
        private void DoStopped()
        {
            device.DeviceData.Connected = false;
            Debug.WriteLine(device.LogPrefix + $"Pump is disconnected.");
            log.Info(device.LogPrefix + $"Pump is disconnected.");
            device.DeviceData.ErrorMessage = device.LogPrefix + $"Pump is disconnected.";
            Task.Run(RemovePumpAsync);
        }
        private async Task RemovePumpAsync()
        {
            await protocolController?.RemoveDeviceFromServerAsync(PumpId);
            // Detaching the data and config handlers and clearing the field lets a later
            // HandlePumpIsAdded pass its null check and attach to a fresh controller.
            if (singlePumpController != null) singlePumpController.DataIsUpdated -= this.HandleDataIsUpdated;
            if (singlePumpController != null) singlePumpController.LogicDataUpdated -= HandleConfigIsUpdated;
            singlePumpController = null;
        }
        /// <summary>
        /// Removes the pump only when leaving the started state while the pump is connected; the
        /// removal runs on a background task and Stop returns at once.
        /// </summary>
        public override void Stop()
        {
            if (this.start)
            {
                if (IsPumpConnected)
                {
                    Task.Run(DoStopAsync);
                }
            }
            this.start = false;
        }
        private async Task DoStopAsync()
        {
            await RemovePumpAsync();
        }

        /// <summary>
        /// Runs the write on the thread pool without waiting and outside the command loop, so it
        /// can interleave with commands the loop is processing at the same time.
        /// </summary>
        public override void SetOverpressureSetpoint(CommandModel commandModel)
        {
            Task.Run(() => SetOverpressureWriteCommand(commandModel));
        }

        #region DoMessages
        /// <summary>
        /// Mirrors every sensor reading into the Readings list by label, adding a channel the first
        /// time a label is seen and updating it afterwards. Any exception stops the pass and goes
        /// only to debug output; entries updated before it keep their new values.
        /// </summary>
        private void ShowData(EquipmentData data)
        {
            List<ChannelModelExtended> readings = device.DeviceData.Readings;
            try
            {
                foreach (SensorReading reading in data.GetAllSensorReadings())
                {
                    int index = -1;
                    // Labels match by exact name, so readings sharing a label all write into the
                    // same channel and the last one in the pass wins.
                    if (!readings.Exists(channel => channel.Name == reading.Label))
                    {
                        readings.Add(new ChannelModelExtended() { Name = reading.Label });
                        index = readings.Count - 1;
                    }
                    else
                        index = readings.FindIndex(channel => channel.Name == reading.Label);
                    if (index != -1)
                    {
                        // Every reading is read as float, and the same unit string is passed for
                        // both unit arguments.
                        readings[index].Value = reading.GetValue<float>();
                        readings[index].SetUnit(reading.Unit, reading.Unit);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(device.LogPrefix + "Error while showing data: " + ex.Message);
            }
        }
        /// <summary>
        /// Configs that failed to parse are ignored, so the last good setpoint stays; both setpoint
        /// fields always receive the same value.
        /// </summary>
        public void ParseConfig(LogicConfig config)
        {
            if (config.ParseSuccessful)
            {
                device.DeviceData.OverpressureSetPoint.Value = config.OvertripStpt;
                device.DeviceData.PumpOverpressureSetpoint.Value = config.OvertripStpt;
            }
        }
        /// <summary>
        /// Copies one data update into DeviceData. The Lime flags, EStop and OverpressureActive are
        /// set before UpdateDiagMessages turns them into bits. EngineError, TransmissionError and
        /// PumpError read the Condition values that UpdateDiagMessages set during the previous
        /// update, so they lag one update behind.
        /// </summary>
        public void ParseData(EquipmentData data)
        {
            // Test-window mirroring runs first and does not change any of the mapped values below.
            if (this.device.MultiPumpControl.Settings.ShowDataTestWindow) ShowData(data);

            device.DeviceData.IsActive = true;
            device.DeviceData.CanControl = true;
            // Either kill input being true reports the unit as in emergency stop.
            device.DeviceData.EStop = data.GetSensorValue<bool>(LimeMqttChannelMapping.EKillRoad) ||
                                      data.GetSensorValue<bool>(LimeMqttChannelMapping.EKillCurb);
            device.DeviceData.OverpressureActive = data.GetSensorValue<bool>(LimeMqttChannelMapping.OvertripAlrm);

            // Read once here and used further down to force the gear feedback to -2.
            bool brake = data.GetSensorValue<bool>(LimeMqttChannelMapping.Brake);
            // After a brake command GearControl holds -2, and while it does, feedback does not
            // overwrite it. Only SetGear with another value or InstandNeutral move it away from
            // -2; GearUp is ignored, and GearDown keeps -2 and sends the brake again.
            if (device.DeviceData.GearControl != -2)
                device.DeviceData.GearControl = ConvertLimeCurrentGearFeedbackToVECGearPosition(
                    data.GetSensorValue<Int16>(LimeMqttChannelMapping.GearControl));
            // Fixed at 9, the highest forward value
            // ConvertLimeCurrentGearFeedbackToVECGearPosition can return.
            device.DeviceData.GearControlMax = 9;
            // The raw reading goes through ConvertRpmValueInRpm, which maps the span
            // LimeRpmMin..LimeRpmMax onto 0–100.
            device.DeviceData.EngineSpeedControl.Value =
                ConvertRpmValueInRpm(data.GetSensorValue<float>(LimeMqttChannelMapping.EngineSpeedControl));
            device.DeviceData.WorkhoursEngineRunning.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.WorkhoursEngineRunning);
            device.DeviceData.WorkhoursPumpRunning.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.WorkhoursPumpRunning);
            device.DeviceData.WorkhoursPumpPERunning.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.WorkhoursPumpPERunning);
            device.DeviceData.WorkhoursPumpFERunning.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.WorkhoursPumpFERunning);

            device.DeviceData.LimeCheckEngine = data.GetSensorValue<bool>(LimeMqttChannelMapping.CheckEngine);
            // Conditions 1 and 2 count as an error; UpdateDiagMessages only ever sets 1 or 4, so
            // this is effectively a check for 1 from the previous update.
            device.DeviceData.EngineError = device.DeviceData.EngineCondition == 1 || device.DeviceData.EngineCondition == 2;

            device.DeviceData.EngineSpeed.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.EngineSpeed);
            // Fixed threshold: a speed reading above 400 counts as running, and 400 itself does
            // not.
            device.DeviceData.EngineIsRunning = device.DeviceData.EngineSpeed.Value > 400;

            // While a start or stop button is held, the enabled state is left alone so feedback
            // does not overwrite it mid-press. Otherwise it is ITRMode above 2 when ITR is
            // enabled, and EngineIsRunning when it is not.
            if (!device.DeviceData.StartEngineIsPressed && !device.DeviceData.StopEngineIsPressed)
            {
                if (device.DeviceData.ITREnabled)
                {
                    device.DeviceData.EngineIsEnabled = device.DeviceData.ITRMode > 2;
                }
                else
                    device.DeviceData.EngineIsEnabled = device.DeviceData.EngineIsRunning;
            }
            device.DeviceData.EngineSpeedSetpointRpm.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineSpeedSetpointRpm);
            device.DeviceData.EngineTorque.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.EngineTorque);
            device.DeviceData.EngineLoad.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.EngineLoad);
            device.DeviceData.EngineOilPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineOilPressure);
            device.DeviceData.EngineOilTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineOilTemperature);
            device.DeviceData.EngineCoolantPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineCoolantPressure);
            device.DeviceData.EngineCoolantTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineCoolantTemperature);
            device.DeviceData.EngineIntercoolerPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineIntercoolerPressure);
            device.DeviceData.EngineIntercoolerTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineIntercoolerTemperature);
            device.DeviceData.EngineChargeAirPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineChargeAirPressure);
            device.DeviceData.EngineChargeAirTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineChargeAirTemperature);
            device.DeviceData.EngineFuelPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineFuelPressure);
            device.DeviceData.EngineFuelTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineFuelTemperature);
            device.DeviceData.EngineFuelLevel.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.EngineFuelLevel);
            device.DeviceData.EngineFuelRate.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.EngineFuelRate);
            device.DeviceData.EngineBatteryVoltage.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineBatteryVoltage);
            device.DeviceData.EngineTotalHoursOfOperation.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineTotalHoursOfOperation);
            device.DeviceData.EngineDefLevel.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.EngineDefLevel);

            device.DeviceData.LimeCheckTrans = data.GetSensorValue<bool>(LimeMqttChannelMapping.CheckTrans);
            device.DeviceData.TransmissionError = device.DeviceData.TransmissionCondition == 1 ||
                                                  device.DeviceData.TransmissionCondition == 2;

            device.DeviceData.TransmissionOilPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.TransmissionOilPressure);
            device.DeviceData.TransmissionOilTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.TransmissionOilTemperature);
            device.DeviceData.TransmissionOilTemperatureTorqueConverter.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.TransmissionOilTemperatureTorqueConverter);
            device.DeviceData.TransmissionOutputSpeed.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.TransmissionOutputSpeed);
            // The requested gear is stored raw, without the conversion applied to the current gear
            // feedback.
            device.DeviceData.TransmissionRequestedGear =
                data.GetSensorValue<Int16>(LimeMqttChannelMapping.TransmissionRequestedGear);
            // The current gear feedback is converted once and copied into feedback, actual,
            // requested output and CurrentGear, so all four always agree. An active brake
            // overrides the converted value with -2.
            Int16 buff = ConvertLimeCurrentGearFeedbackToVECGearPosition(
                data.GetSensorValue<Int16>(LimeMqttChannelMapping.TransmissionCurrentGearFeedback));
            if (brake)
                buff = -2;
            device.DeviceData.TransmissionCurrentGearFeedback = buff;
            device.DeviceData.TransmissionCurrentGearFeedbackActual = buff;
            device.DeviceData.TransmissionRequestedGearOutput = buff;
            device.DeviceData.CurrentGear = device.DeviceData.TransmissionCurrentGearFeedbackActual;
            // Any positive lockup reading becomes 4; zero or a negative reading becomes 2.
            device.DeviceData.TransmissionLockup =
                data.GetSensorValue<float>(LimeMqttChannelMapping.TransmissionLockup) > 0 ? (short)4 : (short)2;
            device.DeviceData.TransmissionLockupInhibitHighlight = device.DeviceData.LockupInhibit;

            device.DeviceData.LimeCheckPump = data.GetSensorValue<bool>(LimeMqttChannelMapping.CheckPump);
            device.DeviceData.PumpError = device.DeviceData.PumpCondition == 1 || device.DeviceData.PumpCondition == 2;

            device.DeviceData.PumpPELubeOilPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpPELubeOilPressure);
            device.DeviceData.PumpPELubeOilTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpPELubeOilTemperature);
            device.DeviceData.PumpFEOilTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpFEOilTemperature);
            device.DeviceData.PumpSuctionPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpSuctionPressure);
            device.DeviceData.PumpSpeed.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.PumpSpeed);
            device.DeviceData.PumpRate.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.PumpRate);
            device.DeviceData.PumpTotal.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.PumpTotal);
            device.DeviceData.PumpDischargePressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpDischargePressure);
            device.DeviceData.PumpDischargePressurePrimary.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpDischargePressurePrimary);
            device.DeviceData.PumpHydraulicHorsePower.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpHydraulicHorsePower);
            device.DeviceData.PumpTotalHoursOfOperation.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpTotalHoursOfOperation);
            device.DeviceData.PumpRodLoad.Value = data.GetSensorValue<float>(LimeMqttChannelMapping.PumpRodLoad);
            device.DeviceData.PumpRodLoadPercent.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpRodLoadPercent);
            device.DeviceData.PumpPEGearboxPressure.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpPEGearboxPressure);
            device.DeviceData.PumpFluidTemperature.Value =
                data.GetSensorValue<float>(LimeMqttChannelMapping.PumpFluidTemperature);
            device.DeviceData.LimeDieselLow =
                data.GetSensorValue<bool>(LimeMqttChannelMapping.DieselLow);
            device.DeviceData.LimeDefLowLamp =
                data.GetSensorValue<bool>(LimeMqttChannelMapping.DefLowLamp);
            // The threshold flags feed the pump diagnostic bits in UpdateDiagMessages; the
            // threshold settings values are only stored.
            device.DeviceData.LimeWSPGearBoxOilPressureLowThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPGearBoxOilPressureLowThreshold);
            device.DeviceData.LimeWSPGearBoxOilPressureHighThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPGearBoxOilPressureHighThreshold);
            device.DeviceData.LimeWSPGearBoxOilTemperatureLowThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPGearBoxOilTemperatureLowThreshold);
            device.DeviceData.LimeWSPGearBoxOilTemperatureHighThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPGearBoxOilTemperatureHighThreshold);
            device.DeviceData.LimeWSPSuctionPressureLowThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPSuctionPressureLowThreshold);
            device.DeviceData.LimeWSPSuctionPressureHighThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPSuctionPressureHighThreshold);
            device.DeviceData.LimeWSPRodLoadHighThreshold = data.GetSensorValue<bool>(LimeMqttChannelMapping.WSPRodLoadHighThreshold);
            device.DeviceData.LimeWSPGearBoxOilPressureLowThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPGearBoxOilPressureLowThresholdSettings);
            device.DeviceData.LimeWSPGearBoxOilPressureHighThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPGearBoxOilPressureHighThresholdSettings);
            device.DeviceData.LimeWSPGearBoxOilTemperatureLowThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPGearBoxOilTemperatureLowThresholdSettings);
            device.DeviceData.LimeWSPGearBoxOilTemperatureHighThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPGearBoxOilTemperatureHighThresholdSettings);
            device.DeviceData.LimeWSPSuctionPressureLowThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPSuctionPressureLowThresholdSettings);
            device.DeviceData.LimeWSPSuctionPressureHighThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPSuctionPressureHighThresholdSettings);
            device.DeviceData.LimeWSPRodLoadHighThresholdSettings = data.GetSensorValue<float>(LimeMqttChannelMapping.WSPRodLoadHighThresholdSettings);

            // Diagnostic bits are rebuilt from the flags set just above, so these calls must stay
            // after them.
            UpdateDiagMessages();
            // Each DM1 triple is passed on only when its SPN is positive. With an SPN of zero or
            // below, the stored DM1 list for that source is left as it was rather than cleared.
            var engineDm1 = (EngineSPN: data.GetSensorValue<Int32>(LimeMqttChannelMapping.EngineSPN), EngineFMI: data.GetSensorValue<Int32>(LimeMqttChannelMapping.EngineFMI), EngineOC: data.GetSensorValue<Int32>(LimeMqttChannelMapping.EngineOC));
            if (engineDm1.EngineSPN > 0) UpdateEngineDM1Message(engineDm1);
            var transDm1 = (TransSPN: data.GetSensorValue<Int32>(LimeMqttChannelMapping.TransSPN), TransFMI: data.GetSensorValue<Int32>(LimeMqttChannelMapping.TransFMI), TransOC: data.GetSensorValue<Int32>(LimeMqttChannelMapping.TransOC));
            if (transDm1.TransSPN > 0) UpdateTransmissionDM1Message(transDm1);
            var otherDm1 = (OtherSPN: data.GetSensorValue<Int32>(LimeMqttChannelMapping.OtherSPN), OtherFMI: data.GetSensorValue<Int32>(LimeMqttChannelMapping.OtherFMI), OtherOC: data.GetSensorValue<Int32>(LimeMqttChannelMapping.OtherOC));
            if (otherDm1.OtherSPN > 0) UpdateOtherDM1Message(otherDm1);
        }
        
        /// <summary>
        /// Maps the raw gear value into -3..9. Values 125–134 shift down by 125 (127 becomes 2, 134
        /// becomes 9), 1–9 pass through, 123 becomes -3 and 124 becomes -2. Zero, negatives, 10–122
        /// and anything above 134 become 0.
        /// </summary>
        private short ConvertLimeCurrentGearFeedbackToVECGearPosition(Int16 value)
        {
            return value switch
            {
                > 124 and <= 134 => (short)(value - 125),
                <= 0 => 0,
                <= 9 => value,
                123 => -3,
                124 => -2,
                _ => 0
            };
        }

        /// <summary>
        /// Builds fresh bit arrays for engine, transmission, pump and interface from the current
        /// flags. Only when a new array differs from the stored one is its message list regenerated
        /// through Helper.GetDiagMessages and the array replaced. Each block subtracts its offset
        /// from an absolute number to get the array index: for the engine, 603 - 600 puts the
        /// check-engine flag at index 3, bit 0.
        /// </summary>
        private void UpdateDiagMessages()
        {
            int OffsetEngine = 600;
            // The length is copied from the stored array, so every index computed below must stay
            // inside it.
            ushort[] tempEngineDiagMessages = new ushort[device.DeviceData.EngineMessagesArray.Length];
            Helper.SetBit(ref tempEngineDiagMessages, 603 - OffsetEngine, 0, device.DeviceData.LimeCheckEngine);
            Helper.SetBit(ref tempEngineDiagMessages, 601 - OffsetEngine, 11, device.DeviceData.LimeDieselLow);
            Helper.SetBit(ref tempEngineDiagMessages, 603 - OffsetEngine, 1, device.DeviceData.LimeDefLowLamp);


            // CompareArrays returns false on any difference and reports isChanged. The list is
            // rebuilt from the previous list, and the new-message flag is only raised here, never
            // cleared in this class.
            if (!(Helper.CompareArrays(tempEngineDiagMessages, device.DeviceData.EngineMessagesArray, out bool isChanged)))
            {
                device.DeviceData.EngineDiagMessages = Helper.GetDiagMessages(device, modbusdiagmess, OffsetEngine, OffsetEngine + 48,
                                                                              tempEngineDiagMessages,
                                                                              device.DeviceData.EngineDiagMessages,
                                                                              MessageSources.Engine);
                device.DeviceData.EngineMessagesArray = tempEngineDiagMessages;
                if(isChanged) device.DeviceData.EngineDiagMessagesNewMessage = isChanged;
            }

            // Condition is 1 while any engine message is listed and 4 otherwise; ParseData reads
            // it on the next update to set EngineError.
            if (device.DeviceData.EngineDiagMessages.Count > 0)
                device.DeviceData.EngineCondition = 1;
            else
                device.DeviceData.EngineCondition = 4;

            // Same pattern as the engine block with offset 608: the check-transmission flag lands
            // at index 611 - 608 = 3, bit 0.
            int OffsetTrans = 608;
            ushort[] tempTransmissionDiagMessages = new ushort[device.DeviceData.TransmissionMessagesArray.Length];
            Helper.SetBit(ref tempTransmissionDiagMessages, 611 - OffsetTrans, 0, device.DeviceData.LimeCheckTrans);

            if (!(Helper.CompareArrays(tempTransmissionDiagMessages, device.DeviceData.TransmissionMessagesArray, out isChanged)))
            {
                device.DeviceData.TransmissionDiagMessages = Helper.GetDiagMessages(device, modbusdiagmess, OffsetTrans, OffsetTrans + 42,
                                                                                    tempTransmissionDiagMessages,
                                                                                    device.DeviceData.TransmissionDiagMessages,
                                                                                    MessageSources.Transmission);
                device.DeviceData.TransmissionMessagesArray = tempTransmissionDiagMessages;
                if (isChanged) device.DeviceData.TransmissionDiagMessagesNewMessage = isChanged;
            }

            if (device.DeviceData.TransmissionDiagMessages.Count > 0)
                device.DeviceData.TransmissionCondition = 1;
            else
                device.DeviceData.TransmissionCondition = 4;

            // Pump bits occupy indices 1, 2, 3 and 7 (617, 618, 619 and 623 minus 616). The
            // gearbox oil pressure, gearbox oil temperature and suction thresholds use bits 7, 1
            // and 5, with the low flags at index 1 and the high flags at index 2.
            int OffsetPump = 616;
            ushort[] tempPumpDiagMessages = new ushort[device.DeviceData.PumpMessagesArray.Length];
            Helper.SetBit(ref tempPumpDiagMessages, 619 - OffsetPump, 5, device.DeviceData.LimeCheckPump);
            Helper.SetBit(ref tempPumpDiagMessages, 623 - OffsetPump, 6, device.DeviceData.OverpressureActive);
            Helper.SetBit(ref tempPumpDiagMessages, 617-OffsetPump, 7, device.DeviceData.LimeWSPGearBoxOilPressureLowThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 618 - OffsetPump, 7, device.DeviceData.LimeWSPGearBoxOilPressureHighThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 617 - OffsetPump, 1, device.DeviceData.LimeWSPGearBoxOilTemperatureLowThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 618 - OffsetPump, 1, device.DeviceData.LimeWSPGearBoxOilTemperatureHighThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 617 - OffsetPump, 5, device.DeviceData.LimeWSPSuctionPressureLowThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 618 - OffsetPump, 5, device.DeviceData.LimeWSPSuctionPressureHighThreshold);
            Helper.SetBit(ref tempPumpDiagMessages, 618 - OffsetPump, 6, device.DeviceData.LimeWSPRodLoadHighThreshold);
            if (!(Helper.CompareArrays(tempPumpDiagMessages, device.DeviceData.PumpMessagesArray, out isChanged)))
            {
                device.DeviceData.PumpDiagMessages = Helper.GetDiagMessages(device, modbusdiagmess, OffsetPump, OffsetPump + 36,
                                                                            tempPumpDiagMessages,
                                                                            device.DeviceData.PumpDiagMessages,
                                                                            MessageSources.Pump);                                                          
                device.DeviceData.PumpMessagesArray = tempPumpDiagMessages;
                if (isChanged) device.DeviceData.PumpDiagMessagesNewMessage = isChanged;
            }

            if (device.DeviceData.PumpDiagMessages.Count > 0)
                device.DeviceData.PumpCondition = 1;
            else
                device.DeviceData.PumpCondition = 4;
                                                                
            // Only the EStop bit is set, at index 639 - 632 = 7, bit 1; unlike the other blocks,
            // no condition value is derived for the interface.
            int OffsetIF = 632;
            ushort[] tempInterfaceDiagMessages = new ushort[device.DeviceData.InterfaceMessagesArray.Length];
            Helper.SetBit(ref tempInterfaceDiagMessages, 639 - OffsetIF, 1, device.DeviceData.EStop);

            if (!(Helper.CompareArrays(tempInterfaceDiagMessages, device.DeviceData.InterfaceMessagesArray, out isChanged)))
            {
                device.DeviceData.InterfaceDiagMessages = Helper.GetDiagMessages(device, modbusdiagmess, OffsetIF, OffsetIF + 24,
                                                                                 tempInterfaceDiagMessages,
                                                                                 device.DeviceData.InterfaceDiagMessages,
                                                                                 MessageSources.Interface);
                device.DeviceData.InterfaceMessagesArray = tempInterfaceDiagMessages;
                if (isChanged) device.DeviceData.InterfaceDiagMessagesNewMessage = isChanged;
            }


        }        
        /// <summary>
        /// Replaces the stored engine DM1 list with one holding only the current code. If the same
        /// SPN, FMI and OC is already listed, the existing entry object is kept, so its original
        /// timestamp survives. The new-or-changed flag is raised only when CompareDm1Messages
        /// reports a change.
        /// </summary>
        private void UpdateEngineDM1Message((Int32 EngineSPN, Int32 EngineFMI, Int32 EngineOC) dm1)
        {
            List<DiagMessageModel> newEngineDM1Messages = new List<DiagMessageModel>();
            newEngineDM1Messages = GetDM1Message(device.DeviceData.EngineDM1Messages, MessageSources.Engine, dm1);
            if (!Helper.CompareDm1Messages(device.DeviceData.EngineDM1Messages, newEngineDM1Messages, out bool isChanged))
            {
                device.DeviceData.EngineDM1Messages = newEngineDM1Messages;
                if (isChanged) device.DeviceData.EngineDM1MessagesNewOrChanged = isChanged;
            }
        }
        private void UpdateTransmissionDM1Message((Int32 TransSPN, Int32 TransFMI, Int32 TransOC) dm1)
        {
            List<DiagMessageModel> newTransmissionDM1Messages = new List<DiagMessageModel>();
            newTransmissionDM1Messages = GetDM1Message(device.DeviceData.TransmissionDM1Messages, MessageSources.Transmission, dm1);
            if (!Helper.CompareDm1Messages(device.DeviceData.TransmissionDM1Messages, newTransmissionDM1Messages, out bool isChanged))
            {
                device.DeviceData.TransmissionDM1Messages = newTransmissionDM1Messages;
                if (isChanged) device.DeviceData.TransmissionDM1MessagesNewOrChanged = isChanged;
            }
        }
        /// <summary>
        /// Codes from the third triple are stored in the pump DM1 list but tagged with source
        /// Unknown.
        /// </summary>
        private void UpdateOtherDM1Message((Int32 OtherSPN, Int32 OtherFMI, Int32 OtherOC) dm1)
        {
            List<DiagMessageModel> newPumpDM1Messages = new List<DiagMessageModel>();
            newPumpDM1Messages = GetDM1Message(device.DeviceData.PumpDM1Messages, MessageSources.Unknown, dm1);
            if (!Helper.CompareDm1Messages(device.DeviceData.PumpDM1Messages, newPumpDM1Messages, out bool isChanged))
            {
                device.DeviceData.PumpDM1Messages = newPumpDM1Messages;
                if (isChanged) device.DeviceData.PumpDM1MessagesNewOrChanged = isChanged;
            }
        }

        /// <summary>
        /// Returns a list with at most one message. In C#'s default unchecked context the casts
        /// wrap, so an FMI of 300 becomes 44. The message text is looked up only for a code not
        /// already in the previous list. On any exception the error is logged and the still empty
        /// list is returned.
        /// </summary>
        private List<DiagMessageModel> GetDM1Message(List<DiagMessageModel> dm1Messages, MessageSources source, (Int32 SPN, Int32 FMI, Int32 OC) dm1)
        {
            List<DiagMessageModel> DM1MessageList = new List<DiagMessageModel>();
            try
            {
                UInt32 SPN = (UInt32)dm1.SPN;
                byte FMI = (byte)dm1.FMI;
                byte OC = (byte)dm1.OC;
                string message = Constants.NO_DM1_MESSAGES;
                // An SPN of zero yields an empty list; the callers in this class only pass
                // positive SPNs.
                if (SPN != 0)
                {
                    // Check, if message already exists and add it to new list
                    var i = dm1Messages.FindIndex(message => DiagMessageModel.DM1MessagesAreEqual(message, SPN, FMI, OC));
                    if (i != -1)
                        DM1MessageList.Add(dm1Messages[i]);
                    // If is does not exist add it and check for remedy message:
                    else
                    {
                        message = modbusdm1mess.GetMessage(SPN.ToString(), FMI.ToString(), device.DeviceSettings.Language);
                        DM1MessageList.Add(new DiagMessageModel(device, DateTime.Now, SPN, FMI, OC, message, source, DiagMessageModel.MessageType.DM1));
                    }
                }
                return DM1MessageList;
            }
            catch (Exception ex)
            {
                log.Error(ex, $"{device.DeviceData.UnitNameOrDefault}, {Constants.ERROR_DM1_MSG_FROM_STEUERGERAET}: {source.ToString()}");
                return DM1MessageList;
            }
        }

        #endregion

        /// <summary>
        /// Converts a given speed control percentage into a rpm value
        /// </summary>
        /// <param name="rpmSetPoint"></param>
        /// <returns>rpm value</returns>
        private float ConvertRpmValueInPercentage(float rpmSetPoint)
        {
            // Maps 0–100 linearly onto LimeRpmMin..LimeRpmMax, clamping below 0 to the minimum and
            // above 100 to the maximum. With a minimum of 600 and a maximum of 2000, an input of
            // 50 gives 600 + 0.5 × 1400 = 1300.
            if (rpmSetPoint < 0)
                return device.DeviceData.LimeRpmMin;
            else if (rpmSetPoint > 100)
                return device.DeviceData.LimeRpmMax;
            else
                return device.DeviceData.LimeRpmMin + (rpmSetPoint / 100) * (device.DeviceData.LimeRpmMax - device.DeviceData.LimeRpmMin);
        }

        /// <summary>
        /// Converts a given rpm value into a speed control percentage value
        /// </summary>
        /// <param name="rpmSetPointPercent"></param>
        /// <returns>Speed control value in percentage</returns>
        private float ConvertRpmValueInRpm(float rpmSetPointPercent)
        {
            // Reverses the mapping above: a value from LimeRpmMin to LimeRpmMax becomes its share
            // of that span on 0–100, a value below the minimum gives 0 and one above the maximum
            // gives 100. With 600 and 2000, a reading of 1300 gives (1300 - 600) / 1400 × 100 =
            // 50.
            if (rpmSetPointPercent < device.DeviceData.LimeRpmMin)
                return 0;
            else if (rpmSetPointPercent > device.DeviceData.LimeRpmMax)
                return 100;
            else
            {
                float rpmSetpoint = (rpmSetPointPercent - device.DeviceData.LimeRpmMin) / (device.DeviceData.LimeRpmMax - device.DeviceData.LimeRpmMin) * 100;
                if (rpmSetpoint < 0) return 0;
                else if (rpmSetpoint > 100) return 100;
                else return rpmSetpoint;
            }
        }
        
        #region Commands

        /// <summary>
        /// Polls the device's command queue every 10 ms while the pump is reported connected,
        /// handling at most one command per pass. Each handled command is then forwarded to
        /// extension devices, even a command this switch ignores. A command whose handling throws
        /// is not forwarded.
        /// </summary>
        private async Task StartWriteCommandsTask()
        {
            while (IsPumpConnected)
            {
                if (device.DeviceCommands.GetCommandToWrite(out var commandModel))
                {
                    try
                    {
                        switch (commandModel.Command)
                        {
                            case Commands.StartEngine:
                                // Start is sent only when the engine is not already running by
                                // ParseData's speed threshold; a start command in Clear mode sends
                                // nothing.
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    if (!device.DeviceData.EngineIsRunning)
                                        await RetryTask(SetStarter, true, nameof(SetStarter));
                                }
                                break;
                            case Commands.StopEngine:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    // Stop uses the same SetStart wrapper call as the start path,
                                    // with false.
                                    await RetryTask(SetStart, false, nameof(SetStart));
                                }
                                break;

                            // Set sends SetIdle(false) and resets GearControl to 0 whatever the
                            // write returned, which also releases the -2 brake hold. Clear
                            // acknowledges the overpressure trip only when it is active.
                            case Commands.InstandNeutral:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(SetIdle, false, nameof(SetIdle));
                                    device.DeviceData.GearControl = 0;
                                }
                                if (commandModel.Mode == CommandModes.Clear)
                                {
                                    if (device.DeviceData.OverpressureActive)
                                        await RetryTask(AcknowledgeOvertrip, nameof(AcknowledgeOvertrip));
                                }
                                break;

                            case Commands.LockupInhibit:
                                break;

                            case Commands.CalHighPressure:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    // The integer passed to Zero is ignored; it always zeroes the
                                    // pump pressure-out channel.
                                    await RetryTask(Zero, 0, nameof(Zero));
                                }
                                break;

                            case Commands.ResetTotalizer:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(ResetTotal, PrimeWrapper.SinglePumpController.Channel.PumpTotal, nameof(ResetTotal));
                                }
                                break;

                            case Commands.ITRToggle:
                                break;

                            case Commands.EStop:
                                // Toggles against the current feedback: when the unit is not in
                                // emergency stop the kill is set, otherwise it is released. The
                                // command's mode and value are not read.
                                if (!device.DeviceData.EStop)
                                {
                                    await RetryTask(SetEKill, true, nameof(SetEKill));
                                }
                                else
                                {
                                    await RetryTask(SetEKill, false, nameof(SetEKill));
                                }
                                break;

                            case Commands.ManualLockup:
                                break;
                            case Commands.OverpressureShutdownMPC:
                            case Commands.OverpressureShutdownOPTA:
                            case Commands.TakeControl:
                                break;
                            case Commands.EngineSpeed:
                                await SetEngineSpeedWriteCommand(commandModel);
                                break;
                            case Commands.ButtonUp:
                            case Commands.ButtonDown:
                                // Speed buttons act only in Manual work mode; in other modes they
                                // are dropped, though still forwarded below.
                                if (device.DeviceData?.WorkMode == DeviceData.WorkModes.Manual)
                                {
                                    await SetEngineSpeedWriteCommand(commandModel);
                                }
                                break;
                            case Commands.GearUp:
                            case Commands.GearDown:
                            case Commands.SetGear:
                                await SetGearWriteCommand(commandModel);
                                break;
                            case Commands.OverpressureSetPoint:
                                await SetOverpressureWriteCommand(commandModel);
                                break;
                            case Commands.CPumpSpeed:
                            case Commands.CPumpSpeedUp:
                            case Commands.CPumpSpeedDown:
                                break;
                            case Commands.ConfirmDiagnosticMessages:
                                // Local active codes are confirmed first, then the overpressure
                                // trip is acknowledged if it is still active.
                                ConfirmAndRollbackActiveCodesForAllECUs();
                                if (device.DeviceData.OverpressureActive)
                                {
                                    await RetryTask(AcknowledgeOvertrip, nameof(AcknowledgeOvertrip));
                                }
                                break;
                            case Commands.ConfirmDM1Messages:
                                // Sent directly rather than through RetryTask, using this pump's
                                // id; a failed send is only logged.
                                ConfirmDM? confirmDM = new ConfirmDM(250, PumpId);
                                confirmDM.Load();
                                if (confirmDM.SendMessage()) log.Info($"{device.LogPrefix}{MelvariaMessages.ClearActiveTroubleCodes}");
                                else log.Error($"{device.LogPrefix}{MelvariaMessages.FailedToClearActiveTroubleCodes}");
                                break;
                            case Commands.WorkMode:
                                // WorkMode and ShiftingSchedule change only local state; nothing
                                // is written to the pump.
                                device.DeviceData.WorkMode = (DeviceData.WorkModes)commandModel.Value;
                                break;
                            case Commands.ShiftingSchedule:
                                device.DeviceData.ShiftingSchedule = (DeviceData.ShiftingSchedules)commandModel.Value;
                                break;
                            case Commands.SetRate:
                                break;
                            
                            case Commands.LimeTestIgnition:
                                // The test commands map Set to true and Clear to false for the
                                // matching wrapper call; any other mode sends nothing.
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(ToggleIgnition, true, nameof(ToggleIgnition));
                                }
                                else if (commandModel.Mode == CommandModes.Clear)
                                {
                                    await RetryTask(ToggleIgnition, false, nameof(ToggleIgnition));
                                }
                                break;
                            case Commands.LimeTestIgnition2:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(ToggleIgnitionV2, true, nameof(ToggleIgnitionV2));
                                }
                                else if (commandModel.Mode == CommandModes.Clear)
                                {
                                    await RetryTask(ToggleIgnitionV2, false, nameof(ToggleIgnitionV2));
                                }
                                break;
                            case Commands.LimeTestStart:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(SetStart, true, nameof(SetStart));
                                }
                                else if (commandModel.Mode == CommandModes.Clear)
                                {
                                    await RetryTask(SetStart, false, nameof(SetStart));
                                }
                                break;
                            case Commands.LimeTestStart2:
                                if (commandModel.Mode == CommandModes.Set)
                                {
                                    await RetryTask(SetStartV2, true, nameof(SetStartV2));
                                }
                                else if (commandModel.Mode == CommandModes.Clear)
                                {
                                    await RetryTask(SetStartV2, false, nameof(SetStartV2));
                                }
                                break;
                        }
                         
                        // Always and for all devices extension forward the command
                        ForwardCommandToExtensionDevices(commandModel, device.DeviceSettings.DeviceIndex);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"{device.LogPrefix}Error: {ex}");
                        log.Error(device.LogPrefix + Constants.ERROR_SEND_COMMAND);
                        // This false lasts only until the end of the pass, where ReadOrWriteData
                        // is recomputed from LastReceivedData.
                        device.DeviceData.ReadOrWriteData = false;
                    }
                }
                // The delay runs on every pass, whether or not a command was handled, which caps
                // how fast the loop polls.
                await Task.Delay(TimeSpan.FromMilliseconds(10));
                // Compared in UTC: with the last update 4.9 s ago the flag is true, and at 5.1 s
                // it is false.
                device.DeviceData.ReadOrWriteData = LastReceivedData.AddMilliseconds(MaxWaitTimeMsec) > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Runs the call a single time on the thread pool and turns a false result or any exception
        /// into a logged false. It never throws, so callers decide from the return value whether to
        /// update local state.
        /// </summary>
        private async Task<bool> RetryTask(Func<bool> action, string callerMehodName)
        {
            bool toReturn = true;
            try
            {
                toReturn = await Task.Run(action);
                if (!toReturn) 
                { 
                    Debug.WriteLine($"MethodName: {callerMehodName}, Task returned false");
                    log.Error($"{device.LogPrefix}MethodName: {callerMehodName}, Task returned false");
                }
            }
            catch (ObjectDisposedException)
            {
                Debug.WriteLine($"MethodName: {callerMehodName}, create Exception trying to execute task.");
                log.Error($"{device.LogPrefix}MethodName: {callerMehodName}, failed to send command.");
                toReturn = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"MethodName: {callerMehodName}, Exception: {ex}");
                log.Error(ex, $"{device.LogPrefix}MethodName: {callerMehodName}, failed to send command. {ex}");
                toReturn = false;
            }
            return toReturn;
        }

        /// <summary>
        /// Same as the overload above, but binds the single argument into a closure before running
        /// it on the thread pool.
        /// </summary>
        private async Task<bool> RetryTask<T0>(Func<T0, bool> action, T0 value, string callerMehodName)
        {
            bool toReturn = true;
            try
            {
                var writeData = () => action(value);
                toReturn = await Task.Run(writeData);
                if (!toReturn) 
                { 
                    Debug.WriteLine($"MethodName: {callerMehodName}, Task returned false");
                    log.Error($"{device.LogPrefix}MethodName: {callerMehodName}, Task returned false");
                }
            }
            catch (ObjectDisposedException)
            {
                Debug.WriteLine($"MethodName: {callerMehodName}, create Exception trying to execute task.");
                log.Error($"{device.LogPrefix}MethodName: {callerMehodName}, failed to send command.");
                toReturn = false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"MethodName: {callerMehodName}, Exception: {ex}");
                log.Error(ex, $"{device.LogPrefix}MethodName: {callerMehodName}, failed to send command. {ex}");
                toReturn = false;
            }
            return toReturn;
        }
        #endregion Commands
        #region LimeCommands

        /// <summary>
        /// These bind wrapper calls to singlePumpController at call time; a command handled after
        /// removal hits the null field and throws, which RetryTask turns into false.
        /// </summary>
        private bool SetStarter(bool value) => singlePumpController.SetStart(value);
        private bool SetStart(bool value) => singlePumpController.SetStart(value);
        private bool Zero(int anything) => singlePumpController.Zero(PrimeWrapper.SinglePumpController.Channel.DischPress);
        private bool ResetTotal(PrimeWrapper.SinglePumpController.Channel value) => singlePumpController.ResetTotal(value: 0, channel: value);
        private bool SetEKill(bool value) => singlePumpController.SetEKill(value);
        private bool SetIdle(bool value) => singlePumpController.SetIdle(value);
        private bool AcknowledgeOvertrip() => singlePumpController.AcknowledgeOvertrip();
        private bool ToggleIgnition(bool value) => singlePumpController.ToggleIgnition(value);
        private bool ToggleIgnitionV2(bool value) => singlePumpController.ToggleIgnitionV2(value);
        private bool SetStartV2(bool value) => singlePumpController.SetStartV2(value);
        /// <summary>
        /// The setpoint is widened to double, and the second argument is always false.
        /// </summary>
        private bool UpdateOvertripSetpoint(float value) => singlePumpController.SetOvertripSetpoint((double)value, false);
        /// <summary>
        /// Sends an increment rather than an absolute speed; the value arrives from
        /// SetEngineSpeedWriteCommand already multiplied by 10.
        /// </summary>
        private bool SetERPM(int value) => singlePumpController.SetERPMByIncrement((double)value);
        private bool Brake() => singlePumpController.SetTBrake();
        private bool WriteGearData(Int16 value) => singlePumpController.ShiftToSpecificGear((double)value);
        /// <summary>
        /// GearUp is ignored while GearControl is negative. Up and down step by one inside
        /// 0..GearControlMax and repeat the current gear at the limits, while SetGear takes the
        /// command value. A value of -2 is sent as a brake and anything else as a specific gear.
        /// GearControl changes only after a successful write: from 3, GearDown writes 2; from 9,
        /// GearUp writes 9 again.
        /// </summary>
        private async Task SetGearWriteCommand(CommandModel commandModel)
        {
            switch (commandModel.Command)
            {
                case Commands.GearUp:
                    if (device.DeviceData.GearControl < 0) return;
                    break;
            }
            var writeValue = commandModel.Command switch
            {
                Commands.GearUp => device.DeviceData.GearControl < device.DeviceData.GearControlMax ? (Int16)(device.DeviceData.GearControl + 1) : device.DeviceData.GearControl,
                Commands.GearDown => device.DeviceData.GearControl > 0 ? (Int16)(device.DeviceData.GearControl - 1) : device.DeviceData.GearControl,
                _ => (Int16)commandModel.Value,
            };
            if (writeValue == -2)
            {
                if(!await RetryTask(Brake, nameof(Brake)))
                {
                    return;
                }
            }
            else
            {
                if(!await RetryTask(WriteGearData, writeValue, nameof(WriteGearData)))
                {
                    return;
                }
            }
            device.DeviceData.GearControl = writeValue;
        }
        /// <summary>
        /// ButtonDown negates the command value. The float is truncated toward zero before scaling,
        /// so 2.7 becomes 2 and is sent as 20, and -2.7 is sent as -20.
        /// </summary>
        private async Task SetEngineSpeedWriteCommand(CommandModel commandModel)
        {
            float writeValue = commandModel.Command switch
            {
                Commands.EngineSpeed => (float)commandModel.Value,
                Commands.ButtonUp => 1 * (float)commandModel.Value,
                Commands.ButtonDown => -1 * (float)commandModel.Value,
                _ => (float)commandModel.Value
            };
            int ldWriteCommand = (int)writeValue * 10;
            if(!await RetryTask(SetERPM, ldWriteCommand, nameof(SetERPM))){
                 return;
            }
        }
        /// <summary>
        /// Both switch arms take the command value. The local setpoint fields are updated only
        /// after the pump accepts the write, and ParseConfig can later overwrite them with the
        /// setpoint the pump reports.
        /// </summary>
        private async Task SetOverpressureWriteCommand(CommandModel commandModel)
        {
            float writeValue = commandModel.Command switch
            {
                Commands.OverpressureSetPoint => (float)commandModel.Value,
                _ => (float)commandModel.Value,
            };
            if(!await RetryTask(UpdateOvertripSetpoint, writeValue, nameof(UpdateOvertripSetpoint))){
                 return;
            }
            device.DeviceData.OverpressureSetPoint.Value = writeValue;
            device.DeviceData.PumpOverpressureSetpoint.Value = writeValue;
        }
        #endregion
        /// <summary>
        /// Does nothing until the first data update has stored a snapshot. Each channel gets its
        /// unit from DeviceData's configured pressure, rpm, temperature, voltage or flow unit,
        /// paired with the translation for the device language.
        /// </summary>
        public override void InitChannelSettings()
        {
            if (this.data == null)
                return;

            // Literal units for percentage and unitless channels; noUnit is applied to fuel rate,
            // pump total and rod load.
            string percentUnit = "[%]";
            string hoursUnit = Constants.UNIT_HOURS;
            string pressureUnit = device.DeviceData.PressureUnit;
            string rpmUnit = device.DeviceData.RpmUnit;
            string temperatureUnit = device.DeviceData.TemperatureUnit;
            string voltageUnit = device.DeviceData.VoltageUnit;
            string flowUnit = device.DeviceData.FlowUnit;
            string noUnit = "-";

            device.DeviceData.EngineSpeedControl.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.OverpressureSetPoint.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.WorkhoursEngineRunning.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.WorkhoursPumpRunning.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.WorkhoursPumpPERunning.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.WorkhoursPumpFERunning.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.EngineSpeed.SetUnit(rpmUnit, GetUnitTranslation(rpmUnit));
            device.DeviceData.EngineSpeedSetpoint.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.EngineSpeedSetpointRpm.SetUnit(rpmUnit, GetUnitTranslation(rpmUnit));
            device.DeviceData.EngineTorque.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.EngineLoad.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.EngineOilPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.EngineOilTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.EngineCoolantPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.EngineCoolantTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.EngineIntercoolerPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.EngineIntercoolerTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.EngineChargeAirPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.EngineChargeAirTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.EngineFuelPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.EngineFuelTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.EngineFuelRate.SetUnit(noUnit, GetUnitTranslation(noUnit));
            device.DeviceData.EngineBatteryVoltage.SetUnit(voltageUnit, GetUnitTranslation(voltageUnit));
            device.DeviceData.EngineTotalHoursOfOperation.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.EngineDefLevel.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.TransmissionOilPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.TransmissionOilTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.TransmissionOilTemperatureTorqueConverter.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.TransmissionOutputSpeed.SetUnit(rpmUnit, GetUnitTranslation(rpmUnit));
            device.DeviceData.PumpPELubeOilPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpPELubeOilTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.PumpFEOilTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
            device.DeviceData.PumpSuctionPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpSpeed.SetUnit(rpmUnit, GetUnitTranslation(rpmUnit));
            device.DeviceData.PumpRate.SetUnit(flowUnit, GetUnitTranslation(flowUnit));
            device.DeviceData.PumpTotal.SetUnit(noUnit, GetUnitTranslation(noUnit));
            device.DeviceData.PumpDischargePressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpDischargePressurePrimary.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpOverpressureSetpoint.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpHydraulicHorsePower.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.PumpTotalHoursOfOperation.SetUnit(hoursUnit, GetUnitTranslation(hoursUnit));
            device.DeviceData.PumpRodLoad.SetUnit(noUnit, GetUnitTranslation(noUnit));
            device.DeviceData.PumpRodLoadPercent.SetUnit(percentUnit, GetUnitTranslation(percentUnit));
            device.DeviceData.PumpPEGearboxPressure.SetUnit(pressureUnit, GetUnitTranslation(pressureUnit));
            device.DeviceData.PumpFluidTemperature.SetUnit(temperatureUnit, GetUnitTranslation(temperatureUnit));
        }
        /// <summary>
        /// Resolves the display text for a unit in the device's configured language through the
        /// units table.
        /// </summary>
        private string GetUnitTranslation(string unit)
        {
            return modbusunits.GetUnitTranslation(unit, device.DeviceSettings.Language);
        }
    }
}
