/*
 * Reads a second register map laid out at 100-address steps and sends speed, gear and overpressure
 * setpoints. FetchDataAsync reads up to fourteen blocks, one per enabled flag except infoData,
 * which reads five. Each block is stored as a raw array and parsed immediately, with the shared
 * 3-second timeout renewed before each read. The command senders compute a target that is either
 * absolute or relative to the current control value, bound it where the code requires, and write
 * it as a float or a short to a register chosen from the device.
 */
using FluentModbus;
using NLog;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Transactions;
using IOPath = System.IO.Path;
using static System.IO.Path;
using static FluentModbus.ModbusFunctionCode;
using Timer = System.Timers.Timer;


namespace PumpControl.Comm.SolnoNor;

using Commands = PumpControl.Commands.DeviceCommands.Commands;

public partial class SolnoNorTCP : DeviceComm
{
    public async override Task FetchDataAsync(bool rawData, bool stateData, bool speedData, bool transmissionData, 
        bool hydraulicData, bool unitsData, bool diagData, bool diag2Data, bool infoData, bool configData)
    {
        // Each CancelAfter gives the next read a fresh 3 s. An exception from any read stops the
        // rest and leaves earlier arrays refreshed.
        TokenSource.CancelAfter(3000);

        if (rawData)
        {
            var data = Device.DeviceData;
            // Control block at offsets 0–69, parsed by the non-lite ParseControlData rather than
            // the lite parser.
            data.ControlRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 0, 70, TokenSource.Token);
            ParseControlData();
        }

        TokenSource.CancelAfter(3000);
        if (stateData)
        {
            var data = Device.DeviceData;
            data.EngineRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 100, 62, TokenSource.Token);
            ParseEngineData();
        }

        TokenSource.CancelAfter(3000);
        // Flags map to arrays by position, not by name: speedData fills TransmissionRawDataArray
        // (200–222) and transmissionData fills PumpRawDataArray (300–338).
        if (speedData)
        {
            var data = Device.DeviceData;
            data.TransmissionRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 200, 23, TokenSource.Token);
            ParseTransmissionData();
        }

        TokenSource.CancelAfter(3000);
        if (transmissionData)
        {
            var data = Device.DeviceData;
            data.PumpRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 300, 39, TokenSource.Token);
            ParsePumpData();
        }

        TokenSource.CancelAfter(3000);
        if (hydraulicData)
        {
            var data = Device.DeviceData;
            data.HydraulicRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 400, 33, TokenSource.Token);
            ParseHydraulicData();
        }

        TokenSource.CancelAfter(3000);
        if (unitsData)
        {
            var data = Device.DeviceData;
            data.UnitsRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 500, 32, TokenSource.Token);
            ParseUnitsData();
        }

        TokenSource.CancelAfter(3000);
        if (diagData)
        {
            var data = Device.DeviceData;
            data.DiagRawDataArray1 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 600, 60, TokenSource.Token);
            ParseDiagData1();
        }

        TokenSource.CancelAfter(3000);
        if (diag2Data)
        {
            var data = Device.DeviceData;
            data.DiagRawDataArray2 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 700, 96, TokenSource.Token);
            ParseDiagData2();
        }

        if (infoData)
        {
            TokenSource.CancelAfter(3000);
            var data = Device.DeviceData;
            // Five 100-word info blocks at 800, 900, 1000, 1100 and 1200, each under the
            // 125-register limit of one Modbus read.
            data.InfoRawDataArray1 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 800, 100, TokenSource.Token);
            ParseInfoData1();

            TokenSource.CancelAfter(3000);
            data = Device.DeviceData;
            data.InfoRawDataArray2 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 900, 100, TokenSource.Token);
            ParseInfoData2();

            TokenSource.CancelAfter(3000);
            data = Device.DeviceData;
            data.InfoRawDataArray3 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 1000, 100, TokenSource.Token);
            ParseInfoData3();

            TokenSource.CancelAfter(3000);
            data = Device.DeviceData;
            data.InfoRawDataArray4 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 1100, 100, TokenSource.Token);
            ParseInfoData4();

            TokenSource.CancelAfter(3000);
            data = Device.DeviceData;
            data.InfoRawDataArray5 = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 1200, 100, TokenSource.Token);
            ParseInfoData5();
        }

        // The config block needs ProtocolNumber 3 or more, as stored by
        // CheckDeviceProtocolVersion; with ProtocolNumber 2 it is skipped even when configData is
        // true. The timer is renewed here whenever the protocol check passes, even if configData
        // is false.
        if (Device.DeviceData.ProtocolNumber >= 3)
        {
            TokenSource.CancelAfter(3000);
            if (configData)
            {
                var data = Device.DeviceData;
                data.ConfigRawDataArray = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 1300, 76, TokenSource.Token);
                ParseConfigData();
            }
        }
    }
    /// <summary>
    /// Value must hold a boxed float, since the (float) unboxing cast requires that exact type.
    /// Example: with a current control value of 40, CPumpSpeedUp with 5 writes 45. There is no
    /// clamping, unlike engine speed.
    /// </summary>
    protected async override Task SendCmndAddrAsync(CommandModel cmndMsg)
    {
        float[] values;

        switch (cmndMsg.Command)
        {
            case Commands.CPumpSpeed:
                values = new float[] { (float)cmndMsg.Value };
                break;
            case Commands.CPumpSpeedUp:
                values = new float[] { Device.DeviceData.CPumpSpeedControl.Value + (float)cmndMsg.Value };
                break;
            case Commands.CPumpSpeedDown:
                values = new float[] { Device.DeviceData.CPumpSpeedControl.Value - (float)cmndMsg.Value };
                break;
            default:
                values = new float[] { (float)cmndMsg.Value };
                break;
        }

        // The target register comes from ControlReg.CPumpSpeedControl for this device.
        await WriteFloatAsync(Device.DeviceSettings.UnitModbusId, (int)ControlReg.CPumpSpeedControl(Device), values[0], TokenSource.Token);
    }
    protected async override Task SendCmndEngineSpeed(CommandModel cmndMsg)
    {
        float[] values;

        switch (cmndMsg.Command)
        {
            case Commands.EngineSpeed:
                values = new float[] { (float)cmndMsg.Value };
                break;
            case Commands.ButtonUp:
                values = new float[] { Device.DeviceData.EngineSpeedControl.Value + (float)cmndMsg.Value };
                break;
            case Commands.ButtonDown:
                values = new float[] { Device.DeviceData.EngineSpeedControl.Value - (float)cmndMsg.Value };
                break;
            default:
                values = new float[] { (float)cmndMsg.Value };
                break;
        }

        // Bounds the target to 0–100: for example, 98 plus ButtonUp 5 gives 103 and is written as
        // 100, and 3 minus ButtonDown 5 is written as 0.
        if (values[0] > 100.0f)  values[0] = 100.0f;
        if (values[0] < 0.0f)    values[0] = 0.0f;

        var ctrlReg = (int)ControlReg.EngineSpeedControl(Device);
        await WriteFloatAsync(Device.DeviceSettings.UnitModbusId, ctrlReg, values[0], TokenSource.Token);
    }
    protected async override Task SendCmndGearSpeed(CommandModel cmndMsg)
    {
        // If Gear Speed is less than 0, Likely due to some error, dont flip autorate to 0 by trying gear-, this would cause the autorate to go back to default engine speed.
        if (cmndMsg.Command == Commands.GearDown && Device.DeviceData.GearControl < 0)
            return;

        short gear;

        // GearUp stops at GearControlMax and GearDown stops at 0, so a negative gear can only come
        // from an absolute command value. With CurrentGear 3 and a maximum of 3, GearUp writes 3
        // again.
        switch (cmndMsg.Command)
        {
            case Commands.GearUp:
                gear = Device.DeviceData.CurrentGear < Device.DeviceData.GearControlMax
                    ? (short)(Device.DeviceData.CurrentGear + 1)
                    : Device.DeviceData.CurrentGear;
                break;

            case Commands.GearDown:
                gear = Device.DeviceData.CurrentGear > 0
                    ? (short)(Device.DeviceData.CurrentGear - 1)
                    : Device.DeviceData.CurrentGear;
                break;

            default:
                // Value must be a boxed short for this unboxing cast.
                gear = (short)cmndMsg.Value;
                break;
        }

        // If we are trying to put the gear -1, we need to turn autorate off, by flipping HoldAutorate to true, this keeps the current rate setpoint then.
        if (gear < 0)
        {
            Device.DeviceData.PumpRateSetpoint_m3min = 0;
            Device.DeviceData.GearControlAutorateSetpoint = gear;
            // Falls back to 0 when EngineData is null.
            Device.DeviceData.EngineSpeedAutorateSetpoint = Device.DeviceData.EngineData != null ? (float)Device.DeviceData.EngineData.LILL_rpm : 0;
            Device.DeviceData.HoldAutorate = true;
        }

        var ctrlReg = (int)ControlReg.GearControl(Device);
        // The gear is written as a signed short into one register chosen by
        // ControlReg.GearControl.
        await Client.WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, ctrlReg, gear, TokenSource.Token);
    }
    protected async override Task SendCmndOvptSetpoint(CommandModel cmndMsg)
    {
        // Lite devices get the command value converted back through
        // OverpressureSetPoint.ConvertBack before writing. Other devices get the raw command
        // value. Both paths write to the same per-device register.
        if (Device.DeviceData.IsImpactLite)
        {
            var overPressureSetpoint = Device.DeviceData.OverpressureSetPoint.ConvertBack((float)cmndMsg.Value);

            await WriteFloatAsync(
                Device.DeviceSettings.UnitModbusId,
                (int)ControlReg.OverpressureSetpoint(Device),
                overPressureSetpoint,
                TokenSource.Token);
        }
        else
        {
            await WriteFloatAsync(
                Device.DeviceSettings.UnitModbusId,
                (int)ControlReg.OverpressureSetpoint(Device),
                (float)cmndMsg.Value,
                TokenSource.Token);
        }
    }
}
