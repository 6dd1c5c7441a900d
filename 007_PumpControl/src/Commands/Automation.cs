/*
 * Opens or closes this pump's valve in the valve block as a side effect of gear, brake and neutral
 * commands, but only when valve control is enabled and set to automatic. Automate maps each
 * command to one of two routines. Each routine builds a fresh ValidationHelper, so it reads pump
 * and valve state at the moment of the call. The valve command goes through the shared valve
 * controller, using this pump's configured valve index.
 */
using static PumpControl.Commands.DeviceCommands;
using NLog;

namespace PumpControl.Commands
{
    using Commands = DeviceCommands.Commands;

    public class Automation
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly MultiPumpControl multiPumpControl;
        private readonly Device device;

        public Automation(MultiPumpControl multiPumpControl, Device device)
        {
            this.multiPumpControl = multiPumpControl;
            this.device = device;
        }

        /// <summary>
        /// Always returns true, so a caller cannot tell from the result whether a valve command was
        /// sent.
        /// </summary>
        public bool Automate(CommandModel command)
        {
            switch (command.Command)
            {
                case Commands.SetGear:
                    // Gear -2 takes the same close path as setting the brake, and gear 0 takes the
                    // same open path as instant neutral; any other gear leaves the valve alone.
                    if ((short)command.Value==-2)
                    {
                        DockingMissileValvePumpTrailer();
                    }
                    else if ((short)command.Value == 0)
                    {
                        ParkingMissileValvePumpTrailer();
                    }
                    break;
                case Commands.BrakeControl:
                    if (command.Mode == CommandModes.Set)
                    {
                        DockingMissileValvePumpTrailer();
                    }
                    break;
                case Commands.InstandNeutral:
                    if (command.Mode == CommandModes.Set)
                    {
                        ParkingMissileValvePumpTrailer();
                    }
                    break;
                case Commands.StopEngine:
                    break;
            }

            return true;
        }

        void ParkingMissileValvePumpTrailer()
        {
            var validation = new ValidationHelper(multiPumpControl, device);

            // Opening needs a running engine; closing below does not check the engine.
            if (validation.EngineIsRunning
                && validation.MissileValveControlIsEnabled
                && validation.MissileWorkModeIsAutomatic)
            {
                // When the acid boost pump is enabled and its acid valve is open, the acid boost
                // pump keeps its own valve shut and only other pumps are opened; otherwise every
                // pump that passes the check above is opened.
                if (validation.AcidBoostPumpIsEnabled
                    && validation.AcidValveIsOpened)
                {
                    if (!validation.IsAcidBoostPump)
                    {
                        multiPumpControl.MultiMissileValveControl.DeviceCommands.SendCommand(
                            new CommandModel(Commands.OpenValve, device.DeviceSettings.ValveIndex));
                    }
                }
                else
                {
                    multiPumpControl.MultiMissileValveControl.DeviceCommands.SendCommand(
                        new CommandModel(Commands.OpenValve, device.DeviceSettings.ValveIndex));
                }
            }
        }

        void DockingMissileValvePumpTrailer()
        {
            var validation = new ValidationHelper(multiPumpControl, device);

            // There is no engine check here, so braking a stopped pump still closes its valve.
            if (!validation.MissileValveControlIsEnabled
                || !validation.MissileWorkModeIsAutomatic)
            {
                return;
            }

            multiPumpControl.MultiMissileValveControl.DeviceCommands.SendCommand(
                new CommandModel(Commands.CloseValve, device.DeviceSettings.ValveIndex));
        }
    }
}
