/*
 * These tests drive the telnorel listener and its HTTP client against an in-process MELVARIA pump
 * stub named PUMP_A. Setup has an order: the stub starts first so its port can go into the
 * settings file, then the listener reads that folder and starts, and only then does the stub learn
 * the listener's address. Each test first registers the stub through RegisteredPump and then
 * pushes data, reads or writes settings, or sends commands, checking the result on both the
 * listener side and the stub side. Teardown stops the listener, disposes the stub and deletes the
 * folder.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using MelvariaPumpStub;
using telnorel;
using telnorel.dto;
using telnorel.dto.commands;
using Xunit;
using static TelnoRel.MelvariaApi;

namespace PumpControl.Tests.Telnorel
{
    /// <summary>
    /// The telnorel listener and HTTP client against the MELVARIA pump stand-in, both on 127.0.0.1 on free ports
    /// (the listener's port 0 and the pump's port come from MelvariaSettings.json in a temp settings folder).
    /// </summary>
    public class TelnoRelTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// settings folder and its own listener and stub.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("telnorel").FullName;
        private PumpController device;
        private telnorel.TelnoRel telnoRel;

        public async Task InitializeAsync()
        {
            device = await PumpController.StartAsync("PUMP_A", null);
            // A ListenPort of 0 lets the listener pick a free port. PumpPort is the port the
            // listener's client uses to reach the stub.
            File.WriteAllText(Path.Combine(folder, "MelvariaSettings.json"), JsonSerializer.Serialize(new MelvariaSettings { ListenPort = 0, PumpPort = device.Port }));
            telnoRel = new telnorel.TelnoRel(folder);
            Assert.True(await telnoRel.StartAsync());
            // This is set after StartAsync because the real ListenPort is known only then. Without
            // it, the stub's pushes and registration would have no address to go to.
            device.ListenerAddress = $"http://127.0.0.1:{telnoRel.ListenPort}/";
        }

        public async Task DisposeAsync()
        {
            // The listener is stopped before the stub is disposed. The folder is deleted
            // recursively last, once nothing reads MelvariaSettings.json any more.
            await telnoRel.StopAsync();
            await device.DisposeAsync();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Registration makes the listener create the MelvariaPump. HmiSettings can still be null
        /// just after registration, so this polls with Until before tests read it.
        /// </summary>
        private async Task<MelvariaPump> RegisteredPump()
        {
            Assert.True(await device.RegisterAsync());
            var pump = telnoRel.GetPumpByName("PUMP_A");
            await PumpControl.Tests.Core.CoreSetup.Until(() => pump.HmiSettings != null);
            return pump;
        }

        [Fact]
        public async Task Listener_RegistersPumpAndTakesItsPushes()
        {
            MelvariaPump added = null;
            // The handler keeps the pump passed to the event, so the test can check it is the same
            // object that GetPumpByName returned.
            telnoRel.NewPumpAdded += (s, p) => added = p;

            Assert.True(await device.PingAsync());
            var pump = await RegisteredPump();
            Assert.True(await device.SendReadingsAsync());
            Assert.True(await device.SendDm1Async());
            // One error entry is queued so the next push carries exactly one, which Assert.Single
            // checks below.
            device.Errors.Add(new System.Text.Json.Nodes.JsonObject { ["code"] = 7 });
            Assert.True(await device.SendErrorsAsync());

            Assert.Same(pump, added);
            Assert.Same(pump, telnoRel.GetPumpByIp("127.0.0.1"));
            Assert.True(telnoRel.IsPumpConnected("PUMP_A"));
            Assert.Equal(9, pump.HmiSettings.Powertrains[0].Transmission.MaxGearInt);
            Assert.True(pump.GetSensorValue("POWERTRAIN1.ENGINE_RPM", out double rpm));
            Assert.Equal(700, rpm);
            Assert.True(pump.GetSensorValues("AI_DISCHARGE_PRESS", out double raw, out double pressure));
            // The pump reports both the raw reading and the converted one for the same sensor,
            // 12000 and 7500 here.
            Assert.Equal((12000, 7500), (raw, pressure));
            Assert.Equal(100, Assert.Single(pump.Dm1Messages.Faults).Spn);
            Assert.Single(pump.StwErrors.Errors);
        }

        [Fact]
        public async Task ReadSettings_FillsPumpSettings()
        {
            var pump = await RegisteredPump();

            Assert.True(await pump.ReadSettings());

            Assert.Equal(new[] { "lubePressWarning", "suctionPressureWarning" }, pump.Settings.AlarmConstraints.Select(c => c.Name));
            Assert.Equal(new[] { "SUCTION PRESS", "DISCHARGE PRESS", "SPARE 1", "SPARE 2", "SPARE 3", "SPARE 4" }, pump.Settings.AnalogSensorConfig.Select(c => c.Description));
            Assert.Equal(5, pump.Settings.PumpParameters.Cylinders);
            Assert.Equal(5000, pump.Settings.LubeSystem.CycleDuration);
            Assert.Equal(20, pump.Settings.PwmFanControl.MinOutput);
            Assert.Equal(24, pump.Settings.VoltageFanControl.MaxOutput);
        }

        [Fact]
        public async Task WriteSettings_AsTheSettingsWindowDoes_PumpKeepsThem()
        {
            var pump = await RegisteredPump();
            await pump.ReadSettings();
            var s = pump.Settings;
            s.PumpParameters.Cylinders = 3;
            s.AlarmConstraints[0].MinReading = 45;
            s.SensorConfig[1].SensMax = 20000;
            s.LubeSystem.CycleDurationSec = 8;
            s.PwmFanControl.MinOutput = 35;

            // The five writes are awaited one after another, in this order. Item1 of each tuple is
            // the success flag and Item2 is the response.
            var results = new[]
            {
                (await pump.HttpClient.PutCommand<SetPumpParameters, CommandResponse>(new MelvariaCommand<SetPumpParameters>(new SetPumpParameters(s.PumpParameters), true))).Item1,
                (await pump.HttpClient.PutCommand<SetAlarmConstraint, CommandResponse>(new MelvariaCommand<SetAlarmConstraint>(new SetAlarmConstraint(s.AlarmConstraints[0]), true))).Item1,
                (await pump.HttpClient.PutCommand<SetSensorConfig, CommandResponse>(new MelvariaCommand<SetSensorConfig>(new SetSensorConfig(s.SensorConfig[1]), true))).Item1,
                (await pump.HttpClient.PutCommand<SetGreaserSettings, CommandResponse>(new MelvariaCommand<SetGreaserSettings>(new SetGreaserSettings(s.LubeSystem), true))).Item1,
                (await pump.HttpClient.PutCommand<SetFanSettings, CommandResponse>(new MelvariaCommand<SetFanSettings>(new SetFanSettings(s.PwmFanControl), true))).Item1,
            };
            Assert.All(results, Assert.True);

            // A second read shows the stub kept the values. CycleDurationSec 8 comes back as
            // CycleDuration 8000, so the value is stored in milliseconds.
            await pump.ReadSettings();
            Assert.Equal(3, pump.Settings.PumpParameters.Cylinders);
            Assert.Equal(45, pump.Settings.AlarmConstraints[0].MinReading);
            Assert.Equal(20000, pump.Settings.SensorConfig[1].SensMax);
            Assert.Equal(8000, pump.Settings.LubeSystem.CycleDuration);
            Assert.Equal(35, pump.Settings.PwmFanControl.MinOutput);
        }

        [Fact]
        public async Task ControlCommand_IsConfirmedAndReachesPump()
        {
            var pump = await RegisteredPump();

            var (ok, response) = await pump.HttpClient.PutControlCommand(new MelvariaCommand<SetGear>(new SetGear(4), true));

            Assert.True(ok);
            Assert.Equal("RECEIVED_OK", response.CommandExecutionStatus.Value);
            // The stub records the gear request in its samples, which shows the command reached
            // the pump and not only the listener.
            Assert.Equal(4, device.Samples["POWERTRAIN1.TRANS_GEAR_CONTROL_REQUEST"]);
        }

        [Fact]
        public async Task ConfirmDM_ClearsThePumpsActiveTroubleCodes()
        {
            await RegisteredPump();
            var confirm = new ConfirmDM(2000, "PUMP_A");
            // Load is called before SendMessage in both cases. A pump name the listener never
            // registered makes SendMessage return false.
            confirm.Load();

            Assert.True(confirm.SendMessage());
            Assert.Empty(device.Faults);

            var unknown = new ConfirmDM(2000, "NO_SUCH_PUMP");
            unknown.Load();
            Assert.False(unknown.SendMessage());
        }

        [Fact]
        public async Task Listener_RefusesEmptyBodyAndIgnoresUnregisteredPumps()
        {
            using var http = new HttpClient { BaseAddress = new Uri(device.ListenerAddress) };
            // The pump-name segment of the path is empty and the body is JSON null. The listener
            // answers this with 400.
            var empty = await http.PutAsync("MELVARIA_RESTful_DA/configuration/runtime/registration//request/", new StringContent("null", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

            // The stub never registered, so its readings push must not create a pump or mark it
            // connected.
            Assert.True(await device.SendReadingsAsync());
            Assert.Empty(telnoRel.Pumps);
            Assert.False(telnoRel.IsPumpConnected("PUMP_A"));
        }

        /// <summary>
        /// The stub does not know this command name, so it answers with REJECTED and
        /// PutControlCommand reports false.
        /// </summary>
        private class NoSuchCommand() : ControlCommandBase("NO_SUCH_COMMAND");

        [Fact]
        public async Task ControlCommand_RejectedOrPumpGone_IsNotConfirmed()
        {
            var pump = await RegisteredPump();

            var (ok, response) = await pump.HttpClient.PutControlCommand(new MelvariaCommand<NoSuchCommand>(new NoSuchCommand(), true));
            Assert.False(ok);
            Assert.Equal("REJECTED", response.CommandExecutionStatus.Value);

            // The pump is built directly with PumpPort 1, where the test expects no pump to
            // answer. Reads and commands then return false instead of throwing.
            var gone = new MelvariaPump("PUMP_C", "127.0.0.1", new telnorel.TelnoRel(folder) { PumpPort = 1 });
            Assert.False(await gone.ReadConfiguration());
            Assert.False((await gone.HttpClient.PutControlCommand(new MelvariaCommand<SetGear>(new SetGear(1), true))).Item1);
        }
    }
}
