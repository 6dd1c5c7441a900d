/*
 * Runs ProtocolController end to end on loopback, with a fresh server and client on a free port
 * for each test and a server stop plus dispose afterwards. The tests add units by name and then
 * check lookup by name and by address key, the PumpIsAdded and AnyPumpDataReceived events, repeat
 * adds, removal, adding with the client stopped, and when StopServerAsync reports that the server
 * ended. Live data is polled from SinglePumpController.GetLatestData until a predicate matches.
 */
using PrimeWrapper;
using Xunit;

namespace PumpControl.Tests.Prime
{
    /// <summary>
    /// Runs the wrapper against the unit-server stand-in on a free loopback port, as 007 joins it:
    /// the server and client are started, then units are added off the calling thread.
    /// </summary>
    public class ProtocolControllerTests : IAsyncLifetime
    {
        /// <summary>
        /// Created anew in InitializeAsync for each test and disposed in DisposeAsync.
        /// </summary>
        private ProtocolController controller;

        public async Task InitializeAsync()
        {
            int port = PumpControl.Tests.Core.CoreSetup.FreePort();
            controller = new ProtocolController("127.0.0.1", port, $"{{\"Address\":\"127.0.0.1\",\"Port\":{port}}}");
            // The server is started before the client, and both results are asserted so that a
            // failed start fails setup instead of a later step.
            Assert.True(await controller.StartServerAsync());
            Assert.True(await controller.StartClientAsync());
        }

        public async Task DisposeAsync()
        {
            await controller.StopServerAsync();
            controller.Dispose();
        }

        /// <summary>
        /// Returns the name the controller answers with, or "failed" as AddingWithoutClientFails
        /// expects.
        /// </summary>
        private Task<string> AddPump(string name) => Task.Run(() => controller.AddDeviceToServerAsync(name, "127.0.0.1"));

        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), and returns the first non-null
        /// snapshot that passes until; otherwise it throws TimeoutException.
        /// </summary>
        private static async Task<EquipmentData> WaitForData(SinglePumpController pump, Func<EquipmentData, bool> until)
        {
            for (int i = 0; i < 50; i++)
            {
                var data = pump.GetLatestData();
                if (data != null && until(data)) return data;
                await Task.Delay(100);
            }
            throw new TimeoutException("no matching live data");
        }

        [Fact]
        public async Task UnitsAreAddedLookedUpAndRemoved()
        {
            string added = null;
            // The handler records the name so the test can see that the event fired during the
            // add.
            controller.PumpIsAdded += (_, name) => added = name;

            Assert.Equal("Pump1", await AddPump("Pump1"));
            Assert.Equal("Pump1", added);
            var pump = controller.GetSinglePumpControllerByName("Pump1");
            Assert.True(pump.IsConnected);
            // The address-keyed lookup must return the same instance as the lookup by name.
            Assert.Same(pump, controller.GetSinglePumpController("127.0.0.1:8"));
            Assert.True(controller.IsDeviceConnected("Pump1"));
            // Adding an existing name again returns the name but creates no second unit, so the
            // count stays 1.
            Assert.Equal("Pump1", await AddPump("Pump1"));
            Assert.Equal(1, controller.ConnectedPumpCount);

            Assert.True(await controller.RemoveDeviceFromServerAsync("Pump1"));
            Assert.Null(controller.GetSinglePumpControllerByName("Pump1"));
            // Removing a name that is already gone returns false.
            Assert.False(await controller.RemoveDeviceFromServerAsync("Pump1"));
        }

        [Fact]
        public async Task AddingWithoutClientFails()
        {
            // With the client stopped, adding must answer "failed" and leave no connected units.
            await controller.StopClientAsync();
            Assert.Equal("failed", await AddPump("Pump1"));
            Assert.Equal(0, controller.ConnectedPumpCount);
        }

        [Fact]
        public async Task ServerStop_ReportedOnlyWhenTheServerEnds()
        {
            int port = PumpControl.Tests.Core.CoreSetup.FreePort();
            using var other = new ProtocolController("127.0.0.1", port, $"{{\"Address\":\"127.0.0.1\",\"Port\":{port}}}");
            Assert.True(await other.StartServerAsync());

            // With no client connected the unit server keeps running.
            Assert.False(await other.StopServerAsync());
            // A false result means the server was not ended, and IsServerStarted confirms it.
            Assert.True(other.IsServerStarted);

            Assert.True(await other.StartClientAsync());
            // Once a client has been started, stopping returns true and the server is reported as
            // stopped.
            Assert.True(await other.StopServerAsync());
            Assert.False(other.IsServerStarted);
        }

        [Fact]
        public async Task LiveDataReachesEquipmentData()
        {
            var anyData = new TaskCompletionSource<EquipmentData>();
            // TrySetResult keeps only the first event, so later data arriving on this handler does
            // not throw.
            controller.AnyPumpDataReceived += (_, d) => anyData.TrySetResult(d);
            await AddPump("Pump2");
            var pump = controller.GetSinglePumpControllerByName("Pump2");

            // Waits for the first snapshot that carries the engine sensor, because earlier
            // snapshots may lack it.
            var data = await WaitForData(pump, d => d.HasSensor("Diagnostics rssEngine"));
            Assert.Equal("Pump2", data.Device);
            Assert.Equal(0f, data.GetSensorValue<float>("Diagnostics rssEngine"));
            Assert.Equal("rpm", data.GetSensorUnit("Diagnostics rssEngine"));
            // WaitAsync limits the wait for the controller-wide event to five seconds.
            Assert.Equal("Pump2", (await anyData.Task.WaitAsync(TimeSpan.FromSeconds(5))).Device);
        }
    }
}
