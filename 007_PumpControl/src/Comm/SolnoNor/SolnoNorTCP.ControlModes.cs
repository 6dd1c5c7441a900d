/*
 * Connects to the device over Modbus TCP and runs the read loop with a bounded reconnect policy.
 * It also checks the hardware license against a cloud API and turns control commands into register
 * writes. Command handlers update local work-mode and autorate state first, then encode the
 * command into one register value and write it to the function or mode register with the shared
 * TokenSource token. Float setpoints go out across two registers and are split by hand for lite
 * devices.
 */
using static PumpControl.Commands.DeviceCommands;
using System.Diagnostics;
using FluentModbus;
using PumpControl.Models;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        //GOES COMMUNICATION
        /// <summary>
        /// a method that connects and reads the values for a SolnoNor TCP connection, reattempting on failure
        /// </summary>
        public async Task ModbusTCPConRead()
        {
            // The source is captured before any await so the retry step can tell whether
            // TokenSource was replaced while this run was active. If it was replaced, no new Start
            // is issued.
            var tokenSource = TokenSource;
            try
            {
                // Close runs first so every attempt begins from a closed client. Connect and
                // ReadData only run if Connected still reads true after that.
                Close();
                if (Device.DeviceData.Connected)
                {

                    Connect();
                    Debug.WriteLine(Device.LogPrefix + "Modbus Connected.");
                    Logger.Info(Device.LogPrefix + "Modbus Connected.");

                    // ReadData is awaited, so the finally block below runs only once it returns or
                    // throws.
                    await ReadData();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is written only to debug output and leaves ErrorMessage unchanged.
                Debug.WriteLine(Device.LogPrefix + "Cancelled.");
            }
            catch (Exception exception)
            {
                Logger.Error(exception, Device.LogPrefix + "Device Connection Failed...");
                Device.DeviceData.ErrorMessage = Device.LogPrefix + "Device Connection Failed..." + Environment.NewLine + exception.Message;
            }
            finally
            {
                // The finally block runs on every exit, including a normal return from ReadData.
                // It always clears the connection flags and, outside a retry cycle, counts one
                // reconnect attempt.
                Device.DeviceData.Connected = false;
                Device.DeviceData.ReadOrWriteData = false; // for Remote Device

                if (retryCycle)
                {
                    Device.DeviceData.ConnectingFailed = true;
                    Debug.WriteLine(Device.LogPrefix + "RetryCycle.");
                }
                else
                {
                    // This method never resets the counter. For example, the pass that takes it
                    // from 4 to 5 reaches the limit, closes the client and sets ConnectingFailed
                    // instead of restarting.
                    reconnectAttempts += 1;
                    Logger.Info($"{Device.LogPrefix + "Attempt Reconnect:"} {reconnectAttempts}");

                    if (reconnectAttempts >= 5)
                    {
                        Close();

                        Device.DeviceData.ConnectingFailed = true;
                        Logger.Error(Device.LogPrefix + "5 Failed Reconnect Attempts.");
                        Debug.WriteLine(Device.LogPrefix + "5 Failed Reconnect Attempts.");
                    }
                    else
                    {
                        Logger.Error(Device.LogPrefix + "Failed Connection, Reattempting...");
                        Debug.WriteLine(Device.LogPrefix + "Failed Connection, Reattempting...");
                        // Waits one second, then restarts only if no retry cycle has begun and
                        // TokenSource is still the captured instance.
                        await Task.Delay(1000);
                        if (!retryCycle && tokenSource == TokenSource) Start();
                    }
                }
            }
        }

        /// <summary>
        /// Establishes a hardware license that checks for and sets license properties.
        /// The check is repeated three times.
        /// </summary>
        public async Task EstablishHardwareLicense()
        {
            var hardwareLicense = new HardwareLicense(Device);

            var softwareLicenseInfo = await hardwareLicense.Update();
            var offset = 3;

            // If Update returns null, no check runs. Otherwise the module is checked three times
            // with a 3-second delay before each check, taking at least 9 s. The loop does not stop
            // early: each non-null result overwrites the fields, and a null result leaves them as
            // they were.
            while(softwareLicenseInfo != null && offset > 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(3));

                var hardwareResult = await hardwareLicense.CheckModule(softwareLicenseInfo, Device.MultiPumpControl.AppSettings.CloudApiBaseAddress);

                if (hardwareResult != null)
                {
                    Device.DeviceData.HardwareCompany = hardwareResult.Company;
                    Device.DeviceData.HardwareLicenseId = hardwareResult.LicenseId;
                    Device.DeviceData.HardwareLicenseName = hardwareResult.LicenseName;
                    Device.DeviceData.HardwareExpirationDateTimeUtc = hardwareResult.ExpirationDateTimeUtc;
                    Device.DeviceData.HardwareValidityDateTimeUtc = hardwareResult.ValidityDateTimeUtc;
                    Device.DeviceData.HardwareSubscriptionDateTimeUtc = hardwareResult.SubscriptionDateTimeUtc;
                    // The software version comes from the Update result, not from the module
                    // check.
                    Device.DeviceData.HardwareSoftwareVersion = softwareLicenseInfo.SoftwareVersion;
                }

                offset -= 1;
            }
        }

        //ESTOP, 7 Start - Stop
        private async Task EngineSpeedMode(CommandModel commandModel)
        {
            // Neutral or engine start while in Autorate sets HoldAutorate first. For groups G10 to
            // G40, HoldAllPumps is also called with the group name before the function register is
            // written.
            if(commandModel.Command == Commands.DeviceCommands.Commands.InstandNeutral || commandModel.Command == Commands.DeviceCommands.Commands.StartEngine)
            {
                if(Device.DeviceData.WorkMode == DeviceData.WorkModes.Autorate)
                {
                    Device.DeviceData.HoldAutorate = true;

                    if (Device.DeviceSettings.Group == "G10" || Device.DeviceSettings.Group == "G20" || Device.DeviceSettings.Group == "G30"
                        || Device.DeviceSettings.Group == "G40")
                            Device.MultiPumpControl.AutorateControl.HoldAllPumps(Device.DeviceSettings.Group);
                }
            }

            var registerNumber = ControlReg.FUNCTIONS_REGISTER;
            // EngineSpeedCommand encodes the command into the one value written to
            // FUNCTIONS_REGISTER.
            var register = EngineSpeedCommand(commandModel);
            await Client.WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, registerNumber, register, TokenSource.Token);
        }

        //5 Gear Drive Control, 8 Gear Dive Control
        /*Bit 0 Write, Change GearDrive setpoint from PCCU eval method...
         */
        private async Task GearDriveMode(CommandModel commandModel)
        {
            // The new mode is stored before anything else, so the autorate branch and StartOrStop
            // below see it.
            Device.DeviceData.WorkMode = (DeviceData.WorkModes)commandModel.Value;

            if (Device.DeviceData.WorkMode == DeviceData.WorkModes.Autorate)
            {
                // Entering Autorate adopts the calculated rate as the setpoint, then asks
                // MultiPumpControl to recalculate the combined setpoint.
                Device.DeviceData.PumpRateSetpoint_m3min = Device.DeviceData.CalculatedPumpRate_m3min;
                Device.DeviceData.PumpRateSetpoint_m3min = Device.DeviceData.CalculatedPumpRate_m3min;
                Device.MultiPumpControl.CalculateCombinedRateSetpointData();
            }

            //This just checks if its needed to start or stop a sequence on the PCCU
            Device.MultiPumpControl.AutorateControl.StartOrStop();

            // Only Local maps to Off and every other mode maps to On; for example, switching to
            // Autorate writes On to the mode register.
            var gearDrive = new CommandModel(Commands.DeviceCommands.Commands.AutorateMode,
                Device.DeviceData.WorkMode == DeviceData.WorkModes.Local ? CommandModes.Off : CommandModes.On);

            var register = ModeCommand(gearDrive);

            var registerNumber = ControlReg.MODE_REGISTER;
            await Client.WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, registerNumber, register, TokenSource.Token);
        }

        private async Task OverPressure(CommandModel commandModel)
        {
            // Unlike GearDriveMode, this path changes no local state; it only encodes the command
            // and writes it to MODE_REGISTER.
            var register = ModeCommand(commandModel);

            var registerNumber = ControlReg.MODE_REGISTER;
            await Client.WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, registerNumber, register, TokenSource.Token);
        }

        private async Task ModeControl(CommandModel commandModel)
        {
            var register = ModeCommand(commandModel);

            var registerNumber = ControlReg.MODE_REGISTER;
            await Client.WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, registerNumber, register, TokenSource.Token);
        }

        private async Task SetpointMode(int unitModbusId, int register, float value, CancellationToken cancellationToken)
        {
            // BitConverter uses host byte order. On a little-endian host, 1.0f (0x3F800000) gives
            // bytes 00 00 80 3F, so Reg A is 0x0000 and Reg B is 0x3F80, low word first.
            byte[] setpoints = BitConverter.GetBytes(value);
            ushort[] ushortsetpoints = new ushort[]
            {
                (ushort)((setpoints[1] << 8) + setpoints[0]), // Reg A: Low-order bytes
                (ushort)((setpoints[3] << 8) + setpoints[2])  // Reg B: High-order bytes
            };

            // Non-lite devices receive the float through the client's generic overload. Lite
            // devices receive the two words built above, the low word at `register` and the high
            // word at the next address.
            if (!Device.DeviceData.IsImpactLite)
            {
                await Client.WriteMultipleRegistersAsync(unitModbusId, register, new[] { value }, cancellationToken);
            }
            else
            {
                await Client.WriteMultipleRegistersAsync(unitModbusId, register, ushortsetpoints, cancellationToken);
            }
        }
    }
}
