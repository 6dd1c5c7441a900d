// Stand-in for a pump controller (a device, not rebuilt): a Modbus TCP server on 127.0.0.1 holding a register
// table (holding and input registers, coils, discrete inputs) loaded from a text file. It answers function codes
// 01, 02, 03, 04, 05, 06 and 16, applies the writes it gets to the table and logs each of them. It is what the
// program's Modbus links (ModbusTCPSimulator/SolnoNorTCP, DragonModbusTCP, extension devices) talk to.
// Port 0 takes a free port. No device behaviour beyond the table: values change only by writes or by SetXxx.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace ModbusPumpController
{
    public sealed class PumpController : IDisposable
    {
        private readonly object _tableLock = new();
        private readonly ConcurrentDictionary<TcpClient, byte> _clients = new();
        private TcpListener _listener;
        private CancellationTokenSource _cts;

        public ushort[] HoldingRegisters { get; } = new ushort[65536];
        public ushort[] InputRegisters { get; } = new ushort[65536];
        public bool[] Coils { get; } = new bool[65536];
        public bool[] DiscreteInputs { get; } = new bool[65536];

        /// <summary>Every write received, as "FC06 holding 3 = 1" etc., in order.</summary>
        public ConcurrentQueue<string> WriteLog { get; } = new();
        public event Action<string> Written;

        public int Port { get; private set; }
        public int ClientCount => _clients.Count;

        /// <summary>Fills the table from a file: one entry a line, "table address value [value...]".
        /// table: holding | input | coil | discrete. value: an integer (-32768..65535), f:1.5 (float, high word first),
        /// fl:1.5 (float, low word first), t:TEXT (one character a register) or b:TEXT (two ASCII characters a register,
        /// first in the high byte). A # starts a comment.</summary>
        public static PumpController FromFile(string path)
        {
            var controller = new PumpController();
            controller.Load(path);
            return controller;
        }

        public void Load(string path)
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3) throw new FormatException($"Bad table line: {line}");
                var address = int.Parse(parts[1], CultureInfo.InvariantCulture);
                var values = parts[2].StartsWith("t:") || parts[2].StartsWith("b:") ? new[] { parts[2] } : parts[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                foreach (var value in values)
                {
                    switch (parts[0])
                    {
                        case "holding": address = SetWords(HoldingRegisters, address, value); break;
                        case "input": address = SetWords(InputRegisters, address, value); break;
                        case "coil": Coils[address++] = int.Parse(value) != 0; break;
                        case "discrete": DiscreteInputs[address++] = int.Parse(value) != 0; break;
                        default: throw new FormatException($"Unknown table '{parts[0]}' in: {line}");
                    }
                }
            }
        }

        private int SetWords(ushort[] table, int address, string value)
        {
            lock (_tableLock)
            {
                if (value.StartsWith("f:") || value.StartsWith("fl:"))
                {
                    var bits = BitConverter.SingleToUInt32Bits(float.Parse(value[(value.IndexOf(':') + 1)..], CultureInfo.InvariantCulture));
                    var high = (ushort)(bits >> 16);
                    var low = (ushort)bits;
                    table[address] = value.StartsWith("f:") ? high : low;
                    table[address + 1] = value.StartsWith("f:") ? low : high;
                    return address + 2;
                }
                if (value.StartsWith("t:"))
                {
                    foreach (var c in value[2..]) table[address++] = c;
                    return address;
                }
                if (value.StartsWith("b:"))
                {
                    var text = value[2..];
                    for (var i = 0; i < text.Length; i += 2)
                        table[address++] = (ushort)((text[i] << 8) | (i + 1 < text.Length ? text[i + 1] : 0));
                    return address;
                }
                table[address] = unchecked((ushort)int.Parse(value, CultureInfo.InvariantCulture));
                return address + 1;
            }
        }

        /// <summary>Sets holding registers like a table line does, e.g. SetHolding(101, "f:1500").</summary>
        public void SetHolding(int address, params string[] values)
        {
            foreach (var value in values) address = SetWords(HoldingRegisters, address, value);
        }

        public void SetInput(int address, params string[] values)
        {
            foreach (var value in values) address = SetWords(InputRegisters, address, value);
        }

        public void Start(int port = 0)
        {
            _cts = new CancellationTokenSource();
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync(_listener, _cts.Token);
        }

        /// <summary>The device goes away: stops listening and drops every connection.</summary>
        public void Stop()
        {
            _cts?.Cancel();
            _listener?.Stop();
            foreach (var client in _clients.Keys) client.Dispose();
            _clients.Clear();
        }

        public void Dispose() => Stop();

        private async Task AcceptAsync(TcpListener listener, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(token);
                    client.NoDelay = true;
                    _clients[client] = 0;
                    _ = ServeAsync(client, token);
                }
            }
            catch (Exception) when (token.IsCancellationRequested) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        private async Task ServeAsync(TcpClient client, CancellationToken token)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[7];
                while (!token.IsCancellationRequested)
                {
                    await stream.ReadExactlyAsync(header, token);
                    var length = (header[4] << 8) | header[5];
                    if (length < 2 || length > 260) break;
                    var pdu = new byte[length - 1];
                    await stream.ReadExactlyAsync(pdu, token);
                    var answer = Handle(pdu);
                    var frame = new byte[7 + answer.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((answer.Length + 1) >> 8);
                    frame[5] = (byte)(answer.Length + 1);
                    frame[6] = header[6];
                    answer.CopyTo(frame, 7);
                    await stream.WriteAsync(frame, token);
                }
            }
            catch (Exception) { }
            finally
            {
                _clients.TryRemove(client, out _);
                client.Dispose();
            }
        }

        private static int Word(byte[] b, int i) => (b[i] << 8) | b[i + 1];

        private byte[] Handle(byte[] pdu)
        {
            var fc = pdu[0];
            // A PDU shorter than five bytes gets exception 3 (illegal data value) here even when
            // its function code is not one this stub serves; the Modbus standard has a server
            // check the function code first, so such a request would get exception 1 (illegal
            // function) instead.
            if (pdu.Length < 5) return Error(fc, 3);
            var address = Word(pdu, 1);
            var quantity = Word(pdu, 3);
            lock (_tableLock)
            {
                switch (fc)
                {
                    case 1:
                    case 2:
                        if (quantity < 1 || quantity > 2000) return Error(fc, 3);
                        if (address + quantity > 65536) return Error(fc, 2);
                        var bits = fc == 1 ? Coils : DiscreteInputs;
                        var bytes = new byte[2 + (quantity + 7) / 8];
                        bytes[0] = fc;
                        bytes[1] = (byte)(bytes.Length - 2);
                        for (var i = 0; i < quantity; i++)
                            if (bits[address + i]) bytes[2 + i / 8] |= (byte)(1 << (i % 8));
                        return bytes;
                    case 3:
                    case 4:
                        if (quantity < 1 || quantity > 125) return Error(fc, 3);
                        if (address + quantity > 65536) return Error(fc, 2);
                        var words = fc == 3 ? HoldingRegisters : InputRegisters;
                        var data = new byte[2 + quantity * 2];
                        data[0] = fc;
                        data[1] = (byte)(quantity * 2);
                        for (var i = 0; i < quantity; i++)
                        {
                            data[2 + i * 2] = (byte)(words[address + i] >> 8);
                            data[3 + i * 2] = (byte)words[address + i];
                        }
                        return data;
                    case 5:
                        if (quantity != 0xFF00 && quantity != 0) return Error(fc, 3);
                        Coils[address] = quantity == 0xFF00;
                        Log($"FC05 coil {address} = {(Coils[address] ? 1 : 0)}");
                        return pdu[..5];
                    case 6:
                        HoldingRegisters[address] = (ushort)quantity;
                        Log($"FC06 holding {address} = {quantity}");
                        return pdu[..5];
                    case 16:
                        if (quantity < 1 || quantity > 123 || pdu.Length < 6 + quantity * 2 || pdu[5] != quantity * 2) return Error(fc, 3);
                        if (address + quantity > 65536) return Error(fc, 2);
                        var written = new ushort[quantity];
                        for (var i = 0; i < quantity; i++)
                            HoldingRegisters[address + i] = written[i] = (ushort)Word(pdu, 6 + i * 2);
                        Log($"FC16 holding {address} = {string.Join(" ", written)}");
                        return pdu[..5];
                    default:
                        return Error(fc, 1);
                }
            }
        }

        private static byte[] Error(byte fc, byte code) => new[] { (byte)(fc | 0x80), code };

        private void Log(string entry)
        {
            WriteLog.Enqueue(entry);
            Written?.Invoke(entry);
        }
    }
}
