/*
 * Checks the two data streams of MultiPumpControl. The job stream is tested as an ASCII line
 * server, as a binary AccuFrac server and as a client dialing a local listener; the units stream
 * is tested on a base port plus one port per pump; a serial port that cannot open is tested too.
 * Started applies the job and units settings, starts a program with pumps in groups A and B, gives
 * the first pump a UID, then starts it. Connect retries until the stream's listener is up.
 */
using System.Net;
using System.Net.Sockets;
using PumpControl;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Models.DataStreamSettings;

namespace PumpControl.Tests.Services
{
    [Collection("Core")]
    public class DataStreamTests : IDisposable
    {
        private readonly ServicesSetup setup = new ServicesSetup();
        private MultiPumpControl mpc;

        public void Dispose()
        {
            mpc?.Stop();
            setup.Dispose();
        }

        /// <summary>
        /// job changes DataStreamSettings and units changes DataStream2Settings; either may be
        /// null.
        /// </summary>
        private MultiPumpControl Started(Action<DataStreamSettings> job = null, Action<DataStreamSettings> units = null)
        {
            mpc = setup.StartWithPump(s =>
            {
                job?.Invoke(s.DataStreamSettings);
                units?.Invoke(s.DataStream2Settings);
            }, "A", "B");
            mpc.Devices[0].DeviceData.UnitUID = "UID-7";
            mpc.Start();
            return mpc;
        }

        private static async Task<TcpClient> Connect(int port)
        {
            // Each try gets a fresh TcpClient because a failed one is disposed; after 41 attempts,
            // 50 ms apart, the SocketException propagates.
            for (int i = 0; ; i++)
            {
                var client = new TcpClient();
                try
                {
                    await client.ConnectAsync(IPAddress.Loopback, port);
                    // A read that stalls for 3 seconds fails instead of hanging the test.
                    client.ReceiveTimeout = 3000;
                    return client;
                }
                catch (SocketException) when (i < 40)
                {
                    client.Dispose();
                    await Task.Delay(50);
                }
            }
        }

        // A free port whose next one, where the first pump listens, is free too: the system hands
        // the port after each free one it gives out to outgoing connections, so it may be taken.
        private static int FreePortAndNext()
        {
            while (true)
            {
                int port = CoreSetup.FreePort();
                // Binding and releasing port + 1 shows it is free at that moment; otherwise
                // another port is drawn.
                try { var next = new TcpListener(IPAddress.Any, port + 1); next.Start(); next.Stop(); return port; }
                catch (SocketException) { }
            }
        }

        /// <summary>
        /// Returns the next line; with the ReceiveTimeout set in Connect, a silent stream throws
        /// after 3 seconds.
        /// </summary>
        private static string ReadLine(TcpClient client) => new StreamReader(client.GetStream()).ReadLine();

        [Fact]
        public async Task JobStream_TcpServer_SendsTheCombinedDataAsAscii()
        {
            int port = CoreSetup.FreePort();
            Started(s => { s.Port = port; s.TcpIpIsEnabled = true; });

            using var client = await Connect(port);
            string[] fields = null;

            // Lines are read until the second field shows 5000; each line has 21 comma-separated
            // fields.
            await CoreSetup.Until(() => (fields = ReadLine(client).Split(','))[1] == "5000"); // once the pump is read
            Assert.Equal(21, fields.Length);
        }

        [Fact]
        public async Task JobStream_AccuFrac_SendsBinaryFloatsPerPump()
        {
            int port = CoreSetup.FreePort();
            Started(s => { s.Port = port; s.OutputFormat = OutputFormats.AccuFrac; s.TcpIpIsEnabled = true; });

            using var client = await Connect(port);
            // One frame holds 1 + 24 * 3 = 73 floats of 4 bytes, 292 bytes in all.
            var frame = new byte[(1 + 24 * 3) * 4];

            // Combined total, then suction, discharge and rate of each unit.
            await CoreSetup.Until(() => { client.GetStream().ReadExactly(frame); return BitConverter.ToSingle(frame, 2 * 4) == 5000f; });
            // The first float, the combined total, is expected to be 150.5.
            Assert.Equal(150.5f, BitConverter.ToSingle(frame, 0));
        }

        [Fact]
        public async Task JobStream_TcpClient_ConnectsAndSends()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // before the stream is set to dial it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Started(s => { s.TcpMode = TcpModes.client; s.IP = "127.0.0.1"; s.Port = port; s.TcpIpIsEnabled = true; });

                // Waits at most five seconds for the stream to connect.
                using var client = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
                client.ReceiveTimeout = 3000;

                Assert.Equal(21, ReadLine(client).Split(',').Length);
            }
            finally
            {
                // Stopped in finally so the listener is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public async Task UnitsStream_AllPumpsOnThePort_AndEachPumpOnItsOwn()
        {
            // The units stream serves all pumps on port and the first pump on port + 1, so both
            // ports must be free.
            int port = FreePortAndNext();
            Started(units: s => { s.Port = port; s.TcpIpIsEnabled = true; });

            using var all = await Connect(port);
            using var pump1 = await Connect(port + 1);
            string line = ReadLine(pump1);

            // Both the per-pump port and the all-pumps port must carry the first pump's UID and
            // label.
            Assert.Contains(",UID-7,Pump 1,", line);
            Assert.Contains(",UID-7,Pump 1,", ReadLine(all));
            Assert.Contains("UnitUID", mpc.DataStream2.GetUnitsChannelList(UnitChannelLists[0]));

            // With pump 2's comm type set to None, its GetDataStringInteliV0 line must keep the
            // same field count as pump 1's.
            mpc.Devices[1].DeviceSettings.CommType = DeviceSettings.CommTypes.None;
            Assert.Equal(mpc.DataStream2.GetDataStringInteliV0(0).Split(',').Length, mpc.DataStream2.GetDataStringInteliV0(1).Split(',').Length);
        }

        [Fact]
        public async Task Serial_PortThatCannotOpen_ShowsTheError()
        {
            // A device path that does not exist makes the open fail; the test waits for a
            // diagnostic message from the job stream.
            Started(s => { s.SerialPort = "/dev/no-such-port"; s.SerialIsEnabled = true; });

            await CoreSetup.Until(() => mpc.DiagnosticMessages.GetMessages("en").Any(m => m.Source == DiagMessageModel.MessageSources.DataStream_Jobs));
        }
    }
}
