/*
 * Stand-in for FrameworkAssembly.LabVIEWExports.PrimeCommLime, the LabVIEW-built unit server (a
 * Windows runtime program that can't be had). PrimeCommLime runs an MQTT broker on the address and
 * port of its JSON config ({"Address":"127.0.0.1","Port":1884}), launches a simulated unit for each
 * DeviceConfig published on PrimeComm/DeviceManager/launch, ends it on PrimeComm/DeviceManager/exit,
 * applies the commands published on PrimeComm/<name>/commands and publishes each unit's live data on
 * PrimeComm/<name>/livedata every 100 ms. It blocks until the device-manager client (the subscriber
 * of PrimeComm/+/livedata) disconnects, then stops the broker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;

namespace FrameworkAssembly
{
    public static class LabVIEWExports
    {
        public static void PrimeCommLime(byte[] config)
        {
            var settings = JsonDocument.Parse(config.Length == 0 ? "{}"u8.ToArray() : config).RootElement;
            string address = settings.TryGetProperty("Address", out var a) ? a.GetString() : "127.0.0.1";
            int port = settings.TryGetProperty("Port", out var p) ? p.GetInt32() : 1884;
            RunAsync(address, port).GetAwaiter().GetResult();
        }

        private static async Task RunAsync(string address, int port)
        {
            var factory = new MqttServerFactory();
            var server = factory.CreateMqttServer(factory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Parse(address))
                .WithDefaultEndpointPort(port)
                .Build());
            var units = new ConcurrentDictionary<string, Unit>();
            var managers = new ConcurrentDictionary<string, bool>();
            var stopped = new TaskCompletionSource();

            server.InterceptingPublishAsync += e =>
            {
                string[] topic = e.ApplicationMessage.Topic.Split('/');
                string payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
                if (topic.Length != 3 || topic[0] != "PrimeComm") return Task.CompletedTask;
                if (topic[1] == "DeviceManager" && topic[2] == "launch")
                {
                    string name = JsonDocument.Parse(payload).RootElement.GetProperty("Name").GetString();
                    units.TryAdd(name, new Unit(name));
                }
                else if (topic[1] == "DeviceManager" && topic[2] == "exit")
                    units.TryRemove(payload, out _);
                else if (topic[2] == "commands" && units.TryGetValue(topic[1], out var unit))
                    unit.Apply(JsonDocument.Parse(payload).RootElement);
                return Task.CompletedTask;
            };
            server.ClientSubscribedTopicAsync += e =>
            {
                if (e.TopicFilter.Topic == "PrimeComm/+/livedata") managers[e.ClientId] = true;
                return Task.CompletedTask;
            };
            server.ClientDisconnectedAsync += e =>
            {
                if (managers.TryRemove(e.ClientId, out _)) stopped.TrySetResult();
                return Task.CompletedTask;
            };

            await server.StartAsync();
            try
            {
                while (!stopped.Task.IsCompleted)
                {
                    foreach (var unit in units.Values)
                    {
                        var message = new MqttApplicationMessageBuilder()
                            .WithTopic($"PrimeComm/{unit.Name}/livedata")
                            .WithPayload(unit.LiveData())
                            .Build();
                        await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "PrimeCommLime" });
                    }
                    await Task.WhenAny(stopped.Task, Task.Delay(100));
                }
            }
            finally
            {
                await server.StopAsync();
                server.Dispose();
            }
        }

        /// <summary>
        /// One simulated unit: engine, speed, gear, brake, kill and overtrip follow the commands, and
        /// every other command's last value is reported under its command name (and channel).
        /// </summary>
        private class Unit
        {
            private const double PsiPerRpm = 5;
            public readonly string Name;
            private readonly Dictionary<string, object> _values = new();
            private bool _ignition, _running, _brake, _eKill, _overtrip;
            private double _rpmSetpoint, _overtripSetpoint;
            private int _gear;

            public Unit(string name) => Name = name;

            public void Apply(JsonElement command)
            {
                string cmd = command.GetProperty("Command").GetString();
                double channel = command.GetProperty("Channel").GetDouble();
                double value = command.GetProperty("Value").GetDouble();
                lock (_values)
                {
                    switch (cmd)
                    {
                        case "Startup/Run": _ignition = value != 0 || channel != 0; _running &= _ignition; break;
                        case "Start": _running |= _ignition && !_eKill && (value != 0 || channel != 0); break;
                        case "STOPENGINE": _running &= value == 0; break;
                        case "EKILL": _eKill = value != 0; _running &= !_eKill; break;
                        case "E_RPM": _rpmSetpoint = channel == 0 ? _rpmSetpoint + value : value; break;
                        case "T_SHIFT": _gear = value == 1000 ? _gear + 1 : value == -1000 ? _gear - 1 : (int)value; break;
                        case "T_BRAKE": _brake = !_brake; break;
                        case "OVERTRIP_SETPT": _overtripSetpoint = value; break;
                        case "Acknowledge_Overtrip": _overtrip = false; break;
                        default: _values[channel == 0 ? cmd : $"{cmd} {channel}"] = value; break;
                    }
                    _gear = Math.Clamp(_gear, 0, 9);
                }
            }

            public string LiveData()
            {
                lock (_values)
                {
                    double rpm = _running ? _rpmSetpoint : 0;
                    double pressure = _gear > 0 ? rpm * PsiPerRpm : 0;
                    if (_overtripSetpoint > 0 && pressure > _overtripSetpoint) _overtrip = true;
                    var labels = new List<string> { "Diagnostics ignition", "Diagnostics engineRunning", "Diagnostics rssEngine",
                        "Diagnostics engspdCmd", "Diagnostics gearControl", "Diagnostics gear", "Diagnostics brake",
                        "Diagnostics roadKill", "Diagnostics overTripAlrm", "Diagnostics chargePumpPressure", "Diagnostics hydPressure" };
                    var data = new List<object> { _ignition, _running, rpm, _rpmSetpoint, _gear, _gear, _brake, _eKill, _overtrip,
                        _overtripSetpoint, pressure };
                    var units = new List<string> { "", "", "rpm", "rpm", "", "", "", "", "", "psi", "psi" };
                    foreach (var kv in _values)
                    {
                        labels.Add(kv.Key);
                        data.Add(kv.Value);
                        units.Add("");
                    }
                    return JsonSerializer.Serialize(new Dictionary<string, object>
                    {
                        ["Device"] = Name, ["Labels"] = labels, ["Data"] = data, ["Units"] = units,
                        ["Time Stamp"] = DateTime.Now, ["1st Parms"] = Array.Empty<object>(), ["2nd Parms"] = Array.Empty<object>()
                    });
                }
            }
        }
    }
}
