/*
 * Holds the latest state of one pump, known by its sender IP and name, and answers sensor and
 * spare-channel queries from that state. TelnoRel fills Registration, Readings, StwErrors and
 * Dm1Messages as pushes arrive and stamps LastSeen. ReadConfiguration and ReadSettings pull
 * metadata and settings over HttpClient. Value queries return false instead of a stale number once
 * the pump has been silent for 3 s or the data they need is missing. Per-pump settings live in a
 * shared JSON file with entries for several pumps; they are read at construction and written back
 * by SaveSettingsToFile.
 */
using telnorel.dto;
using NLog;
using NLog.Targets;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace telnorel
{
    public class MelvariaPump
    {
        TelnoRel telnoRel;
        string settingsFolder;
        private string filename = "MelvariaSettings.json";
        /// <summary>
        /// Relays TelnoRel's PumpUpdated events for this pump's IP. ReadConfiguration and
        /// ReadSettings also raise it with null event args after a successful pull, so handlers
        /// must accept null.
        /// </summary>
        public event EventHandler<HttpDataReceivedEventArgs>? PumpUpdated;
        public string PumpId { get; }
        public string Ip { get; }
        public MelvariaHttpClient HttpClient { get; }
        public DateTime LastSeen { get; set; }
        /// <summary>
        /// LastSeen is set from DateTime.UtcNow, so the comparison stays in UTC. A pump never heard
        /// from keeps DateTime.MinValue and counts as disconnected.
        /// </summary>
        public bool IsConnected => (DateTime.UtcNow - LastSeen).TotalSeconds < 3;
        public Registration? Registration { get; set; }
        public Readings? Readings { get; set; }
        public SensorsMetadata? SensorsMetadata { get; set; }
        public StwErrors? StwErrors { get; set; }
        public Dm1Messages? Dm1Messages { get; set; }
        public HmiSettings? HmiSettings { get; set; }

        public AlarmConfigResponse? AlarmConfig { get; set; }

        public PumpSettings Settings { get; set; }

        public MelvariaPumpSettings? MelvariaPumpSettings { get; set; }


        public MelvariaPump(string pumpId, string ip, TelnoRel telnoRel, string settingsFolder = "")
        {
            PumpId = pumpId;
            Ip = ip;
            Settings = new PumpSettings(this);
            HttpClient = new MelvariaHttpClient(ip, telnoRel.PumpPort);
            this.telnoRel = telnoRel;
            // The handler reaches this pump through a weak reference, so TelnoRel's event does not
            // keep a discarded pump alive. Once the pump has been collected, the next event
            // unsubscribes the handler. That is why the handler is declared before it is assigned:
            // it has to name itself.
            var weakSelf = new WeakReference<MelvariaPump>(this);
            EventHandler<HttpDataReceivedEventArgs>? handler = null;
            handler = (s, e) =>
            {
                if (weakSelf.TryGetTarget(out var pump)) pump.TelnoRel_PumpUpdated(s, e);
                else telnoRel.PumpUpdated -= handler;
            };
            telnoRel.PumpUpdated += handler;
            // This must come before ReadFromFile, which reads from settingsFolder. An empty or
            // nonexistent folder falls back to the process working directory.
            if (string.IsNullOrEmpty(settingsFolder) || !Directory.Exists(settingsFolder))
                this.settingsFolder = Environment.CurrentDirectory;
            else
                this.settingsFolder = settingsFolder;
            MelvariaPumpSettings = ReadFromFile();
        }

        private void TelnoRel_PumpUpdated(object? sender, HttpDataReceivedEventArgs e)
        {
            // TelnoRel raises one event for every pump's data, so each pump forwards only the
            // events whose sender IP is its own.
            if (e.SenderIp == Ip)
                PumpUpdated?.Invoke(this, e);
        }

        /// <summary>
        /// Finds the sample by sensor name among the readings and the scaling under the same name
        /// in the metadata. When several entries match, the first one is used.
        /// </summary>
        public bool GetSensorValue(string sensorName, out double value)
        {
            value = 0;
            if (!IsConnected) return false;
            if (Readings == null) return false;
            if (SensorsMetadata == null) return false;

            // looking for value in raw sample area
            int sampleIdx = Readings.Samples.FindIndex(r => r.Sensor == sensorName);

            // get conversion factor (eg. 0.0001) and unit (eg. V)
            int metaIdx = SensorsMetadata.Sensors.FindIndex(s => s.Name == sensorName);

            if (sampleIdx == -1)
                return false;

            // Without metadata for the sensor, the raw sample is returned unscaled.
            if (metaIdx == -1)
            {
                value = Readings.Samples[sampleIdx].Raw;
            }
            else
            {
                // Example: raw 12345 with factor 0.0001 and offset 2 gives 12345 * 0.0001 + 2 =
                // 3.2345. A zero factor returns the raw value and ignores the offset.
                var factor = SensorsMetadata.Sensors[metaIdx].Factor;
                var offset = SensorsMetadata.Sensors[metaIdx].Offset;

                // if factor not defined don't convert
                if (factor != 0)
                {
                    value = Readings.Samples[sampleIdx].Raw * factor + offset;
                }
                else
                {
                    value = Readings.Samples[sampleIdx].Raw;
                }

            }

            return true;
        }

        public string GetSensorUnit(string sensorName)
        {
            if (SensorsMetadata == null) return string.Empty;
           
            int metaIdx = SensorsMetadata.Sensors.FindIndex(s => s.Name == sensorName);
            if (metaIdx == -1) return string.Empty;
            return SensorsMetadata.Sensors[metaIdx].Unit;
        }


        public SensorMetadata? GetSensorMetadata(string ipcId)
        {
            if (SensorsMetadata == null) return null;
            int metaId = SensorsMetadata.Sensors.FindIndex(s => s.IpcId == ipcId);
            if (metaId == -1) return null;
            return SensorsMetadata.Sensors[metaId];
        }

        /// <summary>
        /// Resolves the sensor through its IpcId. The raw value comes from the sample named by the
        /// metadata's Source, and the calculated value from the sample named by SampleKey; both are
        /// read from their Raw field. If either sample is missing, the method returns false.
        /// </summary>
        public bool GetSensorValues (string ipcId, out double raw, out double calculated)
        {
            raw = 0;
            calculated = 0;
            if (!IsConnected) return false;
            if (Readings == null) return false;
            if (SensorsMetadata == null) return false;
           
            int metaId = SensorsMetadata.Sensors.FindIndex(s => s.IpcId == ipcId);
            if (metaId == -1) return false;
            var sm = SensorsMetadata.Sensors[metaId];

            int sampleIdx = Readings.Samples.FindIndex(r => r.Sensor == sm.Source);
            if (sampleIdx == -1)
                return false;
            raw = Readings.Samples[sampleIdx].Raw;
            int sampleIdx2 = Readings.Samples.FindIndex(r => r.Sensor == sm.SampleKey);
            if (sampleIdx2 == -1)
                return false;
            calculated = Readings.Samples[sampleIdx2].Raw;
            return true;
        }

        /// <summary>
        /// Takes its channel definitions from the file-backed MelvariaPumpSettings, while
        /// GetSpareChannelName and GetSpareChannelUnit read Settings. id is a zero-based index, and
        /// a source channel of "-" yields false.
        /// </summary>
        public bool GetSpareChannelValue(int id, out double value)
        {
            value = 0;
            if (MelvariaPumpSettings?.SpareChannels == null) return false;  
            if (id < 0 || id >= MelvariaPumpSettings.SpareChannels.Count)
                return false;

            if (MelvariaPumpSettings.SpareChannels[id].SourceChannel == "-") return false;
            if (!IsConnected) return false;
            if (Readings == null) return false;
            
            int sampleIdx = Readings.Samples.FindIndex(r => r.Sensor == MelvariaPumpSettings.SpareChannels[id].SourceChannel);
            if (sampleIdx == -1)
                return false;
            
            var raw = Readings.Samples[sampleIdx].Raw;

            value = MelvariaPumpSettings.SpareChannels[id].CalculateValue(raw);
            return true;
        }

        public bool GetSpareChannelName(int id, out string name)
        {
            name = "";
            if (Settings?.SpareChannels == null) return false;
            if (id < 0 || id >= Settings.SpareChannels.Count)
                return false;

            if (Settings.SpareChannels[id].SourceChannel == "-") return false;
            name = Settings.SpareChannels[id].Name;
            return true;
        }

        public bool GetSpareChannelUnit(int id, out string unit)
        {
            unit = "";
            if (Settings?.SpareChannels == null) return false;
            if (id < 0 || id >= Settings.SpareChannels.Count) return false;
            if (Settings.SpareChannels[id].SourceChannel == "-") return false;
            unit = Settings.SpareChannels[id].Unit;
            return true;
        }


        public async Task<bool> ReadConfiguration()
        {
            var result = await telnoRel.ReadConfiguration(this);
            if (result) PumpUpdated?.Invoke(this, null!);
            return result;
        }

        public async Task<bool> ReadSettings()
        {
            var result = await telnoRel.ReadSettings(this);
            if (result) PumpUpdated?.Invoke(this, null!);
            return result;
        }

        /// <summary>
        /// Looks up this pump's entry by PumpId in the shared file. A missing file, a missing
        /// entry, unreadable JSON or any other exception all yield fresh defaults for this PumpId,
        /// so construction does not fail because of the file.
        /// </summary>
        public MelvariaPumpSettings? ReadFromFile()
        {
            if (string.IsNullOrWhiteSpace(settingsFolder)) return new MelvariaPumpSettings(PumpId);

            try
            {
                var path = Path.Combine(settingsFolder, filename);

                if (!File.Exists(path)) return new MelvariaPumpSettings(PumpId);
                var json = File.ReadAllText(path);

                var settings = System.Text.Json.JsonSerializer.Deserialize<MelvariaSettings>(json);
                var idx = settings!.Pumps.FindIndex(x => x.Id == this.PumpId);
                if (idx == -1)
                {
                    return new MelvariaPumpSettings(PumpId);
                }
                var rx = settings.Pumps[idx];
                return rx;
              
            }
            catch (Exception)
            {
                return new MelvariaPumpSettings(PumpId);
            }
          
        }

        /// <summary>
        /// Does a read-modify-write of the shared file. The existing document is loaded so that
        /// other pumps' entries and the other settings survive; this pump's entry is replaced by
        /// PumpId or appended, and the whole document is rewritten.
        /// </summary>
        public Boolean SaveSettingsToFile()
        {
            if (string.IsNullOrWhiteSpace(settingsFolder)) return false;
            if (MelvariaPumpSettings == null) return false;
            try
            {
                MelvariaSettings? settings = null;
                var path = Path.Combine(settingsFolder, filename);
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    // An existing file with invalid JSON throws here, so the method returns false
                    // and leaves the file untouched.
                    settings = System.Text.Json.JsonSerializer.Deserialize<MelvariaSettings>(json);
                    if (settings!=null)
                    {
                        int pumpIdx = settings.Pumps.FindIndex(x => x.Id == this.PumpId);

                        if (pumpIdx != -1) settings.Pumps[pumpIdx] = MelvariaPumpSettings;
                        else settings.Pumps.Add(MelvariaPumpSettings);
                    }
                    
                }

                // Covers both a missing file and one that deserialized to null; the new document
                // holds only this pump.
                if (settings==null)
                {
                    settings = new MelvariaSettings();
                    settings.Pumps.Add(MelvariaPumpSettings);
                }

                var jsonNew = System.Text.Json.JsonSerializer.Serialize(settings);
                File.WriteAllText(path, jsonNew);
                return true;
            }
            catch
            {
                return false;
            }
           
        }
    }
}
