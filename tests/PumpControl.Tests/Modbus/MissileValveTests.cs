using ModbusPumpController;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Commands.DeviceCommands;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl.Tests.Modbus
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    /// <summary>
    /// Missile valve block 0 of the program's valve control, linked to a stand-in block on this machine.
    /// </summary>
    [Collection("Core")]
    public sealed class MissileValveTests : IDisposable
    {
        private readonly CoreSetup core = new CoreSetup();
        private readonly PumpController controller = PumpController.FromFile(Path.Combine(AppContext.BaseDirectory, "ModbusPumpTables", "missile-valve.txt"));
        private readonly MultiPumpControl mpc;
        private readonly MultiMissileValveControl valves;
        private readonly MissileValveControl block;

        public MissileValveTests()
        {
            controller.Start();
            // The block is added to the settings before core.Start builds MultiPumpControl, so
            // MissileValveControls[0] below is this block.
            mpc = core.Start(s => s.MultiMissileValveControlSettings.MissileValveControlsSettings.Add(
                new MissileValveControlSettings { CommType = DeviceSettings.CommTypes.SolnoNorTCP, IP = "127.0.0.1", Port = controller.Port }));
            valves = mpc.MultiMissileValveControl;
            block = valves.MissileValveControls[0];
            valves.Start();
        }

        public void Dispose()
        {
            valves.Stop();
            // Dispose is synchronous, so the wait for the disconnect is blocked on with
            // GetAwaiter().GetResult().
            CoreSetup.Until(() => !block.Data.Connected).GetAwaiter().GetResult();
            controller.Dispose();
            core.Dispose();
        }

        [Fact]
        public async Task PositionsReadAndValveCommandsWrittenAsSetpoints()
        {
            // The acid skid's channel is added once the first read is done.
            await CoreSetup.Until(() => block.Data.Connected && block.AcidSkidDasChannels.Count == 1);
            Assert.True(valves.AcidPumpData.PumpIsRunning && block.Data.ProtocolNumber == 1);
            Assert.True(valves.Valves[0].IsOpened && valves.Valves[0].SetpointOpen);
            Assert.True(valves.Valves[1].IsClosed && valves.Valves[2].IsUnknown && valves.Valves[3].IsInactive);
            Assert.True(block.Data.AcidValveIsInstalled && valves.AcidPumpData.AcidValve.IsClosed);
            Assert.Same(valves.AcidPumpData.AcidValve._Position, Assert.Single(block.AcidSkidDasChannels));

            // A pump link hands on a close with no valve index: pump 0's valve (0) is closed.
            valves.ExecuteCommand(new CommandModel(Commands.CloseValve, CommandModes.Set), 0);
            await CoreSetup.Until(() => controller.WriteLog.Contains("FC16 holding 10 = 0"));
            valves.DeviceCommands.SendCommand(new CommandModel(Commands.OpenAcidValve, CommandModes.Set));
            await CoreSetup.Until(() => controller.WriteLog.Contains("FC16 holding 19 = 1"));
            valves.DeviceCommands.SendCommand(new CommandModel(Commands.OpenAllValves, null));
            await CoreSetup.Until(() => controller.WriteLog.Contains("FC16 holding 10 = 1"));

            // Read in a later cycle than the writes above, so all of them are in the log by then.
            controller.HoldingRegisters[2] = ValveData.POSITION_CLOSE;
            await CoreSetup.Until(() => valves.Valves[0].IsClosed && valves.AllValvesClosed);
            // Only the valve with a pump attached was opened.
            Assert.Equal(new[] { "FC16 holding 10 = 0", "FC16 holding 19 = 1", "FC16 holding 10 = 1" }, controller.WriteLog);
        }

        [Fact]
        public async Task BlockGoesAway_ReportedDisconnected_ThenReconnects()
        {
            await CoreSetup.Until(() => block.Data.Connected);
            bool DisconnectedMessage() => mpc.DiagnosticMessages.GetMessages("en").Any(m => m.Source == MessageSources.MissileValveControl1);

            controller.Stop();
            await CoreSetup.Until(() => !block.Data.Connected && DisconnectedMessage());
            controller.HoldingRegisters[3] = ValveData.POSITION_OPEN;
            controller.Start(controller.Port);

            // Allows ten seconds here, and also requires the disconnect message to be gone after
            // reconnecting.
            await CoreSetup.Until(() => block.Data.Connected && valves.Valves[1].IsOpened && !DisconnectedMessage(), 10);
        }
    }
}
