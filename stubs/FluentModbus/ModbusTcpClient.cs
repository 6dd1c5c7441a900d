// Stand-in for the FluentModbus package (not served): Modbus TCP client (MBAP header over a TCP socket).
// Own code written from PumpControl's calls: ConnectTimeout/ReadTimeout/WriteTimeout in ms, Connect, IsConnected, Disconnect.
using System.Net;
using System.Net.Sockets;

namespace FluentModbus;

public class ModbusTcpClient : ModbusClient
{
    private readonly SemaphoreSlim _lock = new(1, 1);
    private TcpClient _tcpClient;
    private NetworkStream _stream;
    private ushort _transactionIdentifier;

    public int ConnectTimeout { get; set; } = 1000;
    public int ReadTimeout { get; set; } = 1000;
    public int WriteTimeout { get; set; } = 1000;

    public bool IsConnected => _tcpClient?.Connected == true;

    public void Connect(IPEndPoint remoteEndpoint, ModbusEndianness endianness)
    {
        Disconnect();
        Endianness = endianness;
        var tcpClient = new TcpClient(remoteEndpoint.AddressFamily) { NoDelay = true };
        try
        {
            if (!tcpClient.ConnectAsync(remoteEndpoint.Address, remoteEndpoint.Port).Wait(ConnectTimeout))
                throw new TimeoutException($"Could not connect to {remoteEndpoint} within {ConnectTimeout} ms.");
        }
        catch (AggregateException ex)
        {
            tcpClient.Dispose();
            throw ex.InnerException ?? ex;
        }
        catch
        {
            tcpClient.Dispose();
            throw;
        }
        _tcpClient = tcpClient;
        _stream = tcpClient.GetStream();
    }

    public void Disconnect()
    {
        _stream?.Dispose();
        _tcpClient?.Dispose();
        _stream = null;
        _tcpClient = null;
    }

    protected override async Task<byte[]> TransceiveAsync(int unitIdentifier, byte[] request, CancellationToken cancellationToken)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            var stream = _stream ?? throw new InvalidOperationException("The client is not connected.");
            var transaction = ++_transactionIdentifier;
            var frame = new byte[7 + request.Length];
            PutWord(frame, 0, transaction);
            PutWord(frame, 2, 0);
            PutWord(frame, 4, request.Length + 1);
            frame[6] = (byte)unitIdentifier;
            request.CopyTo(frame, 7);

            try
            {
                using (var writeTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    writeTimeout.CancelAfter(WriteTimeout);
                    await Guard(stream.WriteAsync(frame, writeTimeout.Token).AsTask(), cancellationToken, "write");
                }

                using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                readTimeout.CancelAfter(ReadTimeout);
                while (true)
                {
                    var header = await Guard(ReadExactlyAsync(stream, 7, readTimeout.Token), cancellationToken, "read");
                    var length = Word(header, 4);
                    if (Word(header, 2) != 0 || length < 2)
                        throw new IOException("Invalid Modbus TCP header in the response.");
                    var pdu = await Guard(ReadExactlyAsync(stream, length - 1, readTimeout.Token), cancellationToken, "read");
                    if (Word(header, 0) == transaction)
                        return pdu;
                    // An answer to an earlier, abandoned request: skip it.
                }
            }
            catch
            {
                // The stream may hold half a frame now: drop the connection so the caller reconnects.
                Disconnect();
                throw;
            }
        }
        finally
        {
            _lock.Release();
        }
    }

    private static async Task<T> Guard<T>(Task<T> task, CancellationToken callerToken, string what)
    {
        try
        {
            return await task;
        }
        catch (OperationCanceledException) when (!callerToken.IsCancellationRequested)
        {
            throw new TimeoutException($"The Modbus {what} operation timed out.");
        }
    }

    private static async Task Guard(Task task, CancellationToken callerToken, string what)
    {
        try
        {
            await task;
        }
        catch (OperationCanceledException) when (!callerToken.IsCancellationRequested)
        {
            throw new TimeoutException($"The Modbus {what} operation timed out.");
        }
    }

    private static async Task<byte[]> ReadExactlyAsync(NetworkStream stream, int count, CancellationToken cancellationToken)
    {
        var buffer = new byte[count];
        var read = 0;
        while (read < count)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(read), cancellationToken);
            if (n == 0)
                throw new IOException("The Modbus server closed the connection.");
            read += n;
        }
        return buffer;
    }
}
