using System.Text.Json;
using MelvariaPumpStub;
using PumpControl;
using PumpControl.Models;
using PumpControl.Tests.Core;
using telnorel.dto;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Melvaria
{
    /// <summary>
    /// MELVARIA units joined by MultiPumpControl as the main window starts them, against the pump stand-in: the
    /// listener takes a free port (MelvariaSettings.json in the data folder) and the pump registers as PUMP_A,
    /// the name set as the first unit's UnitId; a second pump on 127.0.0.2 and the same port registers as PUMP_B.
    /// </summary>
    [Collection("Core")]
    public class MelvariaTests : IAsyncLifetime
    {
        private readonly CoreSetup setup = new CoreSetup();
        private PumpController stub, stubB;
        private MultiPumpControl mpc;
        private Device pump;

        public async Task InitializeAsync()
        {
            stub = await PumpController.StartAsync("PUMP_A", null);
            stubB = await PumpController.StartAsync("PUMP_B", null, stub.Port, System.Net.IPAddress.Parse("127.0.0.2"));
            // Set before registering, so the second unit's first readings carry the 900 rpm that
            // the first test checks.
            stubB.Samples["POWERTRAIN1.ENGINE_RPM"] = 900;
            File.WriteAllText(Path.Combine(setup.Folder, "MelvariaSettings.json"), JsonSerializer.Serialize(new MelvariaSettings { ListenPort = 0, PumpPort = stub.Port }));
            var settings = setup.WriteSettings(DeviceSettings.CommTypes.MELVARIA, "A", "B");
            settings.DeviceSettings[0].UnitId = "PUMP_A";
            settings.DeviceSettings[1].UnitId = "PUMP_B";
            // The UnitIds are set after WriteSettings returns, so the file is written again to
            // carry them.
            settings.Write(setup.SettingsFile);
            mpc = new MultiPumpControl(setup.SettingsFile);
            pump = mpc.Devices[0];
            mpc.Start();
            await CoreSetup.Until(() => mpc.telnoRel.ListenPort != 0);
            foreach (var s in new[] { stub, stubB })
            {
                s.ListenerAddress = $"http://127.0.0.1:{mpc.telnoRel.ListenPort}/";
                Assert.True(await s.RegisterAsync());
                await CoreSetup.Until(() => mpc.telnoRel.GetPumpByName(s.Name)?.HmiSettings != null); // read after the sensor metadata; speed commands need its engine
                Assert.True(await s.SendReadingsAsync());
            }
            await CoreSetup.Until(() => pump.DeviceData.Connected && pump.DeviceData.EngineIsRunning && mpc.Devices[1].DeviceData.EngineIsRunning);
        }

        public async Task DisposeAsync()
        {
            mpc.Stop();
            await stub.DisposeAsync();
            await stubB.DisposeAsync();
            setup.Dispose();
        }

        private double Sample(string name) => stub.Samples.GetValueOrDefault(name, double.NaN);

        [Fact]
        public void RegisteredPump_IsConnectedAndItsReadingsReachDeviceData()
        {
            Assert.True(pump.DeviceData.IsActive);
            Assert.Equal(700, pump.DeviceData.EngineSpeed.Value);
            Assert.True(pump.DeviceData.EngineIsRunning);
            Assert.Equal(7500, pump.DeviceData.PumpDischargePressure.Value);
            Assert.Equal("psi", pump.DeviceData.PumpDischargePressure.Unit);
            Assert.Equal(60, pump.DeviceData.PumpSuctionPressure.Value);
            Assert.Equal(125.5f, pump.DeviceData.PumpTotal.Value);
            Assert.Equal(10000, pump.DeviceData.OverpressureSetPoint.Value);
            Assert.Equal(9, pump.DeviceData.GearControlMax);
            // The other unit has the pump named PUMP_B, on its own address.
            Assert.True(mpc.Devices[1].DeviceData.Connected);
            Assert.Equal(900, mpc.Devices[1].DeviceData.EngineSpeed.Value);
        }

        [Fact]
        public async Task Commands_ReachThePump()
        {
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.EngineSpeed, 50f));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.SetGear, (short)3));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.OverpressureSetPoint, 8000f));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.ResetTotalizer, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.StopEngine, CommandModes.Set));
            // The stop command is the last one sent; the test waits for its sample and only then
            // checks the others.
            await CoreSetup.Until(() => Sample("POWERTRAIN1.SOFTWARE_STOP_ENGINE") == 1);

            // A speed of 50 is expected to arrive as a requested 1300 rpm on PUMP_A, with no
            // SET_CONTROL_VARIABLE command on PUMP_B. This shows a command reaches only the unit
            // it was sent for.
            Assert.Equal(1300, Sample("POWERTRAIN1.SOFTWARE_REQUESTED_RPM"));
            Assert.Empty(stubB.Commands.Where(c => (string)c["commandId"] == "SET_CONTROL_VARIABLE"));
            Assert.Equal(3, Sample("POWERTRAIN1.TRANS_GEAR_CONTROL_REQUEST"));
            Assert.Equal(3, pump.DeviceData.GearControl);
            Assert.Equal(8000, Sample("POWERTRAIN1.PRESSURE_TRIP_SET_POINT"));
            Assert.Equal(0, Sample("POWERTRAIN1.PUMP_FLOW_TOTAL"));
            Assert.True(await stub.SendReadingsAsync());
            await CoreSetup.Until(() => pump.DeviceData.PumpTotal.Value == 0 && pump.DeviceData.OverpressureSetPoint.Value == 8000);
        }

        [Fact]
        public async Task Dm1Faults_ShownAndConfirmedOnThePump()
        {
            Assert.True(await stub.SendDm1Async());
            await CoreSetup.Until(() => pump.DeviceData.PumpDM1Messages.Count == 1 && pump.DeviceData.PumpDM1MessagesNewOrChanged);
            Assert.Equal(100u, pump.DeviceData.PumpDM1Messages[0].SPN);

            mpc.ConfirmDiagMessages();
            await CoreSetup.Until(() => stub.Faults.Count == 0 && !pump.DeviceData.PumpDM1MessagesNewOrChanged);
            Assert.True(await stub.SendDm1Async());
            await CoreSetup.Until(() => pump.DeviceData.PumpDM1Messages.Count == 0);
        }
    }
}
