// Stand-in for a MELVARIA pump controller (a device, not rebuilt). On its loopback address (127.0.0.1 unless
// given another, e.g. 127.0.0.2, so that several stand-ins are told apart like pumps) it answers the calls of
// telnorel's MelvariaHttpClient: GET /etc/sensorMetadata.json, GET /etc/hmiSettings.config and
// PUT /control/command. It keeps the settings and control values it is sent and confirms each command
// (REQUEST_COMMAND_STATUS). Like a pump it pushes to the program's listener: registration, readings (its
// samples), DM1 faults and STW errors, from the same address. Port 0 takes a free port; the program reaches
// it on the sender's address and the PumpPort of MelvariaSettings.json.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace MelvariaPumpStub
{
    public sealed class PumpController : IAsyncDisposable
    {
        private const string Da = "MELVARIA_RESTful_DA";
        private readonly WebApplication _app;
        private readonly HttpClient _push;
        private readonly Dictionary<int, string> _statuses = [];

        private PumpController(WebApplication app, string name, string listenerAddress, string address, IPAddress ip)
        {
            _app = app;
            Name = name;
            ListenerAddress = listenerAddress;
            Address = address;
            // Pushes leave from the pump's own address, which the listener tells the pumps apart by.
            _push = new HttpClient(new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    try
                    {
                        socket.Bind(new IPEndPoint(ip, 0));
                        await socket.ConnectAsync(context.DnsEndPoint, token);
                        return new System.Net.Sockets.NetworkStream(socket, true);
                    }
                    catch { socket.Dispose(); throw; }
                },
            }) { Timeout = TimeSpan.FromSeconds(3) };
        }

        public string Name { get; }
        /// <summary>The program's listener, e.g. http://127.0.0.1:8080/ (the pump pushes to it).</summary>
        public string ListenerAddress { get; set; }
        public string Address { get; }
        public int Port => new Uri(Address).Port;

        /// <summary>sensorMetadata, hmiSettings, alarmConfig, configs, pumpParameters and components (by name), as the pump keeps them.</summary>
        public JsonObject Settings { get; } = JsonNode.Parse(Seed).AsObject();

        /// <summary>Sensor name to raw value, pushed as readings. SET_CONTROL_VARIABLE writes "powertrainId.variableId".</summary>
        public Dictionary<string, double> Samples { get; } = new()
        {
            ["POWERTRAIN1.ENGINE_RPM"] = 700, ["POWERTRAIN1.TRANS_CURRENT_GEAR"] = 0, ["POWERTRAIN1.PUMP_FLOW_RATE"] = 0,
            ["POWERTRAIN1.PUMP_FLOW_TOTAL"] = 125.5, ["POWERTRAIN1.PRESSURE_TRIP_SET_POINT"] = 10000, ["ENGINE_HOURS"] = 1234,
            ["AI_1_RAW"] = 7200, ["SUCTION_PRESSURE_SENSOR"] = 60, ["AI_2_RAW"] = 12000, ["DISCHARGE_PRESS_SENSOR"] = 7500,
        };

        /// <summary>Active DM1 faults (CLEAR_ACTIVE_TROUBLE_CODES empties it) and STW errors.</summary>
        public List<JsonObject> Faults { get; } = [new JsonObject { ["spn"] = 100, ["fmi"] = 1, ["oc"] = 1, ["severity"] = 2, ["faultType"] = 0, ["alarmKey"] = "" }];
        public List<JsonObject> Errors { get; } = [];

        /// <summary>Every command received, in order.</summary>
        public List<JsonObject> Commands { get; } = [];

        public static async Task<PumpController> StartAsync(string name, string listenerAddress, int port = 0, IPAddress ip = null)
        {
            ip ??= IPAddress.Loopback;
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(ip, port));
            var app = builder.Build();
            PumpController pump = null;
            app.MapGet("/etc/sensorMetadata.json", () => pump.Json(() => pump.Settings["sensorMetadata"]));
            app.MapGet("/etc/hmiSettings.config", () => pump.Json(() => new JsonObject { ["hmiSettings"] = pump.Settings["hmiSettings"].DeepClone() }));
            app.MapPut("/control/command", async (HttpContext ctx) =>
            {
                JsonNode body;
                try { body = await JsonNode.ParseAsync(ctx.Request.Body); }
                catch (JsonException) { return Results.BadRequest(); }
                if (body?["command"] is not JsonObject command || command["commandId"] is null) return Results.BadRequest();
                return pump.Json(() => pump.Execute(command, body["messageId"]?.GetValue<int>() ?? 0));
            });
            await app.StartAsync();
            pump = new PumpController(app, name, listenerAddress, app.Urls.First() + "/", ip);
            return pump;
        }

        private IResult Json(Func<JsonNode> answer)
        {
            lock (Settings) return Results.Text(answer().ToJsonString(), "application/json");
        }

        private JsonNode Execute(JsonObject command, int messageId)
        {
            Commands.Add(command);
            var components = Settings["components"].AsObject();
            switch ((string)command["commandId"])
            {
                case "GET_ALARM_CONSTRAINTS": return new JsonObject { ["alarmConfig"] = Settings["alarmConfig"].DeepClone(), ["status"] = 0 };
                case "GET_CURRENT_SENSOR_CONFIG": return new JsonObject { ["configs"] = Settings["configs"].DeepClone() };
                case "GET_FRAC_PUMP_PARAMETERS": return new JsonObject { ["pumpParameters"] = Settings["pumpParameters"].DeepClone() };
                case "GET_POWERTRAIN_PARAMETERS": return new JsonObject { ["component"] = components[(string)command["componentName"]]?.DeepClone() };
                case "REQUEST_COMMAND_STATUS":
                    return Status(_statuses.GetValueOrDefault(command["origCommandId"].GetValue<int>(), "NOT_YET_RECEIVED"));
                case "SET_ALARM_CONSTRAINT_LIST": Replace(Settings["alarmConfig"]["constraints"].AsArray(), command["constraints"], "name"); break;
                case "SET_SENSOR_CONFIGS": Replace(Settings["configs"].AsArray(), command["configs"], "ipcId"); break;
                case "SET_FRAC_PUMP_PARAMETERS":
                    foreach (var key in new[] { "cylinders", "bore", "stroke", "efficiency", "gearRatio" })
                        if (command[key] != null) Settings["pumpParameters"][key] = command[key].DeepClone();
                    break;
                case "SET_POWERTRAIN_COMPONENT_PARAMETERS": components[(string)command["component"]["name"]] = command["component"].DeepClone(); break;
                case "SET_CONTROL_VARIABLE": Samples[$"{command["powertrainId"]}.{command["variableId"]}"] = command["value"].GetValue<double>(); break;
                case "SET_MAINBOARD_READING_VALUE": Samples[(string)command["name"]] = command["value"].GetValue<double>(); break;
                case "SET_OUTPUT_VALUE": Samples[(string)command["outputId"]] = command["value"].GetValue<double>(); break;
                case "SET_PID_SETPOINT": Samples[(string)command["pidId"]] = command["value"].GetValue<double>(); break;
                case "CLEAR_ACTIVE_TROUBLE_CODES": Faults.Clear(); break;
                case "CONTROL_KEEP_ALIVE":
                case "BEGIN_PRESSURE_TEST":
                    break;
                default:
                    _statuses[messageId] = "REJECTED";
                    return Status("REJECTED", $"unknown command {command["commandId"]}");
            }
            _statuses[messageId] = "RECEIVED_OK";
            return Status("RECEIVED_OK");
        }

        private static JsonObject Status(string value, string message = null) =>
            new() { ["commandExecutionStatus"] = new JsonObject { ["value"] = value, ["message"] = message } };

        private static void Replace(JsonArray kept, JsonNode sent, string key)
        {
            foreach (var item in sent.AsArray())
            {
                var old = kept.FirstOrDefault(k => (string)k[key] == (string)item[key]);
                if (old != null) kept[kept.IndexOf(old)] = item.DeepClone();
                else kept.Add(item.DeepClone());
            }
        }

        public async Task<bool> PingAsync()
        {
            try { return (await _push.GetStringAsync(new Uri(new Uri(ListenerAddress), "ping"))) == "ok"; }
            catch (HttpRequestException) { return false; }
            catch (TaskCanceledException) { return false; }
        }

        public Task<bool> RegisterAsync() => PushAsync($"{Da}/configuration/runtime/registration//request/", () => new JsonObject { ["name"] = Name });

        public Task<bool> SendReadingsAsync() => PushAsync($"{Da}/readings/general", () => new JsonObject
        {
            ["time"] = Time(),
            ["samples"] = new JsonArray(Samples.Select(s => (JsonNode)new JsonObject { ["raw"] = s.Value, ["sensor"] = s.Key }).ToArray()),
            ["source"] = Name,
        });

        public Task<bool> SendDm1Async() => PushAsync($"{Da}/readings/j1939/dm1", () => new JsonObject
        {
            ["faults"] = new JsonArray(Faults.Select(f => f.DeepClone()).ToArray()),
            ["time"] = Time(),
        });

        public Task<bool> SendErrorsAsync() => PushAsync($"{Da}//errors/stwerror", () => new JsonObject
        {
            ["errors"] = new JsonArray(Errors.Select(e => e.DeepClone()).ToArray()),
            ["time"] = Time(),
        });

        private async Task<bool> PushAsync(string path, Func<JsonObject> body)
        {
            string json;
            lock (Settings) json = body().ToJsonString();
            try { return (await _push.PutAsync(new Uri(new Uri(ListenerAddress), path), new StringContent(json, Encoding.UTF8, "application/json"))).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
            catch (TaskCanceledException) { return false; }
        }

        private static JsonObject Time()
        {
            var now = DateTimeOffset.UtcNow;
            return new JsonObject { ["sec"] = now.ToUnixTimeSeconds(), ["ms"] = now.Millisecond };
        }

        /// <summary>Once a second, as a pump does: registers while the listener answers, then pushes readings, DM1 faults and errors.</summary>
        public async Task RunAsync(CancellationToken token)
        {
            bool registered = false;
            while (!token.IsCancellationRequested)
            {
                if (!await PingAsync()) registered = false;
                else
                {
                    registered = registered || await RegisterAsync();
                    await SendReadingsAsync();
                    await SendDm1Async();
                    await SendErrorsAsync();
                }
                try { await Task.Delay(1000, token); }
                catch (TaskCanceledException) { }
            }
        }

        public async ValueTask DisposeAsync()
        {
            _push.Dispose();
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private const string Seed = """
        {
          "sensorMetadata": { "fileVersion": 1, "sensors": [
            { "name": "SUCTION_PRESSURE_SENSOR", "unitOfMeasure": "psi", "scale": 1, "offset": 0, "displayName": "SUCTION PRESS", "sampleKey": "SUCTION_PRESSURE_SENSOR", "ipcId": "AI_SUCTION_PRESS", "source": "AI_1_RAW" },
            { "name": "DISCHARGE_PRESS_SENSOR", "unitOfMeasure": "psi", "scale": 1, "offset": 0, "displayName": "DISCHARGE PRESS", "sampleKey": "DISCHARGE_PRESS_SENSOR", "ipcId": "AI_DISCHARGE_PRESS", "source": "AI_2_RAW" },
            { "name": "POWERTRAIN1.ENGINE_RPM", "unitOfMeasure": "rpm", "scale": 1, "offset": 0, "displayName": "ENGINE RPM", "sampleKey": "POWERTRAIN1.ENGINE_RPM", "ipcId": "ENGINE_RPM", "source": "POWERTRAIN1.ENGINE_RPM" } ] },
          "hmiSettings": { "commandTimeoutMs": 1000, "powertrains": [ { "name": "POWERTRAIN1",
            "engine": { "idleRpm": 700, "minRpm": 700, "maxRpm": 1900, "name": "ENGINE1" },
            "transmission": { "hasWarmup": true, "maxGear": "GEAR_9", "minGear": "GEAR_1", "name": "TRANS1" },
            "pressureTest": { "minRpm": 700, "maxRpm": 1200 },
            "voltageFanControlName": "VOLTAGE_FAN_CONTROL", "pwmFanControlName": "PWM_FAN_CONTROL", "greaserName": "PUMPLUBE1", "pumpName": "PUMP1" } ] },
          "alarmConfig": {
            "alarms": [ { "name": "lubePressWarning", "type": "WARNING", "constraints": [ "lubePressWarning" ], "actions": [] } ],
            "constraints": [
              { "name": "lubePressWarning", "description": "Lube pressure low", "sensor": "PUMP_LUBE_PRESS_SENSOR", "enabled": true, "alarmLevel": "WARNING", "minReading": 20 },
              { "name": "suctionPressureWarning", "description": "Suction pressure low", "sensor": "SUCTION_PRESSURE_SENSOR", "enabled": true, "alarmLevel": "WARNING", "minReading": 30 } ] },
          "configs": [
            { "ipcId": "AI_SUCTION_PRESS", "description": "SUCTION PRESS", "unitOfMeasure": "psi", "sigMin": 4000, "sigMax": 20000, "sensMin": 0, "sensMax": 300, "sigMinOffset": 0, "sigMaxOffset": 0, "scalingFactor": 1 },
            { "ipcId": "AI_DISCHARGE_PRESS", "description": "DISCHARGE PRESS", "unitOfMeasure": "psi", "sigMin": 4000, "sigMax": 20000, "sensMin": 0, "sensMax": 15000, "sigMinOffset": 0, "sigMaxOffset": 0, "scalingFactor": 1 } ],
          "pumpParameters": { "name": "PUMP1", "enabled": true, "componentType": "fracPump", "cylinders": 5, "bore": 4.5, "stroke": 11, "efficiency": 0.95, "gearRatio": 6.353 },
          "components": {
            "PUMPLUBE1": { "name": "PUMPLUBE1", "componentType": "pumpLubeSystem", "enabled": true, "cycleDuration": 5000, "proximityCountsPerCycle": 4, "rotationsPerLubeCycleOff": 10 },
            "PWM_FAN_CONTROL": { "name": "PWM_FAN_CONTROL", "componentType": "fanControl", "enabled": true, "minOutput": 20, "maxOutput": 100, "lowTemperature": 120, "highTemperature": 200 },
            "VOLTAGE_FAN_CONTROL": { "name": "VOLTAGE_FAN_CONTROL", "componentType": "fanControl", "enabled": true, "minOutput": 0, "maxOutput": 24, "lowTemperature": 120, "highTemperature": 200 } }
        }
        """;
    }
}
