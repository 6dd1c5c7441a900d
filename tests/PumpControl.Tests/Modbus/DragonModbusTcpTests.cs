using PumpControl.Models;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Modbus
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    [Collection("Core")]
    public class DragonModbusTcpTests
    {
        [Fact]
        public async Task Dragon_ValuesAndFaultsReadAndCommandsWritten()
        {
            using var setup = new ModbusSetup("dragon.txt", DeviceSettings.CommTypes.DragonModbusTCP);
            var device = setup.Device;
            var data = device.DeviceData;

            device.Start();
            await ModbusSetup.WaitFor(() => data.Connected && data.CanControl && data.TransmissionDM1Messages.Count == 1);

            Assert.Equal(1500f, data.EngineSpeed.Value);
            Assert.Equal(85f, data.EngineCoolantTemperature.Value);
            // Rate and total are compared to three decimal places rather than exactly.
            Assert.Equal(1.2f, data.PumpRate.Value, 3);
            Assert.Equal(150.5f, data.PumpTotal.Value, 3);
            Assert.Equal(50f, data.EngineSpeedControl.Value);
            Assert.Equal("%", data.EngineSpeedControl.Unit);
            Assert.Equal("psi", data.PumpDischargePressure.Unit);
            Assert.Equal(2, data.GearControl);
            Assert.Equal(9, data.GearControlMax);
            var engine = Assert.Single(data.EngineDM1Messages);
            Assert.Equal((190u, (byte)3, (byte)2), (engine.SPN, engine.FMI, engine.OC));
            var transmission = Assert.Single(data.TransmissionDM1Messages);
            Assert.Equal((177u, (byte)0, (byte)1), (transmission.SPN, transmission.FMI, transmission.OC));

            device.DeviceCommands.SendCommand(new CommandModel(Commands.EStop, CommandModes.Set));
            await setup.WaitForWrite("FC05 coil 41 = 1");
            await ModbusSetup.WaitFor(() => data.EStop);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, (object)60f));
            await setup.WaitForWrite("FC16 holding 0 = 514");
            device.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)4));
            await setup.WaitForWrite("FC16 holding 6 = 129");
            await ModbusSetup.WaitFor(() => data.GearControl == 4 && data.EngineSpeedControl.Value == 60f);
        }
    }
}
