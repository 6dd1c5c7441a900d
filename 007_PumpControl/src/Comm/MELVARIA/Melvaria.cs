/*
 * The MELVARIA link of one pump. The pump registers with the shared TelnoRel listener under the name set as
 * the unit's UnitId and then pushes its readings, DM1 faults and errors to it. Each push from this pump
 * updates DeviceData: the sensors named in MelvariaMapping become channel values and flags, the DM1 faults
 * the pump's DM1 list. The first readings (with the pump's sensor metadata) load the channel settings. A
 * background loop started by Start keeps Connected in step with the pump's last push and turns the unit's
 * queued commands into control commands sent through the pump's HTTP client.
 */
using System.Diagnostics;
using NLog;
using PumpControl.Comm.SolnoNor;
using PumpControl.Models;
using telnorel;
using telnorel.dto.commands;
using static PumpControl.Commands.DeviceCommands;
using static PumpControl.Models.DiagMessageModel;
using TelnoRel;

namespace PumpControl.Comm.MELVARIA
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    public class Melvaria : DeviceComm
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly Device device;
        private readonly LicenseData license = null;
        private readonly telnorel.TelnoRel telnoRel;
        /// <summary>
        /// This unit's pump, looked up by name on each push of the listener; null until it registers.
        /// </summary>
        private MelvariaPump pump = null;
        /// <summary>
        /// Gates both the push handler and the write loop. Start sets it and Stop clears it, so
        /// pushes are ignored right after Stop, while the loop ends at its next check.
        /// </summary>
        private bool start = false;
        /// <summary>
        /// Set on the first readings push that carries sensor metadata. Stop does not reset it, so
        /// a later Start does not run the one-time setup again.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The running command loop. Start launches a new one only when none exists or the last one
        /// has completed, so a quick Stop and Start keeps the old loop running instead of adding a
        /// second.
        /// </summary>
        private Task WriteCommandsTask = null;
        /// <summary>
        /// Turns an SPN and FMI pair, given as text, into a DM1 message text in the unit's
        /// language.
        /// </summary>
        private SolnoNorDM1Mess dm1mess = new SolnoNorDM1Mess();

        public Melvaria(Device device, LicenseData license, telnorel.TelnoRel telnoRel) : base(device)
        {
            this.device = device;
            this.license = license;
            this.telnoRel = telnoRel;
            // Each push from any pump raises PumpUpdated, so the handler is attached only when a
            // listener is given; without one this link gets no data and finds no pump.
            if (telnoRel != null) telnoRel.PumpUpdated += HandlePumpUpdated;
        }

        /// <summary>
        /// The name the pump registers with.
        /// </summary>
        public string PumpId => device.DeviceSettings.UnitId;

        /// <summary>
        /// Sensor names and the channels they fill; a later pair for the same channel wins when its sensor is read.
        /// </summary>
        private (string Sensor, ChannelModel Channel)[] Channels => new[]
        {
            (MelvariaMapping.WORKHOURS_ENGINE_RUNNING, device.DeviceData.WorkhoursEngineRunning),
            (MelvariaMapping.WORKHOURS_TRANSMISSION_RUNNING, device.DeviceData.WorkhoursTransmissionRunning),
            (MelvariaMapping.WORKHOURS_PUMP_RUNNING, device.DeviceData.WorkhoursPumpRunning),
            (MelvariaMapping.WORKHOURS_PUMP_PE_RUNNING, device.DeviceData.WorkhoursPumpPERunning),
            (MelvariaMapping.ENGINE_SPEED, device.DeviceData.EngineSpeed),
            (MelvariaMapping.ENGINE_SPEED_SETPOINT, device.DeviceData.EngineSpeedSetpoint),
            (MelvariaMapping.ENGINE_SPEED_SETPOINT, device.DeviceData.EngineSpeedControl),
            (MelvariaMapping.ENGINE_SPEED_SETPOINT_RPM, device.DeviceData.EngineSpeedSetpointRpm),
            (MelvariaMapping.ENGINE_TORQUE, device.DeviceData.EngineTorque),
            (MelvariaMapping.ENGINE_LOAD, device.DeviceData.EngineLoad),
            (MelvariaMapping.ENGINE_OIL_PRESSURE, device.DeviceData.EngineOilPressure),
            (MelvariaMapping.ENGINE_OIL_TEMPERATURE_2, device.DeviceData.EngineOilTemperature),
            (MelvariaMapping.ENGINE_OIL_TEMPERATURE, device.DeviceData.EngineOilTemperature),
            (MelvariaMapping.ENGINE_COOLANT_PRESSURE, device.DeviceData.EngineCoolantPressure),
            (MelvariaMapping.ENGINE_COOLANT_TEMPERATURE, device.DeviceData.EngineCoolantTemperature),
            (MelvariaMapping.ENGINE_INTERCOOLER_PRESSURE, device.DeviceData.EngineIntercoolerPressure),
            (MelvariaMapping.ENGINE_INTERCOOLER_TEMPERATURE, device.DeviceData.EngineIntercoolerTemperature),
            (MelvariaMapping.ENGINE_CHARGE_AIR_PRESSURE, device.DeviceData.EngineChargeAirPressure),
            (MelvariaMapping.ENGINE_CHARGE_AIR_TEMPERATURE, device.DeviceData.EngineChargeAirTemperature),
            (MelvariaMapping.ENGINE_FUEL_PRESSURE, device.DeviceData.EngineFuelPressure),
            (MelvariaMapping.ENGINE_FUEL_RATE, device.DeviceData.EngineFuelRate),
            (MelvariaMapping.ENGINE_TOTAL_FUEL_USED, device.DeviceData.EngineTotalFuelUsed),
            (MelvariaMapping.ENGINE_BATTERY_VOLTAGE, device.DeviceData.EngineBatteryVoltage),
            (MelvariaMapping.ENGINE_TOTAL_HOURS_OF_OPERATION, device.DeviceData.EngineTotalHoursOfOperation),
            (MelvariaMapping.ENGINE_ACTUAL_SUBSTITUTION_RATE, device.DeviceData.EngineActualSubstitutionRate),
            (MelvariaMapping.ENGINE_SETPOINT_SUBSTITUTION_RATE, device.DeviceData.EngineSubstitutionSetpoint),
            (MelvariaMapping.TRANSMISSION_OIL_PRESSURE, device.DeviceData.TransmissionOilPressure),
            (MelvariaMapping.TRANSMISSION_OIL_TEMPERATURE, device.DeviceData.TransmissionOilTemperature),
            (MelvariaMapping.TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER, device.DeviceData.TransmissionOilTemperatureTorqueConverter),
            (MelvariaMapping.TRANSMISSION_OUTPUT_SPEED, device.DeviceData.TransmissionOutputSpeed),
            (MelvariaMapping.TRANSMISSION_TOTAL_HOURS_OF_OPERATION, device.DeviceData.TransmissionTotalHoursOfOperation),
            (MelvariaMapping.PUMP_PE_LUBE_OIL_PRESSURE, device.DeviceData.PumpPELubeOilPressure),
            (MelvariaMapping.PUMP_PE_LUBE_OIL_TEMPERATURE, device.DeviceData.PumpPELubeOilTemperature),
            (MelvariaMapping.PUMP_SUCTION_PRESSURE, device.DeviceData.PumpSuctionPressure),
            (MelvariaMapping.PUMP_SPEED, device.DeviceData.PumpSpeed),
            (MelvariaMapping.PUMP_RATE, device.DeviceData.PumpRate),
            (MelvariaMapping.PUMP_TOTAL, device.DeviceData.PumpTotal),
            (MelvariaMapping.PUMP_DISCHARGE_PRESSURE, device.DeviceData.PumpDischargePressure),
            (MelvariaMapping.PUMP_DISCHARGE_PRESSURE_PRIMARY, device.DeviceData.PumpDischargePressurePrimary),
            (MelvariaMapping.PUMP_OVERPRESSURE_SETPOINT, device.DeviceData.PumpOverpressureSetpoint),
            (MelvariaMapping.PUMP_OVERPRESSURE_SETPOINT, device.DeviceData.OverpressureSetPoint),
            (MelvariaMapping.PUMP_HYDRAULIC_HORSE_POWER, device.DeviceData.PumpHydraulicHorsePower),
            (MelvariaMapping.PUMP_TOTAL_HOURS_OF_OPERATION, device.DeviceData.PumpTotalHoursOfOperation),
            (MelvariaMapping.HYDRAULIC_FAN_SPEED, device.DeviceData.HydraulicFANSpeed),
            (MelvariaMapping.HYDRAULIC_FAN_SPEED_SETPOINT, device.DeviceData.HydraulicFANSpeedSetpoint),
        };

        /// <summary>
        /// The first powertrain of the pump's HMI settings. It is null while no pump is found or
        /// the pump has no HMI settings, and it gives the gear limit and the rpm span for speed
        /// commands.
        /// </summary>
        private telnorel.dto.Powertrain Powertrain => pump?.HmiSettings?.Powertrains.FirstOrDefault();

        public override void Start()
        {
            this.start = true;
            // A new loop starts only when no running loop exists, as described at the field.
            if (WriteCommandsTask == null || WriteCommandsTask.IsCompleted)
                WriteCommandsTask = Task.Run(StartWriteCommandsTask);
        }

        public override void Stop()
        {
            this.start = false;
        }

        /// <summary>
        /// Runs for every push the listener takes; only pushes from this unit's pump are parsed.
        /// </summary>
        private void HandlePumpUpdated(object sender, HttpDataReceivedEventArgs e)
        {
            if (!this.start) return;
            // The pump is looked up by name on every push, so a pump that registers again under
            // the same name is picked up; the field is null while no pump of that name is known.
            pump = telnoRel.GetPumpByName(PumpId);
            // Pushes from other pumps are ignored: a push counts only when its sender IP matches
            // the IP of the pump registered under PumpId.
            if (pump == null || e.SenderIp != pump.Ip) return;
            // Readings that come before the pump's sensor metadata are dropped entirely, so both
            // the one-time setup and parsing wait for a push that has it.
            if (e.EndpointType == HttpEndpointType.Readings && pump.SensorsMetadata != null)
            {
                if (!this.isInitialized)
                {
                    // The flag is set before the setup calls, so a second readings push cannot
                    // start the setup again.
                    this.isInitialized = true;
                    DeviceConnectedOrSettingsLoaded();
                    GetUnitUniqueID();
                }
                ParseData();
            }
            else if (e.EndpointType == HttpEndpointType.DM1)
                UpdateDM1Messages();
        }

        public override void DeviceConnectedOrSettingsLoaded()
        {
            OnDeviceCommSettingsLoaded();
        }

        public override void GetUnitUniqueID()
        {
            // The unique ID is derived from the pump's IP through Helper.GetMacAddress. Here the
            // pump is never null, because the handler calls this only after the lookup succeeded.
            device.DeviceData.UnitUID = Helper.GetMacAddress(pump.Ip);
        }

        public override void InitializeData()
        {
        }

        /// <summary>
        /// Each mapped channel takes the unit of its sensor, where the pump's sensor metadata names one.
        /// </summary>
        public override void InitChannelSettings()
        {
            // Channels builds a new array on each access. EngineOilTemperature is listed twice, so
            // its unit comes from ENGINE_OIL_TEMPERATURE when that sensor names one, and otherwise
            // from ENGINE_OIL_TEMPERATURE_2.
            foreach (var (sensor, channel) in Channels)
            {
                // With no pump yet, unit is null and no channel changes.
                string unit = pump?.GetSensorUnit(sensor);
                if (!string.IsNullOrEmpty(unit)) channel.SetUnit(unit);
            }
        }

        public override void SetOverpressureSetpoint(CommandModel commandModel)
        {
            // This command is sent at once on a pool thread, not through the command queue. The
            // value is truncated toward zero, so 8500.7 psi is sent as 8500.
            Task.Run(() => SendCommand(new SetPressureTripSetpoint((int)(float)commandModel.Value)));
        }

        /// <summary>
        /// False when the pump does not send the sensor or it reads 0. Any other value, for example
        /// 0.5 or -1, counts as set.
        /// </summary>
        private bool GetBit(string sensor) => pump.GetSensorValue(sensor, out double value) && value != 0;

        /// <summary>
        /// Copies the pump's latest readings into DeviceData; a sensor the pump does not send leaves its value as it was.
        /// </summary>
        private void ParseData()
        {
            var data = device.DeviceData;
            // Every parsed readings push marks the unit active and controllable; nothing in this
            // class clears these flags again.
            data.IsActive = true;
            data.CanControl = true;
            foreach (var (sensor, channel) in Channels)
            {
                // ENGINE_SPEED_SETPOINT fills both EngineSpeedSetpoint and EngineSpeedControl. As
                // a result, the percent that ButtonUp and ButtonDown step from is refreshed from
                // the pump on every push. PUMP_OVERPRESSURE_SETPOINT likewise fills two channels.
                if (pump.GetSensorValue(sensor, out double value)) channel.Value = (float)value;
            }
            // Unlike channel values, flags whose sensor is missing become false rather than
            // keeping their old value.
            data.EStop = GetBit(MelvariaMapping.E_STOP_BIT);
            data.OverpressureActive = GetBit(MelvariaMapping.OVERPRESSURE_ACTIVE_BIT);
            data.StartEngine = GetBit(MelvariaMapping.START_ENGINE_BIT);
            data.StopEngine = GetBit(MelvariaMapping.STOP_ENGINE_BIT);
            data.InstandNeutral = GetBit(MelvariaMapping.INSTANT_NEUTRAL_BIT);
            data.LockupInhibit = GetBit(MelvariaMapping.LOCKUP_DISABLED);
            data.DualFuelActive = GetBit(MelvariaMapping.DUAL_FUEL_ACTICE_BIT);
            data.DualFuelInstalled = GetBit(MelvariaMapping.DUAL_FUEL_INSTALLED_BIT);
            // The fault LEDs give the conditions: 1 while lit, 4 otherwise.
            data.EngineError = GetBit(MelvariaMapping.ENGINE_CONDITION);
            data.EngineCondition = data.EngineError ? 1 : 4;
            data.TransmissionError = GetBit(MelvariaMapping.TRANSMISSION_CONDITION);
            data.TransmissionCondition = data.TransmissionError ? 1 : 4;
            data.PumpError = GetBit(MelvariaMapping.PUMP_CONDITION);
            data.PumpCondition = data.PumpError ? 1 : 4;
            // TransmissionLockup is 4 while the lockup bit is set and 2 otherwise.
            data.TransmissionLockup = GetBit(MelvariaMapping.TRANSMISSION_LOCKUP) ? (short)4 : (short)2;
            data.TransmissionLockupHighlight = GetBit(MelvariaMapping.LOCKUP_LED);

            // The requested gear is truncated to short, so 3.0 gives 3. GearControl is overwritten
            // with it, so GearUp and GearDown step from the pump's own request.
            if (pump.GetSensorValue(MelvariaMapping.TRANSMISSION_REQUESTED_GEAR, out double requested))
            {
                data.TransmissionRequestedGear = (short)requested;
                data.GearControl = (short)requested;
            }
            if (pump.GetSensorValue(MelvariaMapping.TRANSMISSION_CURRENT_GEAR_FEEDBACK, out double gear))
            {
                data.TransmissionCurrentGearFeedback = (short)gear;
                data.TransmissionCurrentGearFeedbackActual = (short)gear;
                data.CurrentGear = (short)gear;
            }
            // Defaults to 9 when the pump has no powertrain or transmission data.
            data.GearControlMax = Powertrain?.Transmission?.MaxGearInt ?? 9;

            // Same rule as the other links: above 400 rpm the engine runs.
            data.EngineIsRunning = data.EngineSpeed.Value > 400;
            // While the start or stop button is pressed, EngineIsEnabled keeps its value.
            // Otherwise it follows EngineIsRunning; with EngineSpeed at 350 rpm, for example, both
            // are false.
            if (!data.StartEngineIsPressed && !data.StopEngineIsPressed)
                data.EngineIsEnabled = data.EngineIsRunning;
        }

        /// <summary>
        /// The pump's active DM1 faults become its DM1 list; a fault already listed keeps its entry and timestamp.
        /// </summary>
        private void UpdateDM1Messages()
        {
            var oldMessages = device.DeviceData.PumpDM1Messages;
            // A null fault list counts as no faults. Each fault is matched against the old list by
            // SPN, FMI and occurrence count. Only unmatched faults get a new entry, stamped with
            // the current time and worded by dm1mess.
            var newMessages = (pump.Dm1Messages?.Faults ?? new()).Select(fault =>
                oldMessages.Find(message => DM1MessagesAreEqual(message, (uint)fault.Spn, (byte)fault.Fmi, (byte)fault.Oc))
                ?? new DiagMessageModel(device, DateTime.Now, (uint)fault.Spn, (byte)fault.Fmi, (byte)fault.Oc,
                    dm1mess.GetMessage(fault.Spn.ToString(), fault.Fmi.ToString(), device.DeviceSettings.Language),
                    MessageSources.TelnoRel, MessageType.DM1)).ToList();
            // The list is replaced only when CompareDm1Messages returns false. The new-or-changed
            // flag is only ever raised here; clearing it is left to its readers.
            if (!Helper.CompareDm1Messages(oldMessages, newMessages, out bool isChanged))
            {
                device.DeviceData.PumpDM1Messages = newMessages;
                if (isChanged) device.DeviceData.PumpDM1MessagesNewOrChanged = isChanged;
            }
        }

        #region Commands
        /// <summary>
        /// While started: follows the pump's connection (a push in the last 3 s) and, while connected, sends
        /// the unit's queued commands one a pass.
        /// </summary>
        private async Task StartWriteCommandsTask()
        {
            while (this.start)
            {
                // With no pump found, the unit counts as disconnected.
                bool connected = pump?.IsConnected ?? false;
                // Connected and the log change only on a transition, so a steady state does not
                // log again on each 10 ms pass.
                if (connected != device.DeviceData.Connected)
                {
                    device.DeviceData.Connected = connected;
                    log.Info($"{device.LogPrefix}Pump is {(connected ? "connected" : "disconnected")}.");
                    // The disconnect text stays in ErrorMessage after the pump reconnects; this
                    // loop does not clear it.
                    if (!connected) device.DeviceData.ErrorMessage = device.LogPrefix + "Pump is disconnected.";
                }
                // At most one queued command is taken per pass, and only while connected. Each
                // send is awaited, so commands reach the pump in queue order, one confirmation
                // after another.
                if (connected && device.DeviceCommands.GetCommandToWrite(out var commandModel))
                {
                    try
                    {
                        await WriteCommand(commandModel);
                        // Forwarding happens whenever WriteCommand does not throw. An unconfirmed
                        // send returns false rather than throwing, so it is forwarded too.
                        ForwardCommandToExtensionDevices(commandModel, device.DeviceSettings.DeviceIndex);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"{device.LogPrefix}Error: {ex}");
                        log.Error(ex, device.LogPrefix + "Error sending the command");
                    }
                }
                // ReadOrWriteData mirrors Connected on every pass.
                device.DeviceData.ReadOrWriteData = connected;
                await Task.Delay(TimeSpan.FromMilliseconds(10));
            }
            // After Stop, the loop leaves the unit shown as disconnected and idle.
            device.DeviceData.Connected = false;
            device.DeviceData.ReadOrWriteData = false;
        }

        private async Task WriteCommand(CommandModel commandModel)
        {
            // Commands not listed here are taken off the queue and dropped without being sent.
            switch (commandModel.Command)
            {
                case Commands.StopEngine:
                    // Only the Set mode stops the engine; Clear does nothing.
                    if (commandModel.Mode == CommandModes.Set) await SendCommand(new SetStopEngine());
                    break;
                case Commands.InstandNeutral:
                    // GearControl drops to 0 only when the pump confirms instant neutral.
                    if (commandModel.Mode == CommandModes.Set && await SendCommand(new SetInstantNeutral(true)))
                        device.DeviceData.GearControl = 0;
                    // Clearing instant neutral also resets a pressure trip, but only while the
                    // pump reports overpressure.
                    if (commandModel.Mode == CommandModes.Clear && device.DeviceData.OverpressureActive)
                        await SendCommand(new ResetPressureTripped());
                    break;
                case Commands.ResetTotalizer:
                    if (commandModel.Mode == CommandModes.Set) await SendCommand(new ResetFlowTotal());
                    break;
                case Commands.EStop:
                    // Toggles against the pump's feedback, as the other links do.
                    await SendCommand(new SetEKill(!device.DeviceData.EStop));
                    break;
                case Commands.EngineSpeed:
                case Commands.ButtonUp:
                case Commands.ButtonDown:
                    await SetEngineSpeedWriteCommand(commandModel);
                    break;
                case Commands.GearUp:
                case Commands.GearDown:
                case Commands.SetGear:
                    await SetGearWriteCommand(commandModel);
                    break;
                case Commands.OverpressureSetPoint:
                    // Truncated toward zero, as in SetOverpressureSetpoint.
                    await SendCommand(new SetPressureTripSetpoint((int)(float)commandModel.Value));
                    break;
                case Commands.ConfirmDiagnosticMessages:
                    ConfirmAndRollbackActiveCodesForAllECUs();
                    // The pressure trip reset is sent only while the pump reports overpressure.
                    if (device.DeviceData.OverpressureActive) await SendCommand(new ResetPressureTripped());
                    break;
                case Commands.ConfirmDM1Messages:
                    // A failed clear is logged twice: once by SendCommand and once here.
                    if (await SendCommand(new ClearActiveTroubleCodes())) log.Info($"{device.LogPrefix}{MelvariaMessages.ClearActiveTroubleCodes}");
                    else log.Error($"{device.LogPrefix}{MelvariaMessages.FailedToClearActiveTroubleCodes}");
                    break;
                case Commands.WorkMode:
                    // WorkMode and ShiftingSchedule change only local state; nothing is sent to
                    // the pump.
                    device.DeviceData.WorkMode = (DeviceData.WorkModes)commandModel.Value;
                    break;
                case Commands.ShiftingSchedule:
                    device.DeviceData.ShiftingSchedule = (DeviceData.ShiftingSchedules)commandModel.Value;
                    break;
            }
        }

        /// <summary>
        /// Sends one control command and waits for the pump's confirmation; false (logged) when it is not confirmed.
        /// </summary>
        private async Task<bool> SendCommand<T>(T command)
        {
            // The pump must be known here. The loop sends only while connected, which needs a
            // pump, and SetOverpressureSetpoint relies on a pump being registered.
            var (ok, response) = await pump.HttpClient.PutControlCommand(new MelvariaCommand<T>(command, true));
            // A send counts as confirmed only when the request succeeds and the pump's status text
            // is exactly RECEIVED_OK. A missing response or status gives false.
            bool confirmed = ok && response?.CommandExecutionStatus?.Value == "RECEIVED_OK";
            if (!confirmed) log.Error($"{device.LogPrefix}{typeof(T).Name} not confirmed: {response?.CommandExecutionStatus?.Value}");
            return confirmed;
        }

        /// <summary>
        /// EngineSpeed carries an absolute percent, ButtonUp and ButtonDown a step from the speed control; the
        /// percent, held in 0-100, is sent as rpm on the engine's span from its minimum to its maximum rpm.
        /// </summary>
        private async Task SetEngineSpeedWriteCommand(CommandModel commandModel)
        {
            // For example, with EngineSpeedControl at 40 and a ButtonUp value of 5, the new
            // percent is 45.
            float percent = commandModel.Command switch
            {
                Commands.ButtonUp => device.DeviceData.EngineSpeedControl.Value + (float)commandModel.Value,
                Commands.ButtonDown => device.DeviceData.EngineSpeedControl.Value - (float)commandModel.Value,
                _ => (float)commandModel.Value,
            };
            // A ButtonDown of 10 from 5 percent gives -5, which is held at 0.
            percent = Math.Clamp(percent, 0, 100);
            var engine = Powertrain?.Engine;
            // Without engine data the command is dropped without sending, and EngineSpeedControl
            // stays as it was.
            if (engine == null) return;
            // With MinRpm 700 and MaxRpm 1900, 45 percent gives 700 + 0.45 × 1200, which is 1240
            // rpm. EngineSpeedControl changes only on confirmation, and the next readings push
            // overwrites it from the pump's setpoint.
            if (await SendCommand(new SetRequestedRPM((int)Math.Round(engine.MinRpm + percent / 100 * (engine.MaxRpm - engine.MinRpm)))))
                device.DeviceData.EngineSpeedControl.Value = percent;
        }

        /// <summary>
        /// Up and down step by one inside 0..GearControlMax, SetGear takes the command value; GearControl
        /// changes once the pump confirms.
        /// </summary>
        private async Task SetGearWriteCommand(CommandModel commandModel)
        {
            // At the limit the gear stays as it is, yet it is still sent: GearUp at 9 of 9 sends
            // SetGear(9). SetGear takes the command value without checking it against
            // GearControlMax.
            var gear = commandModel.Command switch
            {
                Commands.GearUp => device.DeviceData.GearControl < device.DeviceData.GearControlMax ? (short)(device.DeviceData.GearControl + 1) : device.DeviceData.GearControl,
                Commands.GearDown => device.DeviceData.GearControl > 0 ? (short)(device.DeviceData.GearControl - 1) : device.DeviceData.GearControl,
                _ => (short)commandModel.Value,
            };
            // GearControl changes only on confirmation, and the next push that carries the
            // requested gear overwrites it.
            if (await SendCommand(new SetGear(gear)))
                device.DeviceData.GearControl = gear;
        }
        #endregion
    }
}
