/*
 * The part of SolnoNorTCP that its other files call but none held: the one set of fields, the
 * constructor, Start/Stop and the connection, the read plan switch (Impact Pro: FetchDataAsync,
 * Impact Lite: CheckAll), the Impact Lite live-data parsers (ImpactLite map, low word first), and
 * the command writers that the work loop (SolnoNorTCP.WorkLoop.cs) dispatches to. A unit whose protocol
 * number (register 0) is 1000 or more is an Impact Lite (ControlReg's second register set).
 */
using System.Net;
using FluentModbus;
using NLog;
using PumpControl.Extensions;
using PumpControl.Models;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Comm.SolnoNor
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    public partial class SolnoNorTCP : DeviceComm
    {
        /// <summary>
        /// Milliseconds, used alike for the client's connect, read and write timeouts.
        /// </summary>
        private const int COMMUNICATION_TIMEOUT = 3000;
        /// <summary>
        /// Relative path resolved through Global.GetFilePath; the diagnostic text table it names is
        /// loaded by the field initializer below each time an instance is constructed.
        /// </summary>
        private const string GOES_DIAG_MESS = "PumpControl/files/GoesDiagMess.txt";

        private readonly Device Device;
        /// <summary>
        /// Created on the first Connect and then reused for every reconnect.
        /// </summary>
        private ModbusTcpClient Client;
        /// <summary>
        /// Replaced on each Start after the previous source is cancelled; Stop cancels the current
        /// one.
        /// </summary>
        private CancellationTokenSource TokenSource = new();
        private SolnoNorTCP_PP PP;
        private readonly SolnoNorDiagMess _solnoNorDiagMess = new(Global.GetFilePath(GOES_DIAG_MESS));
        private readonly SolnoNorDM1Mess _solnoNorDm1Mess = new();
        /// <summary>
        /// Last-read copies of the mode (2) and function (3) registers, refreshed by
        /// ParseLiteControlData. ModeCommand and EngineSpeedCommand change one bit of these copies,
        /// so a command keeps the other bits as last read; before the first read they are 0.
        /// </summary>
        private ushort _controlReg2;
        private ushort _controlReg3;
        /// <summary>
        /// Snapshot filled by ParseUnitsData.
        /// </summary>
        private ushort[] _unitsArray;
        /// <summary>
        /// Cleared by Start and set by Stop before the token is cancelled.
        /// </summary>
        private bool retryCycle;
        /// <summary>
        /// Reset to 0 at the start of each ReadData run.
        /// </summary>
        private int reconnectAttempts;

        public SolnoNorTCP(Device device, LicenseData license) : base(device)
        {
            Device = device;
        }

        /// <summary>
        /// Cancels any earlier run first, so an old loop receives its cancellation before
        /// TokenSource is replaced. Connecting and reading run on the thread pool and the returned
        /// Task is not kept, so Start returns at once. A failed connect is logged and copied into
        /// ErrorMessage, but ModbusTCPConRead is still entered afterwards.
        /// </summary>
        public override void Start()
        {
            TokenSource?.Cancel();
            retryCycle = false;
            Device.DeviceData.ConnectingFailed = false;
            TokenSource = new CancellationTokenSource();
            Task.Run(async () =>
            {
                try
                {
                    Connect();
                }
                catch (Exception ex)
                {
                    Logger.Error(Device.LogPrefix + "Device connection failed: " + ex.Message);
                    Device.DeviceData.ErrorMessage = Device.LogPrefix + "Device Connection Failed..." + Environment.NewLine + ex.Message;
                }
                await ModbusTCPConRead();
            });
        }

        public override void Stop()
        {
            retryCycle = true;
            TokenSource?.Cancel();
            // Disconnects after the cancellation has been signalled.
            Close();
        }

        private void Connect()
        {
            // The ??= keeps one client across reconnects. IPAddress.Parse throws on a malformed IP
            // setting, which Start's catch turns into an ErrorMessage, and BigEndian tells
            // FluentModbus how to order bytes within each register.
            Client ??= new ModbusTcpClient { ConnectTimeout = COMMUNICATION_TIMEOUT, ReadTimeout = COMMUNICATION_TIMEOUT, WriteTimeout = COMMUNICATION_TIMEOUT };
            Client.Connect(new IPEndPoint(IPAddress.Parse(Device.DeviceSettings.IP), Device.DeviceSettings.Port), ModbusEndianness.BigEndian);
            // Reflects the client state right after the attempt.
            Device.DeviceData.Connected = Client.IsConnected;
        }

        /// <summary>
        /// Does nothing if no client was ever created.
        /// </summary>
        private void Close() => Client?.Disconnect();

        /// <summary>
        /// Resets the reconnect counter, runs Work, and disconnects in finally even when Work
        /// throws; the exception still reaches the caller.
        /// </summary>
        private async Task ReadData()
        {
            reconnectAttempts = 0;
            try
            {
                await Work();
            }
            finally
            {
                Close();
            }
        }

        public override void DeviceConnectedOrSettingsLoaded()
        {
            // The unit runs autorate through its mode register (ControlReg.AUTORATE_THROTTLE_RAMP_BIT) where the licence allows it.
            Device.DeviceData.AllowAutorate = Device.MultiPumpControl.License.AutorateIsValid;
            // Runs after AllowAutorate is set, so anything it triggers already sees the licence
            // result.
            OnDeviceCommSettingsLoaded();
        }

        public override void GetUnitUniqueID()
        {
            // UnitUID is the MAC address that Helper finds for the configured IP.
            Device.DeviceData.UnitUID = Helper.GetMacAddress(Device.DeviceSettings.IP);
        }

        public override void InitChannelSettings()
        {
        }

        public override void InitializeData()
        {
            // PP may still be null; the null-conditional call then does nothing.
            PP?.Reset();
        }

        public override void SetOverpressureSetpoint(CommandModel commandModel)
        {
            // Blocks until the async write finishes; GetResult rethrows the write's exception
            // directly rather than wrapped in an AggregateException.
            SendCmndOvptSetpoint(commandModel).GetAwaiter().GetResult();
        }

        /// <summary>
        /// First contact: protocol number (Pro or Lite) and, on a Lite, the licence status.
        /// </summary>
        private async Task AddConsoleCommandValues()
        {
            // Must come first, because IsImpactLite is derived from the ProtocolNumber this call
            // reads. A protocol number of 999 selects the Pro path and 1000 the Lite path, and
            // only Lite units then run Check for the licence status.
            await CheckDeviceProtocolVersion();
            Device.DeviceData.IsImpactLite = Device.DeviceData.ProtocolNumber >= 1000;
            if (Device.DeviceData.IsImpactLite)
                await Check();
            Logger.Info($"{Device.LogPrefix}Protocol {Device.DeviceData.ProtocolNumber} ({(Device.DeviceData.IsImpactLite ? "Impact Lite" : "Impact Pro")})");
        }

        private Task RequestNetworkValues()
        {
            GetUnitUniqueID();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The reader is chosen on every call from the current IsImpactLite value, and all ten
        /// flags pass through unchanged, so both readers receive the same selection of blocks.
        /// </summary>
        private Task SendCommandCheckConsiderSlowData(bool rawData, bool stateData, bool speedData, bool transmissionData, bool hydraulicData, bool unitsData, bool diagData, bool diag2Data, bool infoData, bool configData)
        {
            return Device.DeviceData.IsImpactLite
                ? CheckAll(rawData, stateData, speedData, transmissionData, hydraulicData, unitsData, diagData, diag2Data, infoData, configData)
                : FetchDataAsync(rawData, stateData, speedData, transmissionData, hydraulicData, unitsData, diagData, diag2Data, infoData, configData);
        }

        #region Commands

        /// <summary>
        /// These one-line handlers adapt the names the work loop calls to the register writers; no
        /// extra logic runs in between.
        /// </summary>
        private Task SendNewCommand(CommandModel commandModel) => SendCmndEngineSpeed(commandModel);

        private Task SendSetGearCommand(CommandModel commandModel) => SendCmndGearSpeed(commandModel);

        private Task SendOverpressureSetPointCommand(CommandModel model) => SendCmndOvptSetpoint(model);

        private Task SendCPumpSpeedCommand(CommandModel model) => SendCmndAddrAsync(model);

        private Task SendWorkModeCommand(CommandModel model) => GearDriveMode(model);

        private Task NewToggleAction(CommandModel commandModel) => EngineSpeedMode(commandModel);

        /// <summary>
        /// Only the two overpressure-shutdown commands go to OverPressure; every other toggle
        /// command goes to ModeControl.
        /// </summary>
        private Task DoToggleAction(CommandModel commandModel)
        {
            return commandModel.Command == Commands.OverpressureShutdownMPC || commandModel.Command == Commands.OverpressureShutdownOPTA
                ? OverPressure(commandModel)
                : ModeControl(commandModel);
        }

        /// <summary>
        /// Forwards all four arguments to SetpointMode unchanged.
        /// </summary>
        private Task WriteFloatAsync(int unitModbusId, int register, float value, CancellationToken cancellationToken)
            => SetpointMode(unitModbusId, register, value, cancellationToken);

        private void SendNet(CommandModel commandModel)
        {
            // Only changes local state; nothing is written to the unit here. An enum cast doesn't
            // check that the number names a defined schedule.
            Device.DeviceData.ShiftingSchedule = (DeviceData.ShiftingSchedules)commandModel.Value;
        }

        private void SendSetRateCommand(CommandModel commandModel, bool hold)
        {
            Device.DeviceData.PumpRateSetpoint_m3min = Convert.ToDouble(commandModel.Value);
            Device.DeviceData.HoldAutorate = hold;
            Device.MultiPumpControl.CalculateCombinedRateSetpointData();
        }

        private void SendHoldAutorate(CommandModel commandModel)
        {
            // Convert.ToBoolean treats any nonzero number as true and accepts the strings True and
            // False.
            Device.DeviceData.HoldAutorate = Convert.ToBoolean(commandModel.Value);
        }

        /// <summary>
        /// Steps the gear limit between 1 and GearControlMax. With GearControlMax 6: Increase from
        /// 6 stays 6, Decrease from 6 gives 5, Decrease from 1 stays 1, and any other command
        /// resets it to 6. Increase also pulls a value above the maximum back down to it.
        /// </summary>
        private void ManualGearControl(CommandModel commandModel)
        {
            var data = Device.DeviceData;
            data.GearControlMaxBoth = commandModel.Command switch
            {
                Commands.IncreaseManualGearControlMax => Math.Min(data.GearControlMaxBoth + 1, data.GearControlMax),
                Commands.DecreaseManualGearControlMax => Math.Max(data.GearControlMaxBoth - 1, 1),
                _ => data.GearControlMax,
            };
        }

        private void ZeroSetPoint()
        {
            Device.DeviceData.PumpRateSetpoint_m3min = 0;
            // Recalculated right after zeroing, so the combined setpoint reflects the zero at
            // once.
            Device.MultiPumpControl.CalculateCombinedRateSetpointData();
        }

        private async Task SendPressureTestCommand(CommandModel model)
        {
            // Parameters are written first; if that write throws, the await stops here and the
            // start command is never sent.
            await WriteParametersForPressureTest(model);
            await EngineSpeedMode(new CommandModel(Commands.PressureTestStart, CommandModes.Set));
        }

        /// <summary>
        /// Function register (3) after the command: its bit set, cleared or toggled by the mode.
        /// </summary>
        private ushort EngineSpeedCommand(CommandModel commandModel)
        {
            // Unknown commands give -1, which ApplyMode treats as no change. LockupInhibit and
            // PressureTestStart map to the same bit, so either command changes that one flag.
            int bit = commandModel.Command switch
            {
                Commands.StartEngine => ControlReg.START_ENGINE_BIT,
                Commands.StopEngine => ControlReg.STOP_ENGINE_BIT,
                Commands.InstandNeutral => ControlReg.INSTANT_NEUTRAL_BIT,
                Commands.LockupInhibit or Commands.PressureTestStart => ControlReg.PRESSURE_TEST_BIT,
                Commands.CalHighPressure => ControlReg.CAL_HIGH_PRESSURE_BIT,
                Commands.ResetTotalizer => ControlReg.RESET_TOTALIZER_BIT,
                Commands.ITRToggle => ControlReg.ITR_TOGGLE_BIT,
                Commands.EStop => ControlReg.E_STOP_BIT,
                _ => -1,
            };
            return ApplyMode(_controlReg3, bit, commandModel.Mode);
        }

        /// <summary>
        /// Mode register (2) after the command; AutorateMode takes On/Off.
        /// </summary>
        private ushort ModeCommand(CommandModel commandModel)
        {
            // Built on _controlReg2 from the last read; unmapped commands return it unchanged.
            int bit = commandModel.Command switch
            {
                Commands.TakeControl => ControlReg.ACTIVATE_CONTROL_BIT,
                Commands.OverpressureShutdownMPC => ControlReg.OVERPRESSURE_SHUTDOWN_MPC_BIT,
                Commands.OverpressureShutdownOPTA => ControlReg.OVERPRESSURE_SHUTDOWN_OPTA_BIT,
                Commands.ManualLockup => ControlReg.MANUAL_LOCKUP_BIT,
                Commands.AutorateMode => ControlReg.AUTORATE_THROTTLE_RAMP_BIT,
                Commands.DualFuelOnOff => ControlReg.DUAL_FUEL_ON_OFF_BIT,
                Commands.TriggerDm11 => ControlReg.TRIGGER_DM11_BIT,
                _ => -1,
            };
            return ApplyMode(_controlReg2, bit, commandModel.Mode);
        }

        /// <summary>
        /// Returns the register with one bit changed by mode. With register 5 (binary 101) and bit
        /// 1, Set gives 7, Toggle gives 7 and Clear gives 5; with bit 2, Clear gives 1. Any mode
        /// other than Clear, Off, OFF or Toggle sets the bit, and a negative bit returns the
        /// register as is.
        /// </summary>
        private static ushort ApplyMode(ushort register, int bit, CommandModes mode)
        {
            if (bit < 0) return register;
            return mode switch
            {
                CommandModes.Clear or CommandModes.Off or CommandModes.OFF => (ushort)(register & ~(1 << bit)),
                CommandModes.Toggle => (ushort)(register ^ (1 << bit)),
                _ => (ushort)(register | (1 << bit)),
            };
        }

        #endregion

        #region Impact Lite live data

        /// <summary>
        /// Decodes the control block: status, mode, function and feedback registers into flags,
        /// then setpoints, ITR state and work-hour counters, all at absolute addresses offset by
        /// the block's start register. Engine and transmission parsing read ITREnabled, ITRMode and
        /// LockupInhibit set here, so unless this runs first in a cycle they see the previous
        /// cycle's values.
        /// </summary>
        private void ParseLiteControlData()
        {
            var data = Device.DeviceData.ControlRawDataArray;
            ushort offset = ImpactLite.CONTROL_DATA_START_REG_ADDRESS;
            var dd = Device.DeviceData;

            // Only status value 4 means active; any other value makes the unit inactive and
            // removes control. The comparison runs before the assignment, so only transitions are
            // logged.
            var isActive = data.GetUshort(ControlReg.STATUS_REGISTER, offset) == 4;
            if (dd.IsActive != isActive) Logger.Info($"{Device.LogPrefix}Active: {isActive}");
            dd.IsActive = isActive;
            dd.CanControl = isActive;

            // Kept in the field so ModeCommand can build the next mode write from it.
            _controlReg2 = data.GetUshort(ControlReg.MODE_REGISTER, offset);
            dd.OverpressureShutdownMPC = _controlReg2.CheckBit(ControlReg.OVERPRESSURE_SHUTDOWN_MPC_BIT);
            dd.OverpressureShutdownOPTA = _controlReg2.CheckBit(ControlReg.OVERPRESSURE_SHUTDOWN_OPTA_BIT);
            dd.ManualLockup = _controlReg2.CheckBit(ControlReg.MANUAL_LOCKUP_BIT);
            dd.DualFuelActive = _controlReg2.CheckBit(ControlReg.DUAL_FUEL_ACTICE_BIT);
            dd.TriggerDM11 = _controlReg2.CheckBit(ControlReg.TRIGGER_DM11_BIT);

            // Kept for EngineSpeedCommand in the same way; LockupInhibit is read from the
            // pressure-test bit, the same bit the LockupInhibit command writes.
            _controlReg3 = data.GetUshort(ControlReg.FUNCTIONS_REGISTER, offset);
            dd.StartEngine = _controlReg3.CheckBit(ControlReg.START_ENGINE_BIT);
            dd.StopEngine = _controlReg3.CheckBit(ControlReg.STOP_ENGINE_BIT);
            dd.InstandNeutral = _controlReg3.CheckBit(ControlReg.INSTANT_NEUTRAL_BIT);
            dd.LockupInhibit = _controlReg3.CheckBit(ControlReg.PRESSURE_TEST_BIT);
            dd.CalHighPressure = _controlReg3.CheckBit(ControlReg.CAL_HIGH_PRESSURE_BIT);
            dd.ResetTotalizer = _controlReg3.CheckBit(ControlReg.RESET_TOTALIZER_BIT);
            dd.ITRToggle = _controlReg3.CheckBit(ControlReg.ITR_TOGGLE_BIT);
            dd.EStop = _controlReg3.CheckBit(ControlReg.E_STOP_BIT);

            var feedback = data.GetUshort(ControlReg.FEEDBACK_REGISTER, offset);
            dd.OverpressureActive = feedback.CheckBit(ControlReg.OVERPRESSURE_ACTIVE_BIT);
            dd.CPumpAvailable = feedback.CheckBit(ControlReg.C_PUMP_AVAILABLE_BIT);
            dd.ITRInstalled = feedback.CheckBit(ControlReg.ITR_INSTALLED_BIT);
            dd.ITREnabled = feedback.CheckBit(ControlReg.ITR_ENABLED_BIT);
            dd.ManualLockupEnabled = feedback.CheckBit(ControlReg.MANUAL_LOCKUP_ENABLED_BIT);
            dd.DualFuelInstalled = feedback.CheckBit(ControlReg.DUAL_FUEL_INSTALLED_BIT);

            // These addresses come from ControlReg helpers that take the Device, not from fixed
            // ImpactLite constants.
            dd.GearControl = data.GetShort(ControlReg.GearControl(Device), offset);
            dd.GearControlMax = data.GetShort(ImpactLite.GEAR_CONTROL_MAX, offset);
            dd.EngineSpeedControl.Value = data.GetFloat(ControlReg.EngineSpeedControl(Device), offset, false);
            dd.CPumpSpeedControl.Value = data.GetFloat(ControlReg.CPumpSpeedControl(Device), offset, false);
            dd.OverpressureSetPoint.Value = data.GetFloat(ControlReg.OverpressureSetpoint(Device), offset, false);

            // -1 when ITR isn't installed, 0 when installed but disabled, otherwise the mode
            // register; the countdown is 0 unless ITR is both installed and enabled. The battery
            // voltages below are read in every case.
            dd.ITRMode = !dd.ITRInstalled ? -1 : dd.ITREnabled ? data.GetUshort(ImpactLite.ITR_MODE, offset) : 0;
            dd.ITRCountdownToStartStop = dd.ITRInstalled && dd.ITREnabled ? data.GetUshort(ImpactLite.ITR_COUNTDOWN_TO_START_STOP, offset) : 0;
            dd.ITRBatteryVoltageSystem.Value = data.GetFloat(ImpactLite.ITR_BATTERY_VOLTAGE_SYSTEM, offset, false);
            dd.ITRBatteryVoltageStarter.Value = data.GetFloat(ImpactLite.ITR_BATTERY_VOLTAGE_STARTER, offset, false);

            // Each work-hour counter spans two registers.
            dd.WorkhoursIgnition.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_IGNITION, offset, false);
            dd.WorkhoursEngineRunning.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_ENGINE_RUNNING, offset, false);
            dd.WorkhoursEngineIdle.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_ENGINE_IDLE, offset, false);
            dd.WorkhoursEngineITR.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_ENGINE_ITR, offset, false);
            dd.WorkhoursTransmissionRunning.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_TRANSMISSION_RUNNING, offset, false);
            dd.WorkhoursTransmissionInGear.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_TRANSMISSION_IN_GEAR, offset, false);
            dd.WorkhoursPumpRunning.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_PUMP_RUNNING, offset, false);
            dd.WorkhoursPumpPERunning.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_PUMP_PE_RUNNING, offset, false);
            dd.WorkhoursPumpFERunning.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_PUMP_FE_RUNNING, offset, false);
            dd.WorkhoursReserve.Value = data.GetInt2Reg(ImpactLite.WORKHOURS_RESERVE, offset, false);
        }

        private void ParseLiteEngineData()
        {
            var data = Device.DeviceData.EngineRawDataArray;
            ushort offset = ImpactLite.ENGINE_DATA_START_REG_ADDRESS;
            var dd = Device.DeviceData;

            // Condition sits in byte 1 of its register; values 1 and 2 count as an error, every
            // other value as no error.
            dd.EngineCondition = data.GetByte(ImpactLite.ENGINE_CONDITION, 1, offset);
            dd.EngineError = dd.EngineCondition == 1 || dd.EngineCondition == 2;
            dd.EngineSpeed.Value = data.GetFloat(ImpactLite.ENGINE_SPEED, offset, false);
            dd.EngineSpeed_rpm = dd.EngineSpeed.Value;
            // Running means a speed above 400; exactly 400 counts as stopped.
            dd.EngineIsRunning = dd.EngineSpeed.Value > 400;
            // While a start or stop press is flagged, EngineIsEnabled keeps its last value.
            // Otherwise it follows ITRMode > 2 when ITR is enabled (mode 3 enables, mode 2
            // doesn't) and whether the engine is running when it isn't.
            if (!dd.StartEngineIsPressed && !dd.StopEngineIsPressed)
                dd.EngineIsEnabled = dd.ITREnabled ? dd.ITRMode > 2 : dd.EngineIsRunning;

            dd.EngineSpeedSetpoint.Value = data.GetFloat(ImpactLite.ENGINE_SPEED_SETPOINT, offset, false);
            dd.EngineSpeedSetpointRpm.Value = data.GetFloat(ImpactLite.ENGINE_SPEED_SETPOINT_RPM, offset, false);
            dd.EngineSpeedSetpointOutput.Value = data.GetFloat(ImpactLite.ENGINE_SPEED_SETPOINT_OUTPUT, offset, false);
            dd.EngineTorque.Value = data.GetFloat(ImpactLite.ENGINE_TORQUE, offset, false);
            dd.EngineLoad.Value = data.GetFloat(ImpactLite.ENGINE_LOAD, offset, false);
            dd.EngineOilPressure.Value = data.GetFloat(ImpactLite.ENGINE_OIL_PRESSURE, offset, false);
            dd.EngineOilTemperature.Value = data.GetFloat(ImpactLite.ENGINE_OIL_TEMPERATURE, offset, false);
            dd.EngineOilQuality.Value = data.GetFloat(ImpactLite.ENGINE_OIL_QUALITY, offset, false);
            dd.EngineCrankasePressure.Value = data.GetFloat(ImpactLite.ENGINE_CRANKCASE_PRESSURE, offset, false);
            dd.EngineCoolantPressure.Value = data.GetFloat(ImpactLite.ENGINE_COOLANT_PRESSURE, offset, false);
            dd.EngineCoolantTemperature.Value = data.GetFloat(ImpactLite.ENGINE_COOLANT_TEMPERATURE, offset, false);
            dd.EngineIntercoolerPressure.Value = data.GetFloat(ImpactLite.ENGINE_INTERCOOLER_PRESSURE, offset, false);
            dd.EngineIntercoolerTemperature.Value = data.GetFloat(ImpactLite.ENGINE_INTERCOOLER_TEMPERATURE, offset, false);
            dd.EngineChargeAirPressure.Value = data.GetFloat(ImpactLite.ENGINE_CHARGE_AIR_PRESSURE, offset, false);
            dd.EngineChargeAirTemperature.Value = data.GetFloat(ImpactLite.ENGINE_CHARGE_AIR_TEMPERATURE, offset, false);
            dd.EngineFuelPressure.Value = data.GetFloat(ImpactLite.ENGINE_FUEL_PRESSURE, offset, false);
            dd.EngineFuelTemperature.Value = data.GetFloat(ImpactLite.ENGINE_FUEL_TEMPERATURE, offset, false);
            dd.EngineFuelLevel.Value = data.GetFloat(ImpactLite.ENGINE_FUEL_LEVEL, offset, false);
            dd.EngineFuelRate.Value = data.GetFloat(ImpactLite.ENGINE_FUEL_RATE, offset, false);
            dd.EngineTotalFuelUsed.Value = data.GetFloat(ImpactLite.ENGINE_TOTAL_FUEL_USED, offset, false);
            dd.EngineDefLevel.Value = data.GetFloat(ImpactLite.ENGINE_DEF_LEVEL, offset, false);
            dd.EngineBatteryVoltage.Value = data.GetFloat(ImpactLite.ENGINE_BATTERY_VOLTAGE, offset, false);
            dd.EngineTotalHoursOfOperation.Value = data.GetFloat(ImpactLite.ENGINE_TOTAL_HOURS_OF_OPERATION, offset, false);
            dd.TurbineIntakeTemperature1.Value = data.GetFloat(ImpactLite.ENGINE_TURBINE_INTAKE_TEMPERATURE_1, offset, false);
            dd.TurbineIntakeTemperature2.Value = data.GetFloat(ImpactLite.ENGINE_TURBINE_INTAKE_TEMPERATURE_2, offset, false);
            dd.TurbineIntakeTemperature3.Value = data.GetFloat(ImpactLite.ENGINE_TURBINE_INTAKE_TEMPERATURE_3, offset, false);
            dd.TurbineIntakeTemperature4.Value = data.GetFloat(ImpactLite.ENGINE_TURBINE_INTAKE_TEMPERATURE_4, offset, false);
        }

        private void ParseLiteTransmissionData()
        {
            var data = Device.DeviceData.TransmissionRawDataArray;
            ushort offset = ImpactLite.TRANSMISSION_DATA_START_REG_ADDRESS;
            var dd = Device.DeviceData;

            // Same condition rule as the engine: byte 1, with values 1 or 2 meaning error.
            dd.TransmissionCondition = data.GetByte(ImpactLite.TRANSMISSION_CONDITION, 1, offset);
            dd.TransmissionError = dd.TransmissionCondition == 1 || dd.TransmissionCondition == 2;
            dd.TransmissionOilPressure.Value = data.GetFloat(ImpactLite.TRANSMISSION_OIL_PRESSURE, offset, false);
            dd.TransmissionOilTemperature.Value = data.GetFloat(ImpactLite.TRANSMISSION_OIL_TEMPERATURE, offset, false);
            dd.TransmissionOilTemperatureTorqueConverter.Value = data.GetFloat(ImpactLite.TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER, offset, false);
            dd.TransmissionOilQuality.Value = data.GetFloat(ImpactLite.TRANSMISSION_OIL_QUALITY, offset, false);
            dd.TransmissionInputSpeed.Value = data.GetFloat(ImpactLite.TRANSMISSION_INPUT_SPEED, offset, false);
            dd.TransmissionOutputSpeed.Value = data.GetFloat(ImpactLite.TRANSMISSION_OUTPUT_SPEED, offset, false);
            dd.TransmissionRatio.Value = data.GetFloat(ImpactLite.TRANSMISSION_RATIO, offset, false);
            dd.TransmissionRequestedGear = data.GetShort(ImpactLite.TRANSMISSION_REQUESTED_GEAR, offset);
            dd.TransmissionCurrentGearFeedback = data.GetShort(ImpactLite.TRANSMISSION_CURRENT_GEAR_FEEDBACK, offset);
            dd.TransmissionCurrentGearFeedbackSet = data.GetShort(ImpactLite.TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET, offset);
            dd.TransmissionCurrentGearFeedbackActual = data.GetShort(ImpactLite.TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL, offset);
            dd.TransmissionRequestedGearOutput = data.GetShort(ImpactLite.TRANSMISSION_REQUESTED_GEAR_OUTPUT, offset);
            // CurrentGear follows the actual gear feedback, not the requested gear.
            dd.CurrentGear = dd.TransmissionCurrentGearFeedbackActual;
            dd.TransmissionLockup = data.GetShort(ImpactLite.TRANSMISSION_LOCKUP, offset);
            // Highlighted only when lockup reads exactly 1; the inhibit highlight mirrors
            // LockupInhibit from the last control parse.
            dd.TransmissionLockupHighlight = dd.TransmissionLockup == 1;
            dd.TransmissionLockupInhibitHighlight = dd.LockupInhibit;
            dd.TransmissionTotalHoursOfOperation.Value = data.GetFloat(ImpactLite.TRANSMISSION_TOTAL_HOURS_OF_OPERATION, offset, false);
        }

        private void ParseLitePumpData()
        {
            var data = Device.DeviceData.PumpRawDataArray;
            ushort offset = ImpactLite.PUMP_DATA_START_REG_ADDRESS;
            var dd = Device.DeviceData;

            // Condition rule as for engine and transmission.
            dd.PumpCondition = data.GetByte(ImpactLite.PUMP_CONDITION, 1, offset);
            dd.PumpError = dd.PumpCondition == 1 || dd.PumpCondition == 2;
            dd.PumpPELubeOilPressure.Value = data.GetFloat(ImpactLite.PUMP_PE_LUBE_OIL_PRESSURE, offset, false);
            dd.PumpPELubeOilTemperature.Value = data.GetFloat(ImpactLite.PUMP_PE_LUBE_OIL_TEMPERATURE, offset, false);
            dd.PumpPEGearboxPressure.Value = data.GetFloat(ImpactLite.PUMP_GEARBOX_PRESSURE, offset, false);
            dd.PumpPELubeOilQuality.Value = data.GetFloat(ImpactLite.PUMP_LUBE_OIL_QUALITY, offset, false);
            dd.PumpFEOilPressure.Value = data.GetFloat(ImpactLite.PUMP_FE_LUBE_OIL_PRESSURE, offset, false);
            dd.PumpFEOilTemperature.Value = data.GetFloat(ImpactLite.PUMP_FE_LUBE_OIL_TEMPERATURE, offset, false);
            dd.PumpSuctionPressure.Value = data.GetFloat(ImpactLite.PUMP_SUCTION_PRESSURE, offset, false);
            dd.PumpSpeed.Value = data.GetFloat(ImpactLite.PUMP_SPEED, offset, false);
            dd.PumpRate.Value = data.GetFloat(ImpactLite.PUMP_RATE, offset, false);
            dd.PumpTotal.Value = data.GetFloat(ImpactLite.PUMP_TOTAL, offset, false);
            dd.PumpDischargePressure.Value = data.GetFloat(ImpactLite.PUMP_DISCHARGE_PRESSURE, offset, false);
            dd.PumpDischargePressurePrimary.Value = data.GetFloat(ImpactLite.PUMP_DISCHARGE_PRESSURE_PRIMARY, offset, false);
            dd.PumpDischargePressureBackup.Value = data.GetFloat(ImpactLite.PUMP_DISCHARGE_PRESSURE_BACKUP, offset, false);
            dd.PumpOverpressureSetpoint.Value = data.GetFloat(ImpactLite.PUMP_OVERPRESSURE_SETPOINT, offset, false);
            dd.PumpHydraulicHorsePower.Value = data.GetFloat(ImpactLite.PUMP_HYDRAULIC_HORSE_POWER, offset, false);
            dd.PumpRodLoad.Value = data.GetFloat(ImpactLite.PUMP_ROD_LOAD, offset, false);
            dd.PumpRodLoadPercent.Value = data.GetFloat(ImpactLite.PUMP_ROD_LOAD_PERCENT, offset, false);
            dd.PumpTotalHoursOfOperation.Value = data.GetFloat(ImpactLite.PUMP_TOTAL_HOURS_OF_OPERATION, offset, false);
        }

        private void ParseLiteHydraulicData()
        {
            var data = Device.DeviceData.HydraulicRawDataArray;
            ushort offset = ImpactLite.HYDRAULIC_DATA_START_REG_ADDRESS;
            var dd = Device.DeviceData;

            dd.HydraulicCondition = data.GetByte(ImpactLite.HYDRAULIC_CONDITION, 1, offset);
            dd.HydraulicError = dd.HydraulicCondition == 1 || dd.HydraulicCondition == 2;
            dd.HydraulicFANSpeed.Value = data.GetFloat(ImpactLite.HYDRAULIC_FAN_SPEED, offset, false);
            dd.HydraulicFANChargePressure.Value = data.GetFloat(ImpactLite.HYDRAULIC_FAN_CHARGE_PRESSURE, offset, false);
            dd.HydraulicFANWorkPressure.Value = data.GetFloat(ImpactLite.HYDRAULIC_FAN_WORK_PRESSURE, offset, false);
            dd.HydraulicFANSpeedSetpoint.Value = data.GetFloat(ImpactLite.HYDRAULIC_FAN_SPEED_SETPOINT, offset, false);
            dd.HydraulicCPumpSpeed.Value = data.GetFloat(ImpactLite.HYDRAULIC_C_PUMP_SPEED, offset, false);
            dd.HydraulicCPumpChargePressure.Value = data.GetFloat(ImpactLite.HYDRAULIC_C_PUMP_CHARGE_PRESSURE, offset, false);
            dd.HydraulicCPumpWorkPressure.Value = data.GetFloat(ImpactLite.HYDRAULIC_C_PUMP_WORK_PRESSURE, offset, false);
            dd.HydraulicCPumpSpeedSetpoint.Value = data.GetFloat(ImpactLite.HYDRAULIC_C_PUMP_SPEED_SETPOINT, offset, false);
            dd.HydraulicOilTemperature.Value = data.GetFloat(ImpactLite.HYDRAULIC_OIL_TEMPERATURE, offset, false);
            dd.HydraulicOilQuality.Value = data.GetFloat(ImpactLite.HYDRAULIC_OIL_QUALITY, offset, false);
            dd.HydraulicTotalHoursOfOperation.Value = data.GetFloat(ImpactLite.HYDRAULIC_TOTAL_HOURS_OF_OPERATION, offset, false);
        }

        private void ParseLiteInfoData()
        {
            var data = Device.DeviceData.InfoRawDataArray1;
            ushort offset = ImpactLite.INFO1_DATA_START_REG_ADDRESS;
            // Name and production number are read with GetTextImpactLite and a length of 30, and
            // the licence status comes from this same block.
            Device.DeviceData.UnitName = data.GetTextImpactLite(ImpactLite.DEVICE_NAME, offset, 30);
            Device.DeviceData.ProductionNumber = data.GetTextImpactLite(ImpactLite.DEVICE_PRODUCTION_NUMBER, offset, 30);
            Device.DeviceData.HardwareLicenseStatus = data.GetUshort(ImpactLite.LICENSE_STATUS, offset);
        }

        #endregion
    }
}
