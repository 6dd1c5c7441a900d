using PumpControl.Commands.DeviceCommands;
using PumpControl.Helpers;
using PumpControl.Models;
using NLog;
using FluentModbus;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Net.Sockets;

namespace PumpControl.Comm.SolnoNor;

public partial class SolnoNorTCP : DeviceComm
{
    public async Task Check()
    {
        var dd = bzy.DeviceData;
        var registersA = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 532, 1, bzz.Token);
        dd.ControlRawDataArray = registersA;
        ushort newData;
        newData = Helpers.Helper.GetUshort(registersA, 532, 532);
        bzy.DeviceData.HardwareLicenseStatus = newData;
    }
    
    public async Task CheckDeviceProtocolVersion()
    {
        var dd = bzy.DeviceData;
        var registersA = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 0, 1, bzz.Token);
        dd.ControlRawDataArray = registersA;
        ushort newData;
        newData = Helpers.Helper.GetUshort(registersA, 0, 0);
        bzy.DeviceData.ProtocolNumber = newData;
    }
    
    public async Task WriteParametersForPressureTest(CommandModel command)
    {
        var jsonString = command.Value as string;
        var pressureTestParameters = JsonSerializer.Deserialize<PressureTestParameters>(jsonString);
        var rpm = pressureTestParameters.Rpm;
        var duration = pressureTestParameters.DurationMSec;
        var gear = pressureTestParameters.Gear;
        await Task.Delay(1);
    }

    public async Task CheckAll(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        if (bzy.DeviceData.IsImpactLite)
        {
            await DoCheckAll(readControl, readEngine, readTransmission, readPump, readHydraulic, readControlWord, readOptional1, readOptional2, readOptional3, readOptional4);
        }
        else
        {
            await DoCheckAll105(readControl, readEngine, readTransmission, readPump, readHydraulic, readControlWord, readOptional1, readOptional2, readOptional3, readOptional4);
        }
    }

    public async Task DoCheckAll105(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        bzz.CancelAfter(3000);

        if (readControl)
        {
            var dd = bzy.DeviceData;
            var registersA = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 0, 42, bzz.Token);
            dd.ControlRawDataArray = registersA;
            f();
        }

        bzz.CancelAfter(3000);

        if (readEngine)
        {
            var ed = bzy.DeviceData;
            var registersB = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 50, 60, bzz.Token);
            ed.EngineRawDataArray = registersB;
            G();
        }

        bzz.CancelAfter(3000);

        if (readTransmission)
        {
            var td = bzy.DeviceData;
            var registersC = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 110, 30, bzz.Token);
            td.TransmissionRawDataArray = registersC;
            g();
        }

        bzz.CancelAfter(3000);

        if (readPump)
        {
            var pd = bzy.DeviceData;
            var registersD = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 150, 40, bzz.Token);
            pd.PumpRawDataArray = registersD;
            H();
        }

        bzz.CancelAfter(3000);

        if (readHydraulic)
        {
            var hd = bzy.DeviceData;
            var registersE = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 200, 24, bzz.Token);
            hd.HydraulicRawDataArray = registersE;
            h();
        }

        bzz.CancelAfter(3000);

        if (readControlWord)
        {
            var cd = bzy.DeviceData;
            var registersF = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 770, 1, bzz.Token);
            cd.ControlRawDataArray = registersF;
            A(registersF);
        }

        bzz.CancelAfter(3000);

        if (readOptional2)
        {
            var dd = bzy.DeviceData;
            var registersG = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 300, 120, bzz.Token);
            dd.DiagRawDataArray1 = registersG;
            k();
        }

        bzz.CancelAfter(3000);

        if (readOptional3)
        {
            var ed = bzy.DeviceData;
            var registersH = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 420, 48, bzz.Token);
            ed.DiagRawDataArray2 = registersH;
            L();
        }

        if (readOptional1)
        {
            bzz.CancelAfter(3000);

            var fd = bzy.DeviceData;
            var registersI = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 500, 33, bzz.Token);
            fd.InfoRawDataArray1 = registersI;
            I();

            bzz.CancelAfter(3000);

            var gd = bzy.DeviceData;
            var registersJ = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 540, 41, bzz.Token);
            gd.InfoRawDataArray2 = registersJ;
            i();

            bzz.CancelAfter(3000);

            var hd = bzy.DeviceData;
            var registersK = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 582, 81, bzz.Token);
            hd.InfoRawDataArray3 = registersK;
            J();

            bzz.CancelAfter(3000);

            var id = bzy.DeviceData;
            var registersL = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 664, 66, bzz.Token);
            id.InfoRawDataArray4 = registersL;
            j();

            bzz.CancelAfter(3000);

            var jd = bzy.DeviceData;
            var registersM = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 730, 33, bzz.Token);
            jd.InfoRawDataArray5 = registersM;
            K();
        }
    }
    public async Task DoCheckAll(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        if (readControl)
        {
            // Id 40000, 5 words (Control)
            var dd = bzy.DeviceData;
            var registersA = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 0, 5, bzz.Token);
            dd.ControlRawDataArray = registersA;
            t(registersA);
        }
        if (readEngine)
        {
            // Id 40050, 40 words (Engine)
            var ed = bzy.DeviceData;
            var registersB = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 50, 40, bzz.Token);
            ed.EngineRawDataArray = registersB;
            u(registersB);
        }
        if (readTransmission)
        {
            // Id 40110, 30 words (Transmission)
            var td = bzy.DeviceData;
            var registersC = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 110, 30, bzz.Token);
            td.TransmissionRawDataArray = registersC;
            v(registersC);
        }
        if (readPump)
        {
            // Id 40150, 40 words (Pump, big, par. 1)
            var pd = bzy.DeviceData;
            var registersD = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 150, 40, bzz.Token);
            pd.PumpRawDataArray = registersD;
            w(registersD);
        }
        if (readHydraulic)
        {
            // Id 40200, 24 words (Hydraulic)
            var hd = bzy.DeviceData;
            var registersE = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 200, 24, bzz.Token);
            hd.HydraulicRawDataArray = registersE;
            x(registersE);
        }
        if (readControlWord)
        {
            // Id 40770, 1 word (Control word)
            var cd = bzy.DeviceData;
            var registersF = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 770, 1, bzz.Token);
            cd.ControlRawDataArray = registersF;
            A(registersF);
        }
        if (readOptional1)
        {
            // Id 40300, 120 words (Diag. data of device)
            var dd = bzy.DeviceData;
            var registersG = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 300, 120, bzz.Token);
            dd.DiagRawDataArray1 = registersG;
            y(registersG);
        }
        if (readOptional2)
        {
            // Id 40420, 48 words (Diag. data of device)
            var ed = bzy.DeviceData;
            var registersH = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 420, 48, bzz.Token);
            ed.DiagRawDataArray2 = registersH;
            z(registersH);
        }
        if (readOptional4)
        {
            // Id 40500, 33 words (Info. parameters)
            var fd = bzy.DeviceData;
            var registersI = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 500, 33, bzz.Token);
            fd.InfoRawDataArray1 = registersI;
            aa(registersI);

            // Id 40540, 41 words (Info. parameters)
            var gd = bzy.DeviceData;
            var registersJ = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 540, 41, bzz.Token);
            gd.InfoRawDataArray2 = registersJ;
            ab(registersJ);

            // Id 40582, 81 words (Info. parameters)
            var hd = bzy.DeviceData;
            var registersK = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 582, 81, bzz.Token);
            hd.InfoRawDataArray3 = registersK;
            ac(registersK);

            // Id 40664, 66 words (Info. parameters)
            var id = bzy.DeviceData;
            var registersL = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 664, 66, bzz.Token);
            id.InfoRawDataArray4 = registersL;
            ad(registersL);

            // Id 40730, 33 words (Info. parameters)
            var jd = bzy.DeviceData;
            var registersM = await caa.ReadHoldingRegistersAsync<ushort>(bzy.DeviceSettings.UnitModbusId, 730, 33, bzz.Token);
            jd.InfoRawDataArray5 = registersM;
            ae(registersM);
        }
    }
}
