/*
 * Drives one Lime unit end to end through MultiPumpControl over LimeMqtt. The constructor writes
 * the server port and a one-unit settings file, then starts the program, and each test first waits
 * for the link before acting. Values are pushed in from the unit side through the protocol
 * controller's SendCommandToDevice and checked in the Device's DeviceData. Commands go out through
 * the Device's DeviceCommands and are checked both in DeviceData and in the unit's latest data,
 * read by the name Pump1.
 */
using PumpControl;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Lime
{
    /// <summary>
    /// A Lime unit joined by MultiPumpControl as the main window starts it: the unit server stand-in runs on a
    /// free loopback port named in appsettings.json, and the unit's live data and commands go through LimeMqtt.
    /// </summary>
    [Collection("Core")]
    public class LimeMqttTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();
        private readonly MultiPumpControl mpc;
        private readonly Device pump;

        public LimeMqttTests()
        {
            // The application settings are written before MultiPumpControl is built, so the server
            // port picked here is the one it is started with.
            ApplicationSettings.Write(new AppSettings { LimeServerPort = CoreSetup.FreePort() });
            setup.WriteSettings(DeviceSettings.CommTypes.LimeMqtt, "A");
            mpc = new MultiPumpControl(setup.SettingsFile);
            pump = mpc.Devices[0];
            mpc.Start();
        }

        public void Dispose()
        {
            mpc.Stop();
            setup.Dispose();
        }

        /// <summary>
        /// Polls through CoreSetup.Until with a limit of 8, the same value ModbusSetup.WaitFor
        /// passes for its 8000 ms default.
        /// </summary>
        private static Task WaitUntil(Func<bool> done) => CoreSetup.Until(done, 8);

        /// <summary>
        /// Null until the protocol controller knows a unit named Pump1, which is why callers use ?.
        /// and compare the result to true.
        /// </summary>
        private PrimeWrapper.EquipmentData UnitData => mpc.ProtocolController.GetSinglePumpControllerByName("Pump1")?.GetLatestData();

        [Fact]
        public async Task LiveDataAndDm1Faults_ReachDeviceData_AndAreConfirmed()
        {
            // Values are pushed only once the link is up and data flows, so none are sent before
            // the unit has joined.
            await WaitUntil(() => pump.DeviceData.Connected && pump.DeviceData.ReadOrWriteData);
            // The unit reports a speed setpoint and a DM1 code of its engine.
            mpc.ProtocolController.SendCommandToDevice("Pump1", "E_RPM", 1, 1500);
            mpc.ProtocolController.SendCommandToDevice("Pump1", "Diagnostics spnEng", 0, 100);
            mpc.ProtocolController.SendCommandToDevice("Pump1", "Diagnostics checkEngine", 0, 1);

            await WaitUntil(() => pump.DeviceData.EngineSpeedSetpointRpm.Value == 1500 && pump.DeviceData.EngineDM1Messages.Count == 1
                && pump.DeviceData.EngineDM1MessagesNewOrChanged && pump.DeviceData.EngineDiagMessages.Count == 1);
            Assert.True(pump.DeviceData.IsActive);
            Assert.Equal("Check engine", pump.DeviceData.EngineDiagMessages[0].Text);
            Assert.Equal(100u, pump.DeviceData.EngineDM1Messages[0].SPN);

            // Confirming is expected to clear both the DM1 flag and the diagnostic new-message
            // flag.
            mpc.ConfirmDiagMessages();
            await WaitUntil(() => !pump.DeviceData.EngineDM1MessagesNewOrChanged && !pump.DeviceData.EngineDiagMessagesNewMessage);
        }

        [Fact]
        public async Task EngineStartSpeedGearOvertripAndResetTotal_ReachTheUnit()
        {
            await WaitUntil(() => pump.DeviceData.Connected && pump.DeviceData.CanControl);
            // The test ignition goes on before the engine start, and a speed command of 100 is
            // expected to show as an engine speed of 1000 once the engine runs.
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.LimeTestIgnition, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.StartEngine, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.EngineSpeed, 100f));
            await WaitUntil(() => pump.DeviceData.EngineIsRunning);
            Assert.Equal(1000, pump.DeviceData.EngineSpeed.Value);

            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.SetGear, (short)3));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.OverpressureSetPoint, 6000f));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.ResetTotalizer, CommandModes.Set));
            // The totalizer reset shows on the unit side as a RESET_TOTAL sensor appearing in its
            // latest data; the gear check shows the gear command got through as well.
            await WaitUntil(() => UnitData?.HasSensor("RESET_TOTAL") == true && pump.DeviceData.CurrentGear == 3);

            Assert.Equal(3, pump.DeviceData.GearControl);
            // The overpressure setpoint of 6000 is expected on the unit as its Diagnostics
            // chargePumpPressure sensor, and back in DeviceData as the setpoint.
            Assert.Equal(6000f, UnitData.GetSensorValue<float>("Diagnostics chargePumpPressure"));
            Assert.Equal(6000f, pump.DeviceData.OverpressureSetPoint.Value);
            Assert.Equal(5000f, pump.DeviceData.PumpDischargePressure.Value);
        }
    }
}
