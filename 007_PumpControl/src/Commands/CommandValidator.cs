/*
 * Decides whether an operator command may be sent to one pump, returning false to refuse it.
 * ValidateCommand dispatches on the command type to a check. Each check builds a fresh
 * ValidationHelper over the pump group, this pump or the command, and reads the current interlock
 * state. On refusal it shows a popup through the shared MultiPumpControl. Popups appear only when
 * the command's Mode is not the default value, so a command left at the default Mode is checked
 * silently. Command types with no case are always allowed.
 */
using static PumpControl.Commands.DeviceCommands;
using NLog;

namespace PumpControl.Commands
{
    using Commands = DeviceCommands.Commands;

    public class CommandValidator
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly MultiPumpControl multiPumpControl;
        private readonly Device device;

        private object owner = null;

        public CommandValidator(object owner, MultiPumpControl multiPumpControl, Device device)
        {
            this.owner = owner;//for debug
            this.multiPumpControl = multiPumpControl;
            this.device = device;
        }

        // Сделан для блокировок расхода и передачи, чтобы все не повторять
        public bool ValidateCommand(CommandModel command)
        {
            // Gear -2 does not go to the gear-change check; it uses the in-gear check shared with
            // BrakeControl, so braking is refused whenever the transmission is in gear.
            switch (command.Command)
            {
                case Commands.SetGear:
                    if ((short)command.Value ==-2 /*Knonw as brake */ )
                    {
                        return IsTransferBox(command);
                    }
                    // Если не нейтраль - мб нет "плавающей передачи"
                    return CanChangeGear(command); ;
                // Up and down use the same gear check, which computes the target gear from the
                // pump's current GearControl.
                case Commands.GearUp: case Commands.GearDown:
                    // Если не нейтраль - мб нет "плавающей передачи"
                    return CanChangeGear(command);
                case Commands.BrakeControl:
                    return IsTransferBox(command);
                case Commands.InstandNeutral:
                    return IsParking(command);
                case Commands.ButtonUp: case Commands.ButtonDown:
                    return IsButtonsClick(command);
                case Commands.OpenValve:
                    return CanOpenValve(command);
                case Commands.CloseValve:
                    return CanCloseValve(command);
                case Commands.CloseAllValves:
                    return CanCloseAllValves(command);
                case Commands.OpenAllValves:
                    return CanOpenAllValves(command);
                case Commands.OpenAcidValve:
                    return CanOpenAcidValve(command);
                case Commands.CloseAcidValve:
                    return CanCloseAcidValve(command);
                case Commands.StartAcidPump:
                    return HasMissbehaviorAcidPump(command);
                case Commands.HoldAutorate:
                    return HoldAutorate(command);
                case Commands.ShiftingSchedule:
                    return Checking(command);
            }

            return true;
        }

        private bool Checking(CommandModel command)
        {
            return Checking();
        }

        private bool HoldAutorate(CommandModel command)
        {
            // Holding the autorate is always allowed; releasing it (false) must pass the same
            // probes as a schedule shift.
            if ((bool)command.Value == false)
            {
                return Checking();
            }
            return true;
        }

        /// <summary>
        /// Runs the keypad check and a first-gear check on this pump as probes. Leaving hold, or
        /// shifting the schedule, is allowed only when a keypad press and engaging gear 1 would
        /// both be allowed now. Gear 1 is above 0, so CanChangeGear applies its engine and valve
        /// rules.
        /// </summary>
        private bool Checking()
        {
            if (!IsButtonsClick(new CommandModel(Commands.SetRate,1.0f))) return false;
            if (!CanChangeGear(new CommandModel(Commands.SetGear, (short)1))) return false;

            return true;
        }

        private bool HasMissbehaviorAcidPump(CommandModel command)
        {
            // Built without a pump, so only the group-wide acid flags are read for the top-level
            // conditions.
            ValidationHelper validation = new ValidationHelper(multiPumpControl);

            if (validation.MissileValveControlIsEnabled
                && validation.AcidBoostPumpIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                if(command.Mode == CommandModes.Set)
                {
                    // Starting the acid pump requires the acid valve to be open.
                    if (validation.AcidValveIsClosed)
                    {
                        this.multiPumpControl?.ShowPopupMessage(WelledexMessages.CannotStartEngine());
                        return false;
                    }

                    // Every active pump flagged as the acid boost pump must also have its own
                    // valve closed; the first such pump whose valve is not closed ends the loop
                    // with a refusal.
                    foreach (var pump in this.multiPumpControl.ActiveDevicesOnlyPumps)
                    {
                        var validationTest = new ValidationHelper(this.multiPumpControl, pump);

                        if (validationTest.IsAcidBoostPump
                            && !validationTest.ValveIsClosed)
                        {
                            this.multiPumpControl?.ShowPopupMessage(WelledexMessages.AcidValveCannotClose());
                            return false;
                        }
                    }
                }
                else if(command.Mode== CommandModes.Clear)
                {
                    // Stopping (Clear) is refused while the acid boost pump's transmission is in
                    // gear; any other mode passes.
                    if(validation.AcidBoostPumpTransmissionInGear)
                    {
                        this.multiPumpControl?.ShowPopupMessage(WelledexMessages.Pump1MustBeNeutral());
                        return false;
                    }
                }
            }

            return true;
        }

        private bool IsParking(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, device);

            // Neutral is refused only when all four group conditions hold, this pump is neither
            // the acid boost pump nor the supplementary acid pump, and the acid valve is not
            // closed. Under these rules the acid boost and supplementary pumps can always be put
            // in neutral.
            if (validation.EngineIsRunning
                    && validation.MissileValveControlIsEnabled
                    && validation.AcidBoostPumpIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                if (!validation.IsAcidBoostPump
                    && !validation.IsSupplementaryAcidPump
                    && !validation.AcidValveIsClosed)
                {
                    if(command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + WelledexMessages.MainPumpMustLoad());
                    }
                    return false;
                }
            }

            return true;
        }

        public bool CanOpenAcidValve(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl);

            if (validation.MissileValveControlIsEnabled
                && validation.AcidBoostPumpIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                // Opening the acid valve requires every pump valve to be closed first. An acid
                // valve that is already open passes, so a repeated open is not refused.
                if (validation.AcidValveIsClosed
                    && !validation.AllValvesClosed)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(WelledexMessages.AcidValveCannotOpen());
                    }
                    return false;
                }
            }

            return true;
        }

        public bool CanCloseAcidValve(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl);
            if (validation.MissileValveControlIsEnabled
                && validation.AcidBoostPumpIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                // A closed acid valve may always be closed again. An open one stays open while the
                // acid boost pump is in gear or the acid skid pump is running, and both cases show
                // the same message.
                if (validation.AcidValveIsOpened)
                {
                    if (validation.AcidBoostPumpTransmissionInGear)
                    {
                        if (command.Mode != default(CommandModes))
                        {
                            this.multiPumpControl?.ShowPopupMessage(WelledexMessages.AcidValveCannotBeClosed());
                        }
                        return false;
                    }

                    if (validation.AcidSkidPumpIsRunning)
                    {
                        if (command.Mode != default(CommandModes))
                        {
                            this.multiPumpControl?.ShowPopupMessage(WelledexMessages.AcidValveCannotBeClosed());
                        }
                        return false;
                    }
                }
            }

            return true;
        }

        public bool CanOpenValve(CommandModel command)
        {
            // Built from the command rather than from this validator's pump, so the checks and the
            // message prefix follow the helper's Device.
            ValidationHelper validation = new ValidationHelper(multiPumpControl, command);

            // Outside automatic valve control every open is allowed. Otherwise the rules run in
            // order: connection, engine, then acid valve, and the first one that fails decides the
            // message.
            if (validation.MissileValveControlIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                if (!validation.DeviceConnected)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device?.LogPrefix + "Открытие невозможно\r\nнасос не подключен");
                    }
                    return false;
                }

                if (!validation.EngineIsRunning)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Открытие возможно\r\nтолько при работающем двигателе");
                    }
                    return false;
                }

                // While the acid boost pump is enabled and the acid valve is not closed, only the
                // supplementary acid pump may open its valve.
                if (validation.AcidBoostPumpIsEnabled
                    && !validation.AcidValveIsClosed
                    && !validation.IsSupplementaryAcidPump)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Открытие возможно\r\nтолько при закрытом клапане насоса 1");
                    }
                    return false;
                }
            }

            return true;
        }

        public bool CanCloseValve(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, command);

            // A disconnected pump is never blocked from closing. Closing is refused only when the
            // engine runs with a gear engaged, so a stopped engine lets the valve close even in
            // gear.
            if (validation.MissileValveControlIsEnabled
                && validation.MissileWorkModeIsAutomatic
                && validation.DeviceConnected)
            {
                if (validation.EngineIsRunning
                    && validation.TransmsissionInGear)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Закрытие невозможно, т.к.\r\nвключена передача");
                    }
                    return false;
                }
            }

            return true;
        }

        public bool CanOpenAllValves(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, device);

            if (validation.MissileValveControlIsEnabled
                && validation.AcidBoostPumpIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                if (validation.AcidValveIsOpened)
                {

                }
            }

            return true;
        }

        public bool CanCloseAllValves(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, device);

            if (validation.MissileValveControlIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                foreach (var pump in this.multiPumpControl.ActiveDevicesOnlyPumpsOnlyRunning)
                {
                    if (pump.DeviceData.TransmissionInGear)
                    {
                    }
                }
            }

            return true;
        }

        private bool IsTransferBox(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, device);


            // No valve-mode or engine condition applies here: any pump in gear refuses both the
            // brake and gear -2.
            if (validation.TransmsissionInGear)
            {
                if (command.Mode != default(CommandModes))
                {
                    this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Передача в коробке передач переключена");
                }
                return false;
            }

            return true;
        }

        bool CanChangeGear(CommandModel command)
        {
            short gearValue;
            // Example: GearControl 3 with GearDown gives target 2, which is checked. GearControl 0
            // with GearDown stays at 0, which passes. GearUp from 0 gives 1, which is checked.
            switch (command.Command)
            {
                case Commands.SetGear:
                    gearValue = (short)command.Value;
                    break;
                case Commands.GearUp:
                    gearValue = (short)(device.DeviceData.GearControl + 1);
                    break;
                case Commands.GearDown:
                    gearValue = device.DeviceData.GearControl > 0 ?
                        (short)(device.DeviceData.GearControl - 1)
                        : (short)0;
                    break;
                default:
                    // Any other command gets -1, so it passes unchecked.
                    gearValue = -1;
                    break;
            }

            // Only engaging a gear above neutral is checked; targets of 0 or below are always
            // allowed here.
            if (gearValue > 0)
            {
                ValidationHelper validation = new ValidationHelper(multiPumpControl, device);

                if (!validation.EngineIsRunning)
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Переключение\r\nпосле остановки двигателя");
                    }
                    return false;
                }

                //Have pump valve -> no gear, only valve
                //1) Pump with valve and valve isn't open
                //2) It is ACID pump and Acid valve isn't open
                if (validation.MissileValveControlIsEnabled
                    && validation.MissileWorkModeIsAutomatic
                    && !validation.ValveIsOpened)
                {
                    // The acid boost pump is the only exception: it may rely on an acid valve that
                    // is not closed instead of its own valve. Every other pump must open its own
                    // valve first.
                    if (validation.AcidBoostPumpIsEnabled
                        && validation.IsAcidBoostPump)
                    {
                        if (validation.AcidValveIsClosed)
                        {
                            if (command.Mode != default(CommandModes))
                            {
                                this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Включение передачи\r\nпри закрытом клапане");
                            }
                            return false;
                        }
                    }
                    else
                    {
                        if (command.Mode != default(CommandModes))
                        {
                            this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Включение передачи\r\nвозможно только после открытия клапана");
                        }
                        return false;
                    }
                }
            }

            return true;
        }

        bool IsButtonsClick(CommandModel command)
        {
            ValidationHelper validation = new ValidationHelper(multiPumpControl, device);

            // Under autorate with the brake on, keypad presses are dropped without a popup,
            // whatever the mode.
            if(validation.IsAutorateMode && validation.IsBrake)
            {
                return false;
            }
            //Disable if engine isn't running
            if (!validation.EngineIsRunning)
            {
                if (command.Mode != default(CommandModes))
                {
                    this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Нажатие кнопок клавиатуры\r\nпосле остановки двигателя");
                }
                return false;
            }

            //Have pump valve -> no gear, only valve
            //1) Pump with valve and valve isn't open
            //2) It is ACID pump and Acid valve isn't open
            if (validation.MissileValveControlIsEnabled
                && validation.MissileWorkModeIsAutomatic
                && !validation.ValveIsOpened)
            {
                if (validation.AcidBoostPumpIsEnabled
                    && validation.IsAcidBoostPump)
                {
                    if (validation.AcidValveIsClosed)
                    {
                        if (command.Mode != default(CommandModes))
                        {
                            this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Включение передачи\r\nпри закрытом клапане");
                        }
                        return false;
                    }
                }
                else
                {
                    if (command.Mode != default(CommandModes))
                    {
                        this.multiPumpControl?.ShowPopupMessage(validation.Device.LogPrefix + "Включение передачи\r\nвозможно только после открытия клапана");
                    }
                    return false;
                }
            }

            return true;
        }
    }
}
