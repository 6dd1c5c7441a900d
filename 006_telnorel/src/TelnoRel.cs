/*
 * Keeps a registry of pumps that push data to the embedded HTTP listener and hands each push to
 * the matching pump object. StartAsync subscribes OnDataReceived to the listener and starts it. A
 * registration creates or refreshes a pump keyed by sender IP and maps its name to that IP, while
 * readings, errors and DM1 data update only pumps that have already registered. After each
 * accepted push the pump's LastSeen is stamped and PumpUpdated is raised. ReadConfiguration and
 * ReadSettings pull data from a pump's own HTTP API, and StopAsync stops the listener and forgets
 * all pumps.
 */
using Microsoft.Extensions.Hosting;
using telnorel.dto;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telnorel
{
    public class TelnoRel
    {
        public event EventHandler<HttpDataReceivedEventArgs>? PumpUpdated;
        public event EventHandler<MelvariaPump>? NewPumpAdded;
        public string settingsFolder {  get; set; }

        public Dictionary<string, MelvariaPump> Pumps { get; set; } = new Dictionary<string, MelvariaPump>();
        /// <summary>
        /// Maps each registered pump name to the IP of its latest registration; GetPumpByName goes
        /// through this map to reach Pumps.
        /// </summary>
        private Dictionary<string,string> _pumpNames = new Dictionary<string, string>();
        private HttpListenerService _httpListenerService = new HttpListenerService();

        /// <summary>
        /// Property initializers run before this body, so values from the file override the 8080
        /// and 3000 defaults. A missing file, unreadable JSON or a null result keeps the defaults.
        /// </summary>
        public TelnoRel(string settingsFolder)
        {
            this.settingsFolder = settingsFolder;
            // A null folder leaves just the file name, which is resolved against the working
            // directory.
            var path = System.IO.Path.Combine(settingsFolder ?? "", "MelvariaSettings.json");
            try
            {
                var settings = System.IO.File.Exists(path) ? System.Text.Json.JsonSerializer.Deserialize<MelvariaSettings>(System.IO.File.ReadAllText(path)) : null;
                if (settings != null) (ListenPort, PumpPort) = (settings.ListenPort, settings.PumpPort);
            }
            catch (Exception) { }
        }
        /// <summary>Port the listener takes (the one it got once started) and port of the pumps' HTTP API; from MelvariaSettings.json.</summary>
        public int ListenPort { get; set; } = 8080;
        public int PumpPort { get; set; } = 3000;
        public bool IsStarted { get; set; } = false;
        public async Task<bool> StartAsync()
        {
            // A repeated call returns true without starting another listener. Because the flag is
            // set before the first await, an overlapping call cannot start a second one.
            if (IsStarted)
            {
                return true;
            }
            IsStarted = true;
            _httpListenerService.DataReceived += OnDataReceived;
            _httpListenerService.Port = ListenPort;
            var started = await _httpListenerService.StartAsync();
            // Picks up the port the listener reports after starting.
            ListenPort = _httpListenerService.Port;
            // Only a started listener joins the shared MelvariaApi.Listeners collection, which is
            // locked on itself for each add and remove.
            if (started) lock (global::TelnoRel.MelvariaApi.Listeners) global::TelnoRel.MelvariaApi.Listeners.Add(this);
            return started;
        }

        public async Task StopAsync()
        {
            if (!IsStarted) return;
            _httpListenerService.DataReceived -= OnDataReceived;
            await _httpListenerService.StopAsync();
            lock (global::TelnoRel.MelvariaApi.Listeners) global::TelnoRel.MelvariaApi.Listeners.Remove(this);
            // Because both maps are cleared, a restarted instance rebuilds its registry from fresh
            // registrations, and pump objects from before the stop are no longer returned by
            // lookups.
            _pumpNames.Clear();
            Pumps.Clear();
            IsStarted = false;
        }


        public bool IsPumpConnected(string name)
        {
            return GetPumpByName(name)?.IsConnected ?? false;   
        }

        private void OnDataReceived(object? sender, HttpDataReceivedEventArgs e)
        {

            if (e.Data == null) return;
            MelvariaPump? pump = null;
            switch (e.EndpointType)
            {
                case HttpEndpointType.Registration:
                { 
                    // The cast matches the DTO type the listener deserialized for this endpoint
                    // type.
                    var d = (Registration)e.Data;
                    // A name that registers again from a new IP is remapped, so the name follows
                    // the pump's latest address.
                    if (!_pumpNames.ContainsKey(d.Name))
                    {
                        _pumpNames.Add(d.Name, e.SenderIp);
                    }
                    else
                    {
                            _pumpNames[d.Name] = e.SenderIp;
                    }

                    // Pumps are keyed by sender IP. The first registration from an IP creates the
                    // pump; later ones only replace its Registration.
                    if (!Pumps.ContainsKey(e.SenderIp))
                    {
                        pump = new MelvariaPump(d.Name, e.SenderIp, this, settingsFolder)
                        {
                            Registration = d,
                        };
                        Pumps.Add(e.SenderIp, pump);
                        NewPumpAdded?.Invoke(this, pump);
                        // Configuration is fetched in the background, so the HTTP request is
                        // answered without waiting; the outcome is not observed here.
                        Task.Run(async () => await ReadConfiguration(pump));
                    }
                    else
                    {
                        pump = Pumps[e.SenderIp];
                        pump.Registration = d;
                    }
                } break;
                case HttpEndpointType.Readings:
                {
                    var d = (Readings)e.Data;
                    // Data from an IP that has not registered leaves pump null, so it is dropped
                    // without stamping LastSeen or raising PumpUpdated.
                    if (Pumps.ContainsKey(e.SenderIp))
                    {    
                        pump = Pumps[e.SenderIp];
                        pump.Readings = d;
                    }
                }
                break;
                case HttpEndpointType.Errors:
                    {
                        var d = (StwErrors)e.Data;
                        if (Pumps.ContainsKey(e.SenderIp))
                        {
                            pump = Pumps[e.SenderIp];
                            pump.StwErrors = d;
                        }
                    }
                    break;

                case HttpEndpointType.DM1:
                    {
                        var d = (Dm1Messages)e.Data;
                        if (Pumps.ContainsKey(e.SenderIp))
                        {
                            pump = Pumps[e.SenderIp];
                            pump.Dm1Messages = d;
                        }
                    }
                    break;

            }

            if (pump != null)
            {
                // MelvariaPump.IsConnected measures its 3-second window against this stamp.
                pump.LastSeen = DateTime.UtcNow;
                PumpUpdated?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Fetches sensor metadata and HMI settings with two separate GETs. A successful fetch is
        /// stored even if the other fails, and the result is true only when both succeeded.
        /// </summary>
        public async Task<bool> ReadConfiguration(MelvariaPump pump)
        {
            if (pump.HttpClient==null) return false;

            var (smResult, sensorsMetadata) = await (pump.HttpClient.GetAsync<SensorsMetadata>("/etc/sensorMetadata.json"));
            if (smResult && sensorsMetadata!=null)
            {
                pump.SensorsMetadata = sensorsMetadata;

            }
            var (hsResult, hmiSettingsResponse) = await pump.HttpClient.GetAsync<HmiSettingsResponse>("/etc/hmiSettings.config");
            if (hsResult && hmiSettingsResponse!=null)
            {
                pump.HmiSettings = hmiSettingsResponse.HmiSettings;
            }
            return smResult & hsResult;
        }

        /// <summary>
        /// Issues six get commands one after another and assigns each response's member to
        /// pump.Settings. A failed request stores null in its member, and the method returns true
        /// whatever the outcomes.
        /// </summary>
        public async Task<bool> ReadSettings(MelvariaPump pump)
        {
            if (pump.HttpClient == null) return false;

            var (alarmResult, alarmResponse) = await pump.HttpClient
                .PutCommand<telnorel.dto.commands.GetAlarmConfig, AlarmConfigResponse>(
                      new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetAlarmConfig>(
                          new telnorel.dto.commands.GetAlarmConfig(), false));
            pump.Settings.AlarmConfig = alarmResponse?.AlarmConfig;

            var (scResult, scResponse) = await pump.HttpClient
                .PutCommand<telnorel.dto.commands.GetCurrentSensorConfig, telnorel.dto.SensorConfigResponse>(
                      new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetCurrentSensorConfig>(
                          new telnorel.dto.commands.GetCurrentSensorConfig(), false));
            pump.Settings.SensorConfig = scResponse?.Configs;

            var (ppResult, ppResponse) = await pump.HttpClient
                .PutCommand<telnorel.dto.commands.GetPumpParameters, telnorel.dto.PumpParametersResponse>(
                      new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetPumpParameters>(
                          new dto.commands.GetPumpParameters(), false));
            pump.Settings.PumpParameters = ppResponse?.PumpParameters;

            var (lubeResult, lubeResponse) = await pump.HttpClient
                .PutCommand<telnorel.dto.commands.GetPowertrainParameters, telnorel.dto.PumpLubeSystemResponse>(
                      new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetPowertrainParameters>(
                          new dto.commands.GetPowertrainParameters( "PUMPLUBE1","pumpLubeSystem"), false));
            pump.Settings.LubeSystem = lubeResponse?.PumpLubeSystem;

            // The two fan commands use the same response type and second argument and differ only
            // in their first argument.
            var (pwmFanResult, pwmFanResponse) = await pump.HttpClient
                .PutCommand<telnorel.dto.commands.GetPowertrainParameters, telnorel.dto.FanControlResponse>(
                      new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetPowertrainParameters>(
                          new dto.commands.GetPowertrainParameters("PWM_FAN_CONTROL", "fanControl"), false));
            pump.Settings.PwmFanControl = pwmFanResponse?.Component;

            var (voltageFanResult, voltageFanResponse) = await pump.HttpClient
                            .PutCommand<telnorel.dto.commands.GetPowertrainParameters, telnorel.dto.FanControlResponse>(
                                  new telnorel.dto.commands.MelvariaCommand<telnorel.dto.commands.GetPowertrainParameters>(
                                      new dto.commands.GetPowertrainParameters("VOLTAGE_FAN_CONTROL", "fanControl"), false));
            pump.Settings.VoltageFanControl = voltageFanResponse?.Component;

            return true;
        }

        public MelvariaPump? GetPumpByIp(string ip)
        {
            if (Pumps.ContainsKey(ip))
            {
                return Pumps[ip];
            }
            return null;
        }

        /// <summary>
        /// Returns null when the name is unknown or when its last known IP has no pump object.
        /// </summary>
        public MelvariaPump? GetPumpByName(string name)
        {
            if (_pumpNames.ContainsKey(name))
            {
                var ip = _pumpNames[name];
                if (Pumps.ContainsKey(ip))
                {
                    return Pumps[ip];
                }
            }

            return null;
        }
    }
}
