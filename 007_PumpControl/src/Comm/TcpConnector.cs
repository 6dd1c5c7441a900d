/*
 * Runs one background loop that connects to the configured address, reads incoming blocks into a
 * shared buffer and raises DataReceived for each, then disposes the client and waits before
 * reconnecting until cancelled. Start creates the token source and launches the loop. Stop and
 * Restart cancel through that token. Send writes through whichever client the loop currently
 * holds. Connect, read and write failures are caught and returned as values rather than thrown.
 */
using System.Net.Sockets;

namespace PumpControl.Comm;

public class TcpConnector : DataConnector
{
    public override event DataReceivedEvent DataReceived;
    public override event ConnectedEvent Connected;
    public override event RawDataEvent RawData;

    private CancellationTokenSource _cts;
    private Task _connectorTask;
    /// <summary>
    /// Replaced by the loop on every connection attempt and read from other threads by SendAsync
    /// and IsConnected.
    /// </summary>
    private TcpClient _client;
    private readonly string _ip;
    private readonly int _port;
    private readonly int _receiveTimeoutSec;
    private bool _isStarted = false;
    protected override string LoggerPrefix => $"{_ip} @{_port} | ";

    public override string ConnectionInfo => $"{_ip}@{_port}";
    public override bool IsStarted
    {
        get => _isStarted;
        protected set => _isStarted = value;
    }

    public override bool IsConnected
    {
        // True only when Start has run and the current client reports a connected socket; the
        // setter ignores assignments.
        get => IsStarted && _client?.Connected == true;
        protected set { }
    }

    /// <summary>
    /// The same 1000-byte buffer is reused for every read, so the slice passed to DataReceived is
    /// overwritten by the next read and handlers must copy any data they keep.
    /// </summary>
    private Memory<byte> Buffer = new byte[1000];

    public TcpConnector(string IP, int port, int receiveTimeoutSec = 3)
    {
        _ip = IP;
        _port = port;
        _receiveTimeoutSec = receiveTimeoutSec;
    }

    public override void Start()
    {
        // Repeated Start calls do nothing until StopAsync clears IsStarted.
        if (IsStarted) return;

        IsStarted = true;
        _cts = new CancellationTokenSource();
        _connectorTask = Task.Run(() => Thread(_cts));
    }

    private async Task Thread(CancellationTokenSource token)
    {
        while (!token.IsCancellationRequested)
        {
            // Each pass builds a fresh client and disposes it before the next attempt.
            using (_client = new TcpClient())
            {
                var connectionStatus = await TryConnect(_client);

                if (connectionStatus)
                {
                    int numberOfBytesReceived = 0;
                    // Only -1, which TryReceive returns after an exception or a closed stream, leaves this loop to
                    // reconnect. A zero count pauses one second and reads again. For example, 12
                    // received bytes raise DataReceived with the first 12 bytes of Buffer.
                    while (numberOfBytesReceived != -1 && !token.IsCancellationRequested)
                    {
                        numberOfBytesReceived = await TryReceive(_client, token.Token);

                        if (numberOfBytesReceived > 0)
                            DataReceived?.Invoke(this, Buffer.Slice(0, numberOfBytesReceived));
                        else
                            await Helper.Delay(TimeSpan.FromSeconds(1), token.Token);
                    }
                }

                if (token.IsCancellationRequested)
                    break;

                // Waits the disconnected-check interval after a failed connect or a dropped link.
                await Helper.Delay(GetSleepInterval(), token.Token);
            }
        }

        System.Diagnostics.Debug.WriteLine(tf.StopTcpConnector());

    }
    private async Task<bool> TryConnect(TcpClient client)
    {
        try
        {
            // log :: 연결 시도
            logger.Info(LoggerPrefix + tf.TryTcpConnection());
            System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.TryTcpConnection());

            await client.ConnectAsync(_ip, _port);

            if (client.Connected)
            {
                Connected?.Invoke(this);
                logger.Info(LoggerPrefix + tf.TcpConnected());
                System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.TcpConnected());
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.TcpConnectionFail());
            }
            return client.Connected;
        }
        catch (Exception ex)
        {
            logger.Error(ex, LoggerPrefix + tf.TcpConnectionFail());
            System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.ErrorMessage() + ex.Message);
            return false;
        }
    }


    private async Task<int> TryReceive(TcpClient client, CancellationToken ct)
    {
        try
        {
            // Returns 0 rather than -1, so the read loop pauses and keeps this client instead of
            // reconnecting.
            if (client?.Connected != true)
            {
                return 0;
            }
            var stream = client.GetStream();
            // Seconds become milliseconds, so the default 3 gives 3000; zero or a negative value
            // leaves the timeout unchanged.
            using var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            if(_receiveTimeoutSec > 0) readCts.CancelAfter(_receiveTimeoutSec * 1000);
            var result = await stream.ReadAsync(Buffer, readCts.Token);

            return result == 0 ? -1 : result;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.ErrorMessage() + ex.Message);
            return -1;
        }
    }

    public override void Stop()
    {
        Task.Run(() => StopAsync());
    }

    public async Task StopAsync()
    {
        _cts?.Cancel();

        if (_connectorTask != null)
        {
            try { await _connectorTask; }
            catch (OperationCanceledException) { }
        }

        // IsStarted is cleared only after cancellation, so a Start made before this point does
        // nothing.
        IsStarted = false;
    }

    public override void Restart()
    {
        Task.Run(() => RestartAsync());
    }

    public async Task RestartAsync()
    {
        await StopAsync();
        Start();
    }

    public override void Send(byte[] data)
    {
        // The bool result is discarded, so callers that need the outcome must await SendAsync.
        _ = Task.Run(() => SendAsync(data));
    }
    public async Task<bool> SendAsync(byte[] data)
    {
        try
        {
            if (_client?.Connected != true)
            {
                return false;
            }
            var stream = _client.GetStream();
            await stream.WriteAsync(data, 0, data.Length);

            return true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(LoggerPrefix + tf.ErrorMessage() + ex.Message);
            return false;
        }
    }
}
