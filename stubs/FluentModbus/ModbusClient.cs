// Stand-in for the FluentModbus package (not served on the package mirror): the Modbus client base with only the
// members that PumpControl calls (read holding/input registers, coils, discrete inputs; write single coil/register,
// write multiple registers). Own code written from its callers; the framing itself lives in ModbusTcpClient.
using System.Runtime.InteropServices;

namespace FluentModbus;

public enum ModbusEndianness
{
    LittleEndian,
    BigEndian
}

public enum ModbusFunctionCode : byte
{
    ReadCoils = 0x01,
    ReadDiscreteInputs = 0x02,
    ReadHoldingRegisters = 0x03,
    ReadInputRegisters = 0x04,
    WriteSingleCoil = 0x05,
    WriteSingleRegister = 0x06,
    WriteMultipleRegisters = 0x10
}

/// <summary>The server answered with a Modbus exception response.</summary>
public class ModbusException : Exception
{
    /// <summary>
    /// ExceptionCode is a raw byte in this stub, and 0 marks an empty, malformed or mismatched
    /// response, while FluentModbus types it as its ModbusExceptionCode enum.
    /// </summary>
    public byte ExceptionCode { get; }

    public ModbusException(byte exceptionCode, string message) : base(message)
    {
        ExceptionCode = exceptionCode;
    }
}

public abstract class ModbusClient
{
    /// <summary>BigEndian: each value of T is sent and received in network byte order (floats high word first).</summary>
    protected ModbusEndianness Endianness { get; set; } = ModbusEndianness.LittleEndian;

    /// <summary>Sends one request PDU (function code first) and returns the response PDU (function code first).</summary>
    protected abstract Task<byte[]> TransceiveAsync(int unitIdentifier, byte[] request, CancellationToken cancellationToken);

    public async Task<Memory<T>> ReadHoldingRegistersAsync<T>(int unitIdentifier, int startingAddress, int count, CancellationToken cancellationToken = default) where T : unmanaged
        => FromWire<T>(await ReadWordsAsync(ModbusFunctionCode.ReadHoldingRegisters, unitIdentifier, startingAddress, count * WordsOf<T>(), cancellationToken));

    public async Task<Memory<T>> ReadInputRegistersAsync<T>(int unitIdentifier, int startingAddress, int count, CancellationToken cancellationToken = default) where T : unmanaged
        => FromWire<T>(await ReadWordsAsync(ModbusFunctionCode.ReadInputRegisters, unitIdentifier, startingAddress, count * WordsOf<T>(), cancellationToken));

    /// <summary>Returns the coil states packed eight to a byte, first coil in bit 0 of the first byte.</summary>
    public Task<Memory<byte>> ReadCoilsAsync(int unitIdentifier, int startingAddress, int quantity, CancellationToken cancellationToken = default)
        => ReadBitsAsync(ModbusFunctionCode.ReadCoils, unitIdentifier, startingAddress, quantity, cancellationToken);

    public Task<Memory<byte>> ReadDiscreteInputsAsync(int unitIdentifier, int startingAddress, int quantity, CancellationToken cancellationToken = default)
        => ReadBitsAsync(ModbusFunctionCode.ReadDiscreteInputs, unitIdentifier, startingAddress, quantity, cancellationToken);

    public Task WriteSingleCoilAsync(int unitIdentifier, int registerAddress, bool value, CancellationToken cancellationToken = default)
        => WriteSingleAsync(ModbusFunctionCode.WriteSingleCoil, unitIdentifier, registerAddress, value ? (ushort)0xFF00 : (ushort)0x0000, cancellationToken);

    public Task WriteSingleRegisterAsync(int unitIdentifier, int registerAddress, short value, CancellationToken cancellationToken = default)
        => WriteSingleRegisterAsync(unitIdentifier, registerAddress, unchecked((ushort)value), cancellationToken);

    public Task WriteSingleRegisterAsync(int unitIdentifier, int registerAddress, ushort value, CancellationToken cancellationToken = default)
        => WriteSingleAsync(ModbusFunctionCode.WriteSingleRegister, unitIdentifier, registerAddress, value, cancellationToken);

    public async Task WriteMultipleRegistersAsync<T>(int unitIdentifier, int startingAddress, T[] dataset, CancellationToken cancellationToken = default) where T : unmanaged
    {
        var data = ToWire(dataset);
        var quantity = data.Length / 2;
        var request = new byte[6 + data.Length];
        request[0] = (byte)ModbusFunctionCode.WriteMultipleRegisters;
        PutWord(request, 1, startingAddress);
        PutWord(request, 3, quantity);
        request[5] = (byte)data.Length;
        data.CopyTo(request, 6);
        var response = await TransceiveChecked(unitIdentifier, request, cancellationToken);
        if (response.Length < 5 || Word(response, 1) != startingAddress || Word(response, 3) != quantity)
            throw new ModbusException(0, "The response does not echo the written registers.");
    }

    private async Task<byte[]> ReadWordsAsync(ModbusFunctionCode functionCode, int unitIdentifier, int startingAddress, int quantity, CancellationToken cancellationToken)
    {
        var response = await TransceiveChecked(unitIdentifier, ReadRequest(functionCode, startingAddress, quantity), cancellationToken);
        if (response.Length < 2 || response[1] != quantity * 2 || response.Length < 2 + quantity * 2)
            throw new ModbusException(0, "The response length does not match the requested quantity.");
        return response.AsSpan(2, quantity * 2).ToArray();
    }

    private async Task<Memory<byte>> ReadBitsAsync(ModbusFunctionCode functionCode, int unitIdentifier, int startingAddress, int quantity, CancellationToken cancellationToken)
    {
        var response = await TransceiveChecked(unitIdentifier, ReadRequest(functionCode, startingAddress, quantity), cancellationToken);
        var byteCount = (quantity + 7) / 8;
        if (response.Length < 2 || response[1] != byteCount || response.Length < 2 + byteCount)
            throw new ModbusException(0, "The response length does not match the requested quantity.");
        return response.AsSpan(2, byteCount).ToArray();
    }

    private async Task WriteSingleAsync(ModbusFunctionCode functionCode, int unitIdentifier, int registerAddress, ushort value, CancellationToken cancellationToken)
    {
        var request = new byte[5];
        request[0] = (byte)functionCode;
        PutWord(request, 1, registerAddress);
        PutWord(request, 3, value);
        var response = await TransceiveChecked(unitIdentifier, request, cancellationToken);
        if (!response.AsSpan().SequenceEqual(request))
            throw new ModbusException(0, "The response does not echo the request.");
    }

    private async Task<byte[]> TransceiveChecked(int unitIdentifier, byte[] request, CancellationToken cancellationToken)
    {
        var response = await TransceiveAsync(unitIdentifier, request, cancellationToken);
        if (response.Length == 0)
            throw new ModbusException(0, "Empty response.");
        if (response[0] == (request[0] | 0x80))
        {
            var code = response.Length > 1 ? response[1] : (byte)0;
            throw new ModbusException(code, $"The server returned exception code {code} for function code {request[0]}.");
        }
        if (response[0] != request[0])
            throw new ModbusException(0, $"Unexpected function code {response[0]} in the response.");
        return response;
    }

    private static byte[] ReadRequest(ModbusFunctionCode functionCode, int startingAddress, int quantity)
    {
        var request = new byte[5];
        request[0] = (byte)functionCode;
        PutWord(request, 1, startingAddress);
        PutWord(request, 3, quantity);
        return request;
    }

    private static int WordsOf<T>() where T : unmanaged => Math.Max(1, Marshal.SizeOf<T>() / 2);

    private Memory<T> FromWire<T>(byte[] data) where T : unmanaged
    {
        if (Endianness == ModbusEndianness.BigEndian && BitConverter.IsLittleEndian)
            ReverseEach(data, Marshal.SizeOf<T>());
        return MemoryMarshal.Cast<byte, T>(data).ToArray();
    }

    private byte[] ToWire<T>(T[] dataset) where T : unmanaged
    {
        var data = MemoryMarshal.AsBytes(dataset.AsSpan()).ToArray();
        if (Endianness == ModbusEndianness.BigEndian && BitConverter.IsLittleEndian)
            ReverseEach(data, Marshal.SizeOf<T>());
        return data;
    }

    private static void ReverseEach(byte[] data, int size)
    {
        for (var i = 0; i + size <= data.Length; i += size)
            Array.Reverse(data, i, size);
    }

    protected static void PutWord(byte[] buffer, int index, int value)
    {
        buffer[index] = (byte)(value >> 8);
        buffer[index + 1] = (byte)value;
    }

    protected static int Word(byte[] buffer, int index) => (buffer[index] << 8) | buffer[index + 1];
}
