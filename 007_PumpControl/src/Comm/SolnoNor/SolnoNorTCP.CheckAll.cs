/*
 * Polls a Modbus TCP device by reading its holding registers in fixed blocks. Each block is copied
 * into a raw array on Device.DeviceData, and then a matching parse or update method turns it into
 * usable values. CheckAll picks one of two read sequences based on IsImpactLite. Both sequences
 * read the same address ranges in the same order, but the optional flags select those ranges
 * differently. The non-lite sequence also restarts the shared cancellation timer before each
 * block, while the lite one uses the token as it stands. Separate one-register reads store the
 * license status and the protocol number, and FetchDataAsync checks that protocol number before
 * reading its config block.
 */
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using NLog;
using FluentModbus;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Net.Sockets;

namespace PumpControl.Comm.SolnoNor;

public partial class SolnoNorTCP : DeviceComm
{
    /// <summary>
    /// Reads the single holding register at address 532 and stores it as HardwareLicenseStatus. If
    /// the read throws or is cancelled, the exception propagates and the previous status stays in
    /// place.
    /// </summary>
    public async Task Check()
    {
        var dd = Device.DeviceData;
        var registersA = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 532, 1, TokenSource.Token);
        ushort newData;
        newData = Helper.GetUshort(registersA, 532, 532);
        Device.DeviceData.HardwareLicenseStatus = newData;
    }
    
    /// <summary>
    /// Reads register 0 and stores it as ProtocolNumber. Until this has stored a value of 3 or
    /// more, FetchDataAsync skips its config block at 1300.
    /// </summary>
    public async Task CheckDeviceProtocolVersion()
    {
        var dd = Device.DeviceData;
        var registersA = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 0, 1, TokenSource.Token);
        ushort newData;
        newData = Helper.GetUshort(registersA, 0, 0);
        Device.DeviceData.ProtocolNumber = newData;
    }
    
    public async Task WriteParametersForPressureTest(CommandModel command)
    {
        // Value must be a JSON string. If it is not a string, `as` yields null and
        // JsonSerializer.Deserialize throws ArgumentNullException.
        var jsonString = command.Value as string;
        var pressureTestParameters = JsonSerializer.Deserialize<PressureTestParameters>(jsonString);
        var rpm = pressureTestParameters.Rpm;
        var duration = pressureTestParameters.DurationMSec;
        var gear = pressureTestParameters.Gear;
        // The parsed rpm, duration and gear are held in locals only, and nothing is written to the
        // device in this method.
        await Task.Delay(1);
    }

    /// <summary>
    /// Passes all ten flags unchanged to DoCheckAll when IsImpactLite is true, otherwise to
    /// DoCheckAll105.
    /// </summary>
    public async Task CheckAll(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        if (Device.DeviceData.IsImpactLite)
        {
            await DoCheckAll(readControl, readEngine, readTransmission, readPump, readHydraulic, readControlWord, readOptional1, readOptional2, readOptional3, readOptional4);
        }
        else
        {
            await DoCheckAll105(readControl, readEngine, readTransmission, readPump, readHydraulic, readControlWord, readOptional1, readOptional2, readOptional3, readOptional4);
        }
    }

    /// <summary>
    /// Reads each enabled block in a fixed order, awaiting one before starting the next. An
    /// exception stops the remaining reads, but blocks already stored and parsed stay updated. In
    /// this sequence readOptional2 selects the diag block at 300, readOptional3 the block at 420
    /// and readOptional1 the five info blocks, while readOptional4 selects nothing.
    /// </summary>
    public async Task DoCheckAll105(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        // CancelAfter restarts the shared source's 3-second timer, so each block gets its own 3 s
        // window instead of the whole poll sharing one. Once the source has cancelled, further
        // CancelAfter calls have no effect and every later read throws OperationCanceledException.
        TokenSource.CancelAfter(3000);

        if (readControl)
        {
            var dd = Device.DeviceData;
            // Control block at offsets 0–41. The raw array is stored before ParseLiteControlData
            // runs, because the parser works from the stored array.
            var registersA = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 0, 42, TokenSource.Token);
            dd.ControlRawDataArray = registersA;
            ParseLiteControlData();
        }

        TokenSource.CancelAfter(3000);

        if (readEngine)
        {
            var ed = Device.DeviceData;
            // Engine block: start 50 plus 60 words ends at 109, so it abuts the transmission block
            // that starts at 110.
            var registersB = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 50, 60, TokenSource.Token);
            ed.EngineRawDataArray = registersB;
            ParseLiteEngineData();
        }

        TokenSource.CancelAfter(3000);

        if (readTransmission)
        {
            var td = Device.DeviceData;
            var registersC = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 110, 30, TokenSource.Token);
            td.TransmissionRawDataArray = registersC;
            ParseLiteTransmissionData();
        }

        TokenSource.CancelAfter(3000);

        if (readPump)
        {
            var pd = Device.DeviceData;
            var registersD = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 150, 40, TokenSource.Token);
            pd.PumpRawDataArray = registersD;
            ParseLitePumpData();
        }

        TokenSource.CancelAfter(3000);

        if (readHydraulic)
        {
            var hd = Device.DeviceData;
            // Hydraulic block at offsets 200–223, the last of the fixed blocks before the optional
            // ones.
            var registersE = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 200, 24, TokenSource.Token);
            hd.HydraulicRawDataArray = registersE;
            ParseLiteHydraulicData();
        }

        TokenSource.CancelAfter(3000);

        if (readControlWord)
        {
            var cd = Device.DeviceData;
            // Reads the single word at 770, but the result is not stored on the device data.
            var registersF = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 770, 1, TokenSource.Token);
        }

        TokenSource.CancelAfter(3000);

        if (readOptional2)
        {
            var dd = Device.DeviceData;
            // 120 words (300–419) fit in one request, under the 125-register limit of a single
            // Modbus read.
            var registersG = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 300, 120, TokenSource.Token);
            dd.DiagRawDataArray1 = registersG;
            UpdateErrorData();
        }

        TokenSource.CancelAfter(3000);

        if (readOptional3)
        {
            var ed = Device.DeviceData;
            var registersH = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 420, 48, TokenSource.Token);
            ed.DiagRawDataArray2 = registersH;
            UpdateDM1Data();
        }

        // The five info blocks are read as a group with the timer renewed before each request. The
        // first block spans 500 to 500 + 33 − 1 = 532, so it also covers the register that Check
        // reads alone.
        if (readOptional1)
        {
            TokenSource.CancelAfter(3000);

            var fd = Device.DeviceData;
            var registersI = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 500, 33, TokenSource.Token);
            fd.InfoRawDataArray1 = registersI;
            ParseLiteInfoData();

            TokenSource.CancelAfter(3000);

            var gd = Device.DeviceData;
            // Addresses 533–539 are skipped; this block covers 540–580.
            var registersJ = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 540, 41, TokenSource.Token);
            gd.InfoRawDataArray2 = registersJ;
            UpdateEngineData();

            TokenSource.CancelAfter(3000);

            var hd = Device.DeviceData;
            var registersK = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 582, 81, TokenSource.Token);
            hd.InfoRawDataArray3 = registersK;
            UpdateTransmissionData();

            TokenSource.CancelAfter(3000);

            var id = Device.DeviceData;
            var registersL = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 664, 66, TokenSource.Token);
            id.InfoRawDataArray4 = registersL;
            UpdatePumpData();

            TokenSource.CancelAfter(3000);

            var jd = Device.DeviceData;
            var registersM = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 730, 33, TokenSource.Token);
            jd.InfoRawDataArray5 = registersM;
            UpdateHydraulicData();
        }
    }
    /// <summary>
    /// Reads the same blocks in the same order as DoCheckAll105 but never calls CancelAfter, so all
    /// reads share whatever deadline TokenSource already carries. Here readOptional1 selects the
    /// diag block at 300, readOptional2 the block at 420 and readOptional4 the info blocks, while
    /// readOptional3 selects nothing.
    /// </summary>
    public async Task DoCheckAll(bool readControl, bool readEngine, bool readTransmission, bool readPump, bool readHydraulic, bool readControlWord, bool readOptional1, bool readOptional2, bool readOptional3, bool readOptional4)
    {
        if (readControl)
        {
            // Id 40000, 42 words (Control)
            var dd = Device.DeviceData;
            var registersA = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 0, 42, TokenSource.Token);
            dd.ControlRawDataArray = registersA;
            ParseLiteControlData();
        }
        if (readEngine)
        {
            // Id 40050, 60 words (Engine)
            var ed = Device.DeviceData;
            var registersB = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 50, 60, TokenSource.Token);
            ed.EngineRawDataArray = registersB;
            ParseLiteEngineData();
        }
        if (readTransmission)
        {
            // Id 40110, 30 words (Transmission)
            var td = Device.DeviceData;
            var registersC = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 110, 30, TokenSource.Token);
            td.TransmissionRawDataArray = registersC;
            ParseLiteTransmissionData();
        }
        if (readPump)
        {
            // Id 40150, 40 words (Pump, big, par. 1)
            var pd = Device.DeviceData;
            var registersD = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 150, 40, TokenSource.Token);
            pd.PumpRawDataArray = registersD;
            ParseLitePumpData();
        }
        if (readHydraulic)
        {
            // Id 40200, 24 words (Hydraulic)
            var hd = Device.DeviceData;
            var registersE = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 200, 24, TokenSource.Token);
            hd.HydraulicRawDataArray = registersE;
            ParseLiteHydraulicData();
        }
        if (readControlWord)
        {
            // Id 40770, 1 word (Control word)
            var cd = Device.DeviceData;
            var registersF = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 770, 1, TokenSource.Token);
        }
        // Same 300–419 range that readOptional2 selects in DoCheckAll105.
        if (readOptional1)
        {
            // Id 40300, 120 words (Diag. data of device)
            var dd = Device.DeviceData;
            var registersG = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 300, 120, TokenSource.Token);
            dd.DiagRawDataArray1 = registersG;
            UpdateErrorData();
        }
        if (readOptional2)
        {
            // Id 40420, 48 words (Diag. data of device)
            var ed = Device.DeviceData;
            var registersH = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 420, 48, TokenSource.Token);
            ed.DiagRawDataArray2 = registersH;
            UpdateDM1Data();
        }
        // Each of the five reads is awaited in turn, so a failure part-way leaves the earlier info
        // arrays refreshed and the later ones unchanged.
        if (readOptional4)
        {
            // Id 40500, 33 words (Info. parameters)
            var fd = Device.DeviceData;
            var registersI = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 500, 33, TokenSource.Token);
            fd.InfoRawDataArray1 = registersI;
            ParseLiteInfoData();

            // Id 40540, 41 words (Info. parameters)
            var gd = Device.DeviceData;
            var registersJ = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 540, 41, TokenSource.Token);
            gd.InfoRawDataArray2 = registersJ;
            UpdateEngineData();

            // Id 40582, 81 words (Info. parameters)
            var hd = Device.DeviceData;
            var registersK = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 582, 81, TokenSource.Token);
            hd.InfoRawDataArray3 = registersK;
            UpdateTransmissionData();

            // Id 40664, 66 words (Info. parameters)
            var id = Device.DeviceData;
            var registersL = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 664, 66, TokenSource.Token);
            id.InfoRawDataArray4 = registersL;
            UpdatePumpData();

            // Id 40730, 33 words (Info. parameters)
            var jd = Device.DeviceData;
            var registersM = await Client.ReadHoldingRegistersAsync<ushort>(Device.DeviceSettings.UnitModbusId, 730, 33, TokenSource.Token);
            jd.InfoRawDataArray5 = registersM;
            UpdateHydraulicData();
        }
    }
}
