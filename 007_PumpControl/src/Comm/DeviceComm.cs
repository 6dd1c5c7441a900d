/*
 * Sets up one device's communication layer: it prepares the display format and unit ranges of the
 * device's measured values and reacts when that device's message lists change. A caller runs
 * OnDeviceCommSettingsLoaded, which first configures the values, then loads initial data and caps
 * the overpressure setpoint, and only then raises DeviceCommSettingsLoaded. Derived link types
 * supply the channel setup, start, stop, initial data and setpoint command, and may override the
 * asynchronous read and command hooks, which do nothing here. The message-change handlers and the
 * confirm methods share the clearing logic, which resets the per-unit "new message" flags on the
 * device's data.
 */
using NLog;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using System.Diagnostics;

namespace PumpControl.Comm
{
    public abstract class DeviceComm
    {
        /// <summary>
        /// Static, so one logger serves every instance; the device's LogPrefix in each message
        /// tells the devices apart in the log.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public delegate void DeviceCommSettingsLoadedEvent(object sender);
        public event DeviceCommSettingsLoadedEvent? DeviceCommSettingsLoaded;
        /// <summary>
        /// The device whose data this instance configures and watches; every method here reads or
        /// writes through it.
        /// </summary>
        private readonly Device device;

        public DeviceComm(Device device)
        {
            this.device = device;

            // The two subscriptions are made once per instance, so the handlers below run for the
            // lifetime of the device data unless unsubscribed elsewhere.
            device.DeviceData.diagnosticMessagesChanged += DiagnosticMessages_Changed;
            device.DeviceData.dm1MessagesChanged += DM1Messages_Changed;
        }

        /// <summary>
        /// The order matters: formats and ranges are set before InitializeData runs, and the
        /// setpoint check in InitCommData reads data that InitializeData has just loaded, so
        /// subscribers to the event see a fully prepared device.
        /// </summary>
        public void OnDeviceCommSettingsLoaded()
        {
            InitCommSettings();
            InitCommData();

            // With no subscribers the null-conditional call does nothing; the sender is this
            // communication object, not the device.
            DeviceCommSettingsLoaded?.Invoke(this);
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void DeviceConnectedOrSettingsLoaded();
        public abstract void GetUnitUniqueID();

        /// <summary>
        /// InitChannelSettings from the derived class runs first, so these format settings are
        /// applied after it and take precedence over any it sets on the same values.
        /// </summary>
        private void InitCommSettings()
        {
            InitChannelSettings();

            device.DeviceData.EngineSpeedControl.DecimalPlaces = 0;

            device.DeviceData.CPumpSpeedControl.DecimalPlaces = 0;

            device.DeviceData.OverpressureSetPoint.DecimalPlaces = 0;

            device.DeviceData.ITRBatteryVoltageSystem.DecimalPlaces = 1;
            device.DeviceData.ITRBatteryVoltageStarter.DecimalPlaces = 1;

            device.DeviceData.ExternalSensor1.DecimalPlaces = 1;
            device.DeviceData.ExternalSensor2.DecimalPlaces = 1;
            device.DeviceData.ExternalSensor3.DecimalPlaces = 1;
            device.DeviceData.ExternalSensor4.DecimalPlaces = 1;

            device.DeviceData.WorkhoursIgnition.DecimalPlaces = 0;
            device.DeviceData.WorkhoursEngineRunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursEngineIdle.DecimalPlaces = 0;
            device.DeviceData.WorkhoursEngineITR.DecimalPlaces = 0;

            device.DeviceData.WorkhoursTransmissionRunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursTransmissionInGear.DecimalPlaces = 0;

            device.DeviceData.WorkhoursPumpRunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursPumpPERunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursPumpFERunning.DecimalPlaces = 0;

            device.DeviceData.WorkhoursReserve.DecimalPlaces = 0;

            device.DeviceData.EngineData.LILL.DecimalPlaces = 0;
            device.DeviceData.EngineData.LILL_Power.DecimalPlaces = 0;
            device.DeviceData.EngineData.LIUL.DecimalPlaces = 0;
            device.DeviceData.EngineData.LIUL_Power.DecimalPlaces = 0;
            device.DeviceData.EngineData.HILL.DecimalPlaces = 0;
            device.DeviceData.EngineData.HILL_Power.DecimalPlaces = 0;
            device.DeviceData.EngineData.RSUL.DecimalPlaces = 0;
            device.DeviceData.EngineData.RSUL_Power.DecimalPlaces = 0;
            device.DeviceData.EngineData.TotalAuxPower.DecimalPlaces = 0;

            device.DeviceData.EngineSpeed.DecimalPlaces = 0;
            // SetRange pairs a unit with a lower and upper bound, so a value can carry one range
            // per unit, as with oil pressure below: 0 to 1000 in kPa, 0 to 150 in psi, 0 to 10 in
            // bar.
            device.DeviceData.EngineSpeed.SetRange(DeviceUnits.Unit.rpm, 600, 2100);
            device.DeviceData.EngineSpeedSetpoint.DecimalPlaces = 0;
            device.DeviceData.EngineSpeedSetpointRpm.DecimalPlaces = 0;
            device.DeviceData.EngineTorque.DecimalPlaces = 0;
            device.DeviceData.EngineLoad.DecimalPlaces = 0;
            device.DeviceData.EngineLoad.SetRange(DeviceUnits.Unit.percent, 0, 100);

            device.DeviceData.EngineOilPressure.DecimalPlaces = 1;
            device.DeviceData.EngineOilPressure.SetRange(DeviceUnits.Unit.kPa, 0, 1000);
            device.DeviceData.EngineOilPressure.SetRange(DeviceUnits.Unit.psi, 0, 150);
            device.DeviceData.EngineOilPressure.SetRange(DeviceUnits.Unit.bar, 0, 10);
            device.DeviceData.EngineOilTemperature.DecimalPlaces = 1;
            device.DeviceData.EngineOilQuality.DecimalPlaces = 0;
            device.DeviceData.EngineCrankasePressure.DecimalPlaces = 0;

            device.DeviceData.EngineCoolantPressure.DecimalPlaces = 1;
            device.DeviceData.EngineCoolantTemperature.DecimalPlaces = 1;
            device.DeviceData.EngineCoolantTemperature.SetRange(DeviceUnits.Unit.Celsius, 30, 130);
            device.DeviceData.EngineCoolantTemperature.SetRange(DeviceUnits.Unit.Fahrenheit, 100, 250);
            device.DeviceData.EngineIntercoolerPressure.DecimalPlaces = 1;
            device.DeviceData.EngineIntercoolerTemperature.DecimalPlaces = 1;
            device.DeviceData.EngineChargeAirPressure.DecimalPlaces = 1;
            device.DeviceData.EngineChargeAirTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineFuelPressure.DecimalPlaces = 1;
            device.DeviceData.EngineFuelTemperature.DecimalPlaces = 1;
            device.DeviceData.EngineFuelLevel.DecimalPlaces = 1;
            device.DeviceData.EngineFuelLevel.SetRange(DeviceUnits.Unit.percent, 0, 100);
            device.DeviceData.EngineFuelRate.DecimalPlaces = 1;
            device.DeviceData.EngineTotalFuelUsed.DecimalPlaces = 0;

            device.DeviceData.EngineBatteryVoltage.DecimalPlaces = 1;
            device.DeviceData.EngineTotalHoursOfOperation.DecimalPlaces = 0;
            device.DeviceData.EngineDefLevel.DecimalPlaces = 1;
            device.DeviceData.EngineActualSubstitutionRate.DecimalPlaces = 0;
            device.DeviceData.EngineSubstitutionSetpoint.DecimalPlaces = 0;

            device.DeviceData.WorkhoursEngineRunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursEngineIdle.DecimalPlaces = 0;
            device.DeviceData.WorkhoursEngineITR.DecimalPlaces = 0;

            device.DeviceData.WorkhoursTransmissionRunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursTransmissionInGear.DecimalPlaces = 0;

            device.DeviceData.WorkhoursPumpPERunning.DecimalPlaces = 0;
            device.DeviceData.WorkhoursPumpFERunning.DecimalPlaces = 0;

            // Each gear gets a two-decimal ratio and whole-number lockup values; with an empty
            // GearsData array the loop does nothing.
            for (int i = 0; i < device.DeviceData.TransmissionData.GearsData.Length; i++)
            {
                device.DeviceData.TransmissionData.GearsData[i].Ratio.DecimalPlaces = 2;
                device.DeviceData.TransmissionData.GearsData[i].LockupEngage.DecimalPlaces = 0;
                device.DeviceData.TransmissionData.GearsData[i].LockupDisengage.DecimalPlaces = 0;
            }
            device.DeviceData.TransmissionOilPressure.DecimalPlaces = 1;
            device.DeviceData.TransmissionOilTemperature.DecimalPlaces = 1;
            device.DeviceData.TransmissionOilTemperature.SetRange(DeviceUnits.Unit.Celsius, 30, 130);
            device.DeviceData.TransmissionOilTemperature.SetRange(DeviceUnits.Unit.Fahrenheit, 100, 250);
            device.DeviceData.TransmissionOilTemperatureTorqueConverter.DecimalPlaces = 1;
            device.DeviceData.TransmissionOilQuality.DecimalPlaces = 0;
            device.DeviceData.TransmissionInputSpeed.DecimalPlaces = 0;
            device.DeviceData.TransmissionOutputSpeed.DecimalPlaces = 0;
            // Four decimal places here, against two for the per-gear ratios above.
            device.DeviceData.TransmissionRatio.DecimalPlaces = 4;
            device.DeviceData.TransmissionTotalHoursOfOperation.DecimalPlaces = 0;

            device.DeviceData.PumpData.NumberOfPlungers.DecimalPlaces = 0;
            device.DeviceData.PumpData.PlungerDiameter.DecimalPlaces = 1;
            device.DeviceData.PumpData.PlungerStroke.DecimalPlaces = 1;
            device.DeviceData.PumpData.Ratio.DecimalPlaces = 3;
            device.DeviceData.PumpData.MaxPressure.DecimalPlaces = 1;
            device.DeviceData.PumpData.VolEfficiency.DecimalPlaces = 0;
            device.DeviceData.PumpData.MechEfficiency.DecimalPlaces = 0;
            device.DeviceData.PumpData.BrakeHorsePower.DecimalPlaces = 0;
            device.DeviceData.PumpData.MaxRodload.DecimalPlaces = 0;

            device.DeviceData.PumpPELubeOilPressure.DecimalPlaces = 1;
            device.DeviceData.PumpPELubeOilTemperature.DecimalPlaces = 1;
            device.DeviceData.PumpPELubeOilQuality.DecimalPlaces = 0;

            device.DeviceData.PumpFEOilPressure.DecimalPlaces = 1;
            device.DeviceData.PumpFEOilTemperature.DecimalPlaces = 1;

            device.DeviceData.PumpSuctionPressure.DecimalPlaces = 1;

            device.DeviceData.PumpSpeed.DecimalPlaces = 0;
            // Pump rate and total take their decimal places from the multi-pump measurement
            // settings instead of a fixed number, so they follow the configured precision.
            device.DeviceData.PumpRate.DecimalPlaces = device.MultiPumpSettings.MeasurementUnitsSettings.PumpRateDecimalPlaces;
            device.DeviceData.PumpRate.SetRange(DeviceUnits.Unit.bpm, 0, 5);
            device.DeviceData.PumpRate.SetRange(DeviceUnits.Unit.gpmm, 0, 20);
            device.DeviceData.PumpTotal.DecimalPlaces = device.MultiPumpSettings.MeasurementUnitsSettings.PumpTotalDecimalPlaces;

            device.DeviceData.PumpDischargePressure.DecimalPlaces = 0;
            // Discharge pressure has a range for each of four units, from 0 to 100000 kPa down to
            // 0 to 100 MPa.
            device.DeviceData.PumpDischargePressure.SetRange(DeviceUnits.Unit.kPa, 0, 100000);
            device.DeviceData.PumpDischargePressure.SetRange(DeviceUnits.Unit.psi, 0, 15000);
            device.DeviceData.PumpDischargePressure.SetRange(DeviceUnits.Unit.bar, 0, 1000);
            device.DeviceData.PumpDischargePressure.SetRange(DeviceUnits.Unit.MPa, 0, 100);
            device.DeviceData.PumpDischargePressurePrimary.DecimalPlaces = 0;
            device.DeviceData.PumpDischargePressureBackup.DecimalPlaces = 0;

            device.DeviceData.PumpHydraulicHorsePower.DecimalPlaces = 0;
            device.DeviceData.PumpOverpressureSetpoint.DecimalPlaces = 0;
            device.DeviceData.PumpTotalHoursOfOperation.DecimalPlaces = 0;
            device.DeviceData.PumpRodLoad.DecimalPlaces = 0;
            device.DeviceData.PumpRodLoadPercent.DecimalPlaces = 0;

            device.DeviceData.PumpPEGearboxPressure.DecimalPlaces = 1;
            device.DeviceData.PumpFluidTemperature.DecimalPlaces = 1;

            device.DeviceData.HydraulicFANSpeed.DecimalPlaces = 0;
            device.DeviceData.HydraulicFANChargePressure.DecimalPlaces = 1;
            device.DeviceData.HydraulicFANWorkPressure.DecimalPlaces = 1;
            device.DeviceData.HydraulicFANSpeedSetpoint.DecimalPlaces = 0;
            device.DeviceData.HydraulicFANSpeedSetpoinOutput.DecimalPlaces = 0;

            device.DeviceData.HydraulicCPumpSpeed.DecimalPlaces = 0;
            device.DeviceData.HydraulicCPumpChargePressure.DecimalPlaces = 1;
            device.DeviceData.HydraulicCPumpWorkPressure.DecimalPlaces = 1;
            device.DeviceData.HydraulicCPumpSpeedSetpoint.DecimalPlaces = 0;
            device.DeviceData.HydraulicCPumpSpeedSetpointOutput.DecimalPlaces = 0;

            device.DeviceData.HydraulicValveBlockWorkPressure.DecimalPlaces = 1;
            device.DeviceData.HydraulicOilTemperature.DecimalPlaces = 1;
            device.DeviceData.HydraulicOilTemperature.SetRange(DeviceUnits.Unit.Celsius, 0, 100);
            device.DeviceData.HydraulicOilTemperature.SetRange(DeviceUnits.Unit.Fahrenheit, 32, 212);
            device.DeviceData.HydraulicOilQuality.DecimalPlaces = 0;
            device.DeviceData.HydraulicTotalHoursOfOperation.DecimalPlaces = 0;
        }

        /// <summary>
        /// Loads the initial data through the derived class, then enforces the configured upper
        /// limit on the overpressure setpoint.
        /// </summary>
        private void InitCommData()
        {
            InitializeData();

            if (device.MultiPumpSettings != null)
            {
                // The comparison is strict: with a limit of 10000, a stored value of 12000 sends a
                // command carrying 10000, while a value of exactly 10000 sends nothing.
                if (device.DeviceData.OverpressureSetPoint.Value > device.MultiPumpSettings.OverpressureSetpointLimit)
                {
                    // The correction goes out through the derived class's SetOverpressureSetpoint
                    // as an OverpressureSetPoint command whose value is the limit.
                    SetOverpressureSetpoint(new CommandModel(Commands.DeviceCommands.Commands.OverpressureSetPoint, device.MultiPumpSettings.OverpressureSetpointLimit));
                }
            }
        }

        /// <summary>
        /// Runs whenever the diagnostic message list changes. Once the count reaches zero, the
        /// new-message flags are cleared, so no unit stays marked after its last message is gone.
        /// </summary>
        private void DiagnosticMessages_Changed()
        {
            if (device.DeviceData.DiagnosticMessagesCount == 0)
            {
                Debug.WriteLine("DiagnosticMessages_Changed");

                // The count is zero on this path, so ClearDiagnosticMessages writes no "cleared"
                // log entry.
                ClearDiagnosticMessages();
            }

            // For the two BJSerial link types, any diagnostic message switches ShowBJRemote on;
            // this handler never switches it off again.
            if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.BJSerial || device.DeviceSettings.CommType == DeviceSettings.CommTypes.BJSerialMetric)
            {
                if (device.DeviceData.DiagnosticMessagesCount > 0) device.DeviceData.ShowBJRemote = true;
            }
        }

        /// <summary>
        /// Same pattern as the diagnostic handler but for DM1 messages, with no link-type check.
        /// </summary>
        private void DM1Messages_Changed()
        {
            if (device.DeviceData.DM1MessagesCount == 0)
            {
                Debug.WriteLine("DM1Messages_Changed");

                ClearDM1Messages();
            }
        }

        /// <summary>
        /// Resets the new-message flags of seven units. Private protected limits callers to derived
        /// classes in the same assembly.
        /// </summary>
        private protected void ClearDiagnosticMessages()
        {
            Debug.WriteLine("ClearDiagnosticMessages");

            device.DeviceData.EngineDiagMessagesNewMessage = false;
            device.DeviceData.TransmissionDiagMessagesNewMessage = false;
            device.DeviceData.PumpDiagMessagesNewMessage = false;
            device.DeviceData.HydraulicDiagMessagesNewMessage = false;
            device.DeviceData.InterfaceDiagMessagesNewMessage = false;
            device.DeviceData.SystemDiagMessagesNewMessage = false;
            device.DeviceData.MPCDiagMessagesNewMessage = false;
            // The log entry is written only when messages are still present, as when an operator
            // confirms them; clearing after the list has emptied stays silent.
            if (device.DeviceData.DiagnosticMessagesCount > 0) logger.Info(device.LogPrefix + "Diagnostic messages cleared.");
        }

        /// <summary>
        /// Clears the new-or-changed flags of four units, fewer than the diagnostic set, and logs
        /// under the same count condition.
        /// </summary>
        private protected void ClearDM1Messages()
        {
            Debug.WriteLine("ClearDM1Messages");

            device.DeviceData.EngineDM1MessagesNewOrChanged = false;
            device.DeviceData.TransmissionDM1MessagesNewOrChanged = false;
            device.DeviceData.PumpDM1MessagesNewOrChanged = false;
            device.DeviceData.HydraulicDM1MessagesNewOrChanged = false;
            if (device.DeviceData.DM1MessagesCount > 0) logger.Info(device.LogPrefix + "Active messages cleared.");
        }

        /// <summary>
        /// The operator confirms the unit's messages: the new-message flags of the diagnostic and
        /// DM1 messages of all its control units are cleared.
        /// </summary>
        public void ConfirmAndRollbackActiveCodesForAllECUs()
        {
            // Diagnostic flags are cleared before DM1 flags; each method writes its own log line
            // when its list is not empty.
            ClearDiagnosticMessages();
            ClearDM1Messages();
        }

        /// <summary>
        /// The user confirmed the diagnostic messages: they stay listed, no longer flagged new.
        /// </summary>
        private protected void ConfirmDiagnosticMessages() => ClearDiagnosticMessages();

        /// <summary>
        /// Same confirmation for DM1 messages: the list stays, and only the new-or-changed flags
        /// are reset.
        /// </summary>
        private protected void ConfirmDM1Messages() => ClearDM1Messages();

        // Read plan and command writers of the Modbus links (SolnoNorTCP); other links have none.
        public virtual Task FetchDataAsync(bool rawData, bool stateData, bool speedData, bool transmissionData,
            bool hydraulicData, bool unitsData, bool diagData, bool diag2Data, bool infoData, bool configData) => Task.CompletedTask;

        /// <summary>
        /// Each command hook returns an already completed task, so awaiting it on a link that does
        /// not override it returns at once and sends nothing.
        /// </summary>
        protected virtual Task SendCmndAddrAsync(CommandModel cmndMsg) => Task.CompletedTask;

        protected virtual Task SendCmndEngineSpeed(CommandModel cmndMsg) => Task.CompletedTask;

        protected virtual Task SendCmndGearSpeed(CommandModel cmndMsg) => Task.CompletedTask;

        protected virtual Task SendCmndOvptSetpoint(CommandModel cmndMsg) => Task.CompletedTask;

        /// <summary>
        /// Called at the start of InitCommSettings, before any format or range is set here.
        /// </summary>
        public abstract void InitChannelSettings();

        /// <summary>
        /// Called at the start of InitCommData, so the values it loads are what the overpressure
        /// check compares against the limit.
        /// </summary>
        public abstract void InitializeData();

        /// <summary>
        /// Passes the command and the given device index unchanged to the multi-pump valve
        /// control's ExecuteCommand; no check or translation happens here.
        /// </summary>
        public void ForwardCommandToExtensionDevices(CommandModel command, int deviceIndex)
        {
            device.MultiPumpControl.MultiMissileValveControl.ExecuteCommand(command, deviceIndex);
        }

        /// <summary>
        /// Also used by InitCommData to push the capped setpoint whenever the loaded value exceeds
        /// the configured limit.
        /// </summary>
        public abstract void SetOverpressureSetpoint(CommandModel commandModel);
    }
}
