/*
 * Exercises the HTTP API that MultiPumpControl starts. Start picks a free port, connects pump 0
 * with a known unit UID and discharge pressure, and then starts the program. Post retries while
 * the server is not yet listening, and the tests check the full and short readings replies and
 * that out-of-range unit numbers get 400.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using PumpControl;
using PumpControl.Tests.Core;
using Xunit;

namespace PumpControl.Tests.Services
{
    /// <summary>
    /// The HTTP API as MultiPumpControl starts it on ApiServicePort; the tests reach it on 127.0.0.1.
    /// </summary>
    [Collection("Core")]
    public class ApiServiceTests : IDisposable
    {
        private readonly ServicesSetup setup = new ServicesSetup();
        private readonly HttpClient http = new HttpClient();
        private MultiPumpControl mpc;

        /// <summary>
        /// Stops the program, if a test started one, before releasing the HTTP client and the
        /// setup.
        /// </summary>
        public void Dispose()
        {
            mpc?.Stop();
            http.Dispose();
            setup.Dispose();
        }

        private async Task<HttpResponseMessage> Post(string path, object body)
        {
            // Retries connection failures 60 times, 50 ms apart (about three seconds), while the
            // API starts; the 61st failure propagates.
            for (int i = 0; ; i++)
            {
                try
                {
                    return await http.PostAsJsonAsync($"http://127.0.0.1:{setup.AppSettings.ApiServicePort}{path}", body);
                }
                catch (HttpRequestException) when (i < 60)
                {
                    await Task.Delay(50);
                }
            }
        }

        private void Start()
        {
            // The port is set before setup.Start so that the API binds to it.
            setup.AppSettings.ApiServicePort = CoreSetup.FreePort();
            mpc = setup.Start();
            var pump = CoreSetup.Connected(mpc, 0);
            // These are the known values the readings test looks for in the reply.
            pump.DeviceData.UnitUID = "UID-1";
            pump.DeviceData.PumpDischargePressure.Value = 321;
            mpc.Start();
        }

        [Fact]
        public async Task Readings_AnswerWithTheUnitsReadings()
        {
            Start();
            // The sample is found by the channel's Id, not by its position in the array.
            string pressureId = mpc.Devices[0].DeviceData.PumpDischargePressure.Id;

            // UnitNr is 1-based: 1 reaches Devices[0], where the values were set.
            var response = await Post("/readings", new { Unit = "Pump", UnitNr = 1 });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
            Assert.Equal("UID-1", json.GetProperty("unitUId").GetString());
            Assert.Equal("Pump", json.GetProperty("unit").GetString());
            var sample = json.GetProperty("samples").EnumerateArray().First(s => s.GetProperty("id").GetString() == pressureId);
            Assert.Equal(321, sample.GetProperty("value").GetDouble());
            Assert.True(sample.TryGetProperty("name", out _));

            var shortResponse = await Post("/readingsShort", new { Unit = "Pump", UnitNr = 1 });
            var shortSample = JsonDocument.Parse(await shortResponse.Content.ReadAsStringAsync()).RootElement.GetProperty("samples")
                .EnumerateArray().First(s => s.GetProperty("id").GetString() == pressureId);
            Assert.Equal(321, shortSample.GetProperty("value").GetDouble());
            // The short form keeps id and value but drops name.
            Assert.False(shortSample.TryGetProperty("name", out _));
        }

        [Fact]
        public async Task Readings_UnitNumberOutOfRange_400()
        {
            Start();

            // A Pump number of 31 and a BoostPump number of 0 must both be refused with 400.
            var pump = await Post("/readings", new { Unit = "Pump", UnitNr = 31 });
            var boostPump = await Post("/readingsShort", new { Unit = "BoostPump", UnitNr = 0 });

            Assert.Equal(HttpStatusCode.BadRequest, pump.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, boostPump.StatusCode);
        }
    }
}
