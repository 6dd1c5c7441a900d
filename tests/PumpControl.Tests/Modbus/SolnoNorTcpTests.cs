using PumpControl.Comm.SolnoNor;
using PumpControl.Models;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Modbus
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    [Collection("Core")]
    public class SolnoNorTcpTests
    {
        [Fact]
        public async Task ImpactPro_LiveValuesIdentityAndConfigurationReadIntoDeviceData()
        {
            using var setup = new ModbusSetup("impact-pro.txt");
            var data = setup.Device.DeviceData;

            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.Connected && data.UnitName == "PUMP-7" && data.PumpSerialNumber == "P1111111" && data.PumpData.IsValid); // the last identity block read

            Assert.False(data.IsImpactLite);
            Assert.Equal(4, data.ProtocolNumber);
            Assert.True(data.IsActive);
            Assert.Equal(1500f, data.EngineSpeed.Value);
            Assert.Equal(85f, data.EngineCoolantTemperature.Value);
            Assert.Equal(1.2f, data.PumpRate.Value);
            Assert.Equal(150.5f, data.PumpTotal.Value);
            Assert.Equal(5000f, data.PumpDischargePressure.Value);
            Assert.Equal(9000f, data.OverpressureSetPoint.Value);
            Assert.Equal(9, data.GearControlMax);
            Assert.Equal("PN-42", data.ProductionNumber);
            Assert.Equal("QSK50-E", data.EngineModel);
            Assert.Equal("P1111111", data.PumpSerialNumber);
            Assert.Equal(700f, data.EngineData.LILL.Value);
            Assert.Equal(3.75f, data.TransmissionData.GearsData[0].Ratio.Value);
            Assert.Equal(5f, data.PumpData.NumberOfPlungers.Value);
            Assert.True(data.EngineData.IsValid);
            // The program takes control once it has read the unit: mode register bit 0.
            await setup.WaitForWrite("FC06 holding 2 = 1");
        }

        [Fact]
        public async Task ImpactLite_LiveValuesIdentityAndConfigurationReadIntoDeviceData()
        {
            using var setup = new ModbusSetup("impact-lite.txt");
            var data = setup.Device.DeviceData;

            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.Connected && data.UnitName == "LITE-3" && data.PumpData.IsValid && data.HydraulicModel == "HYD-1");

            Assert.True(data.IsImpactLite);
            Assert.Equal(1600f, data.EngineSpeed.Value);
            Assert.Equal(82f, data.EngineCoolantTemperature.Value);
            Assert.Equal(2345f, data.EngineTotalHoursOfOperation.Value);
            Assert.Equal(1.1f, data.PumpRate.Value);
            Assert.Equal(220.5f, data.PumpTotal.Value);
            Assert.Equal(6000f, data.PumpDischargePressure.Value);
            Assert.Equal(8000f, data.OverpressureSetPoint.Value);
            Assert.Equal(35f, data.EngineSpeedControl.Value);
            Assert.Equal(7, data.GearControlMax);
            Assert.Equal(40f, data.WorkhoursEngineRunning.Value);
            Assert.Equal(1, data.HardwareLicenseStatus);
            Assert.Equal("X15", data.EngineModel);
            Assert.Equal("PE-1-FE-2", data.PumpSerialNumber);
            Assert.Equal(3.5f, data.TransmissionData.GearsData[0].Ratio.Value);
            Assert.Equal(700f, data.EngineData.LILL.Value);
        }

        [Fact]
        public async Task ImpactPro_CommandsAreWrittenToTheControlRegisters()
        {
            using var setup = new ModbusSetup("impact-pro.txt");
            var device = setup.Device;
            device.Start();
            await ModbusSetup.WaitFor(() => device.DeviceData.Connected && device.DeviceData.CanControl);

            device.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            // Each command is checked by its own write or register value before the next is sent,
            // so a failing step can be told apart.
            await setup.WaitForWrite("FC06 holding 3 = 1");
            device.DeviceCommands.SendCommand(new CommandModel(Commands.EStop, CommandModes.Set));
            await ModbusSetup.WaitFor(() => setup.Controller.HoldingRegisters[3] == 0x81);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)4));
            await setup.WaitForWrite("FC06 holding 5 = 4");
            device.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, (object)55f));
            // Float joins registers 7 and 8 into one value, high word first.
            await ModbusSetup.WaitFor(() => Float(setup, 7) == 55f);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.ButtonUp, (object)5f));
            // ButtonUp raises the speed setpoint by the amount given: 55 + 5 = 60.
            await ModbusSetup.WaitFor(() => Float(setup, 7) == 60f);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, (object)150f));
            // A request of 150 is expected to be written as 100, so the speed setpoint does not go
            // above 100.
            await ModbusSetup.WaitFor(() => Float(setup, 7) == 100f);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.OverpressureSetPoint, (object)8500f));
            await ModbusSetup.WaitFor(() => Float(setup, 11) == 8500f && device.DeviceData.OverpressureSetPoint.Value == 8500f);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.ManualLockup, CommandModes.Set));
            // ManualLockup sets bit 10 of mode register 2, and Local work mode is expected to
            // clear bit 11 of the same register.
            await ModbusSetup.WaitFor(() => (setup.Controller.HoldingRegisters[2] & (1 << 10)) != 0);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.WorkMode, (object)DeviceData.WorkModes.Local));
            await ModbusSetup.WaitFor(() => device.DeviceData.WorkMode == DeviceData.WorkModes.Local && (setup.Controller.HoldingRegisters[2] & (1 << 11)) == 0);
            // The read-back shows the engine started and E-stop set.
            await ModbusSetup.WaitFor(() => device.DeviceData.StartEngine && device.DeviceData.EStop && device.DeviceData.GearControl == 4);
        }

        [Fact]
        public async Task ImpactPro_BrakeRefusedWhileTheGearFeedbackShowsAGear()
        {
            using var setup = new ModbusSetup("impact-pro.txt"); // gear feedback (register 216) 2
            var device = setup.Device;
            device.Start();
            // The table reports gear 2 in its feedback register, so TransmissionInGear is true
            // when the test starts.
            await ModbusSetup.WaitFor(() => device.DeviceData.CanControl && device.DeviceData.TransmissionInGear);

            device.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)-2));
            device.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, (object)55f));
            // Waiting for the later speed write gives the gear command sent before it time to be
            // handled, so the next line can check that no gear write was made.
            await ModbusSetup.WaitFor(() => Float(setup, 7) == 55f);
            Assert.DoesNotContain(setup.Controller.WriteLog, e => e.StartsWith("FC06 holding 5 ="));

            // Once the feedback shows neutral, the same request is written; -2 stored in a 16-bit
            // unsigned register reads 65534.
            setup.Controller.SetHolding(216, "0");
            await ModbusSetup.WaitFor(() => device.DeviceData.TransmissionIsGearNeutral && !device.DeviceData.TransmissionInGear);
            device.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)-2));
            await setup.WaitForWrite("FC06 holding 5 = 65534");
        }

        [Fact]
        public async Task ImpactPro_Licensed_EntersAutorateAtItsPresentRate()
        {
            using var setup = new ModbusSetup("impact-pro.txt"); // 1500 rpm in gear 2 (ratio 2.69), reporting 1.2
            var data = setup.Device.DeviceData;
            setup.Mpc.License.AutorateIsValid = true; // behind the licence check
            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.CanControl && data.PumpData.IsValid && data.AllowAutorate);
            // The combined rate for unit A is the 1.2 the table reports.
            Assert.Equal(1.2, setup.Mpc.GetCombinedRate_m3min("A"), 4);

            setup.Device.DeviceCommands.SendCommand(new CommandModel(Commands.WorkMode, (object)DeviceData.WorkModes.Autorate));
            await ModbusSetup.WaitFor(() => data.WorkMode == DeviceData.WorkModes.Autorate && data.PumpRateSetpoint_m3min > 0);

            // The expected setpoint is the pump's rate at its present speed: 1500 rpm divided by
            // the gear ratio 2.69 is about 557.6.
            double present = data.PumpData.Rate_m3min(1500 / 2.69);
            Assert.True(present > 0);
            Assert.Equal(present, data.PumpRateSetpoint_m3min, 4);
            Assert.Equal(present, setup.Mpc.GetCombinedRateSetpoint_m3min("A"), 4);
        }

        [Fact]
        public async Task ImpactLite_SetpointsAreWrittenLowWordFirst()
        {
            using var setup = new ModbusSetup("impact-lite.txt");
            var device = setup.Device;
            device.Start();
            await ModbusSetup.WaitFor(() => device.DeviceData.Connected && device.DeviceData.CanControl);

            device.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, (object)42.5f));

            // The Lite table keeps the low word in register 8 and the high word in register 9, the
            // reverse of Float.
            await ModbusSetup.WaitFor(() => BitConverter.Int32BitsToSingle(setup.Controller.HoldingRegisters[8] | setup.Controller.HoldingRegisters[9] << 16) == 42.5f);
            await ModbusSetup.WaitFor(() => device.DeviceData.EngineSpeedControl.Value == 42.5f);
        }

        [Fact]
        public async Task ImpactPro_DiagnosticAndDm1MessagesReadAndConfirmed()
        {
            using var setup = new ModbusSetup("impact-pro.txt", prepare: c =>
            {
                c.SetHolding(600, "5");                  // engine: bits 0 and 2
                c.SetHolding(650, "1");                  // transmission, second range: register 650 bit 0
                c.SetHolding(700, "0", "190", "770");    // engine DM1: SPN 190, FMI 3 (high byte), OC 2
            });
            var device = setup.Device;
            var data = device.DeviceData;
            device.Start();
            await ModbusSetup.WaitFor(() => data.EngineDiagMessages.Count == 2 && data.EngineDM1Messages.Count == 1 && data.CanControl);

            // Diagnostic IDs take the form register:bit, so the value 5 in register 600 gives
            // 600:0 and 600:2.
            Assert.Equal(new[] { "600:0", "600:2" }, data.EngineDiagMessages.Select(m => m.ID));
            Assert.Equal("Engine: emergency stop active", data.EngineDiagMessages[0].Text);
            Assert.Equal("650:0", Assert.Single(data.TransmissionDiagMessages).ID);
            Assert.True(data.EngineDiagMessagesNewMessage);
            var dm1 = data.EngineDM1Messages[0];
            // 770 splits as 3 × 256 + 2, giving FMI 3 and OC 2.
            Assert.Equal((190u, (byte)3, (byte)2), (dm1.SPN, dm1.FMI, dm1.OC));
            Assert.Equal("Engine Speed\tVoltage above normal", dm1.Text);
            Assert.True(data.EngineDM1MessagesNewOrChanged);

            device.DeviceCommands.SendCommand(new CommandModel(Commands.ConfirmDiagnosticMessages));
            device.DeviceCommands.SendCommand(new CommandModel(Commands.ConfirmDM1Messages));
            // Confirming clears both new-message flags, while the count check after it shows the
            // messages themselves stay listed.
            await ModbusSetup.WaitFor(() => !data.EngineDiagMessagesNewMessage && !data.EngineDM1MessagesNewOrChanged);
            Assert.Equal(2, data.EngineDiagMessages.Count);

            // A fault that goes away leaves the DM1 list on the next slow read.
            setup.Controller.SetHolding(700, "0", "0", "0");
            await ModbusSetup.WaitFor(() => data.EngineDM1Messages.Count == 0);
        }

        [Fact]
        public async Task ImpactLite_DiagnosticAndDm1MessagesRead()
        {
            using var setup = new ModbusSetup("impact-lite.txt", prepare: c =>
            {
                c.SetHolding(310, "2");                        // engine: register 310 bit 1
                c.SetHolding(370, "1");                        // engine, second range: register 370 bit 0
                c.SetHolding(420, "190", "0", "259", "0");     // SPN 190 low word first, FMI 3 (low byte), OC 1, engine status 0
            });
            var data = setup.Device.DeviceData;
            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.EngineDiagMessages.Count == 2 && data.EngineDM1Messages.Count == 1);

            Assert.Equal(new[] { "310:1", "370:0" }, data.EngineDiagMessages.Select(m => m.ID));
            Assert.Equal("Engine: low oil pressure", data.EngineDiagMessages[0].Text);
            var dm1 = data.EngineDM1Messages[0];
            // Here 259 is 1 × 256 + 3, so FMI 3 sits in the low byte and OC 1 in the high byte,
            // the reverse of the Pro layout.
            Assert.Equal((190u, (byte)3, (byte)1), (dm1.SPN, dm1.FMI, dm1.OC));
            Assert.Empty(data.TransmissionDM1Messages);
        }

        [Fact]
        public async Task ImpactPro_SafetyHandshakeAnswersTheCodedValue()
        {
            using var setup = new ModbusSetup("impact-pro.txt", prepare: c => c.SetHolding(21, "10"));
            var data = setup.Device.DeviceData;
            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.PPValue == 10);

            // The expected answer is worked out with the program's own SolnoNorTCP_PP from the
            // same challenge of 10, the unit's overpressure setpoint and its top gear. It is then
            // looked for as the unsigned value written to register 22.
            new SolnoNorTCP_PP().MpcCheckOrCalculate(10, 0, 0, data.OverpressureSetPoint.Value, data.GearControlMax, out _, out short expected, out _, out _);
            await setup.WaitForWrite($"FC06 holding 22 = {(ushort)expected}");
            await ModbusSetup.WaitFor(() => data.PPAnswerMPC == expected);
        }

        [Fact]
        public async Task Reconnects_AfterTheDeviceGoesAwayAndComesBack()
        {
            using var setup = new ModbusSetup("impact-pro.txt");
            var data = setup.Device.DeviceData;
            setup.Device.Start();
            await ModbusSetup.WaitFor(() => data.Connected && data.EngineSpeed.Value == 1500f);

            setup.Controller.Stop();
            await ModbusSetup.WaitFor(() => !data.Connected);
            setup.Controller.SetHolding(101, "f:1700");
            setup.Controller.Start(setup.Controller.Port);

            await ModbusSetup.WaitFor(() => data.Connected && data.EngineSpeed.Value == 1700f, 10000);
            // A link regained after a drop is not counted as failed connecting.
            Assert.False(data.ConnectingFailed);
        }

        [Fact]
        public async Task ConnectingFails_AfterFiveAttemptsWithNoDevice()
        {
            using var setup = new ModbusSetup("impact-pro.txt");
            setup.Controller.Stop();
            var data = setup.Device.DeviceData;

            setup.Device.Start();

            // ModbusSetup.WaitFor turns 15000 ms into a 15-second limit for CoreSetup.Until,
            // longer than its default, to give the device time to give up.
            await ModbusSetup.WaitFor(() => data.ConnectingFailed, 15000);
            Assert.False(data.Connected);
        }

        [Fact]
        public async Task ImpactPro_OverpressureSetpointAboveTheLimitIsLoweredOnConnect()
        {
            // The table holds 9000 as the setpoint; with the limit at 8000, connecting is expected
            // to write 8000 to registers 11 and 12 and show it in DeviceData.
            using var setup = new ModbusSetup("impact-pro.txt", change: s => s.OverpressureSetpointLimit = 8000);
            var data = setup.Device.DeviceData;

            setup.Device.Start();

            await ModbusSetup.WaitFor(() => Float(setup, 11) == 8000f && data.OverpressureSetPoint.Value == 8000f);
        }

        [Fact]
        public async Task ImpactPro_NotInRemoteMode_OnlyTakeControlIsWritten()
        {
            // With register 1 at 0, take-control is still written but CanControl stays false.
            using var setup = new ModbusSetup("impact-pro.txt", prepare: c => c.SetHolding(1, "0"));
            var device = setup.Device;
            device.Start();
            await setup.WaitForWrite("FC06 holding 2 = 1");
            Assert.False(device.DeviceData.CanControl);

            device.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            await setup.WaitForWrite("FC06 holding 2 = 0"); // the take-control release, queued after the command

            // No start command reaches register 3, the register the Pro start writes to in the
            // commands test.
            Assert.DoesNotContain(setup.Controller.WriteLog, w => w.StartsWith("FC06 holding 3 "));
        }

        /// <summary>
        /// Joins two registers into one float with the first as the high word: registers 7 and 8
        /// hold the speed setpoint, and 11 and 12 the overpressure setpoint.
        /// </summary>
        private static float Float(ModbusSetup setup, int register)
            => BitConverter.Int32BitsToSingle(setup.Controller.HoldingRegisters[register] << 16 | setup.Controller.HoldingRegisters[register + 1]);
    }
}
