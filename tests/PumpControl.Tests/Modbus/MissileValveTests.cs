using ModbusPumpController;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Modbus
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    [Collection("Core")]
    public class MissileValveTests
    {
        [Fact]
        public async Task MissileValveBlock_PositionsReadAndValveCommandsWrittenAsSetpoints()
        {
            using var core = new CoreSetup();
            using var controller = PumpController.FromFile(Path.Combine(AppContext.BaseDirectory, "ModbusPumpTables", "missile-valve.txt"));
            controller.Start();
            var mpc = core.Start(s => s.MultiMissileValveControlSettings.MissileValveControlsSettings.Add(
                new MissileValveControlSettings { CommType = DeviceSettings.CommTypes.SolnoNorTCP, IP = "127.0.0.1", Port = controller.Port }));
            var valves = mpc.MultiMissileValveControl;
            var block = valves.MissileValveControls[0];
            try
            {
                valves.Start();
                await CoreSetup.Until(() => block.Data.Connected && valves.AcidPumpData.PumpIsRunning);
                Assert.True(valves.Valves[0].IsOpened && valves.Valves[0].SetpointOpen);
                Assert.True(valves.Valves[1].IsClosed && valves.Valves[2].IsUnknown && valves.Valves[3].IsInactive);
                Assert.True(block.Data.AcidValveIsInstalled && valves.AcidPumpData.AcidValve.IsClosed);
                Assert.Same(valves.AcidPumpData.AcidValve._Position, Assert.Single(block.AcidSkidDasChannels));

                // A pump link hands on a close with no valve index: pump 0's valve (0) is closed.
                valves.ExecuteCommand(new CommandModel(Commands.CloseValve, CommandModes.Set), 0);
                await CoreSetup.Until(() => controller.WriteLog.Contains("FC16 holding 10 = 0"));
                valves.DeviceCommands.SendCommand(new CommandModel(Commands.OpenAcidValve, CommandModes.Set));
                await CoreSetup.Until(() => controller.WriteLog.Contains("FC16 holding 19 = 1"));
                // Only the valve with a pump attached opens.
                valves.DeviceCommands.SendCommand(new CommandModel(Commands.OpenAllValves, null));
                await CoreSetup.Until(() => valves.Valves[0].SetpointOpen);
                Assert.Equal(new[] { "FC16 holding 10 = 0", "FC16 holding 19 = 1", "FC16 holding 10 = 1" }, controller.WriteLog);

                controller.HoldingRegisters[2] = ValveData.POSITION_CLOSE;
                await CoreSetup.Until(() => valves.Valves[0].IsClosed && valves.AllValvesClosed);
            }
            finally
            {
                valves.Stop();
            }
            await CoreSetup.Until(() => !block.Data.Connected);
        }
    }
}
