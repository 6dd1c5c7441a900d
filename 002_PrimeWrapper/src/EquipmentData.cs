/*
 * Holds one equipment message as parallel lists, where the label, data value and unit at the same
 * index describe one sensor, plus the message's timestamp and two extra parameter lists. Lookups
 * find a label case-insensitively and read the same index from a copy of the data list. When a
 * list is too short they return null or empty values instead of throwing. Readings can be bundled
 * into SensorReading objects, checked with IsValid or ValidateData, copied with CreateSnapshot,
 * and written as JSON text or as a self-contained HTML viewer page. The lock covers reads and
 * writes of the data list and the three-list append in AddOneTriplet; other access to Labels and
 * Units takes no lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace PrimeWrapper
{
    public class EquipmentData
    {
        [JsonPropertyName("Device")]
        public string Device { get; set; } = string.Empty;

        /// <summary>
        /// Set to the local time of object creation, not taken from the message; with no custom
        /// JSON name it serializes under its property name.
        /// </summary>
        public DateTime ReceivedTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Has no custom JSON name, so it serializes under its property name like ReceivedTime.
        /// </summary>
        public DateTime ConfigUpdateTimestamp { get; set; }

        [JsonPropertyName("Labels")]
        public List<string> Labels { get; set; } = new List<string>();

        /// <summary>
        /// Backing list for Data; the property's getter and setter and AddOneTriplet touch it only
        /// while holding _dataLock.
        /// </summary>
        private List<object> _data = new List<object>();
        private readonly object _dataLock = new object();

        [JsonPropertyName("Data")]
        [JsonConverter(typeof(ObjectListConverter))]
        public List<object> Data
        {
            get
            {
                // Copies under the lock, so callers get a list that later appends or replacements
                // will not change, and edits to the copy never reach the stored data.
                lock (_dataLock)
                {
                    return new List<object>(_data);
                }
            }
            set
            {
                lock (_dataLock)
                {
                    // Stores the given list itself, not a copy; null becomes an empty list so
                    // later Count and index checks never hit null.
                    _data = value ?? new List<object>();
                    // Resets the receive time only when it holds default(DateTime), for example
                    // after it was set to that before Data; otherwise the existing time is kept.
                    if (ReceivedTime == default(DateTime))
                    {
                        ReceivedTime = DateTime.Now;
                    }
                }
            }
        }

        [JsonPropertyName("Units")]
        public List<string> Units { get; set; } = new List<string>();

        [JsonPropertyName("Time Stamp")]
        public DateTime TimeStamp { get; set; }

        [JsonPropertyName("1st Parms")]
        [JsonConverter(typeof(ObjectListConverter))]
        public List<object> FirstParms { get; set; } = new List<object>();

        [JsonPropertyName("2nd Parms")]
        [JsonConverter(typeof(ObjectListConverter))]
        public List<object> SecondParms { get; set; } = new List<object>();

        /// <summary>
        /// Counts labels, not data values, so a message with three labels and two values still
        /// reports 3.
        /// </summary>
        public int DataPointCount => Labels?.Count ?? 0;

        public bool HasData => DataPointCount > 0;

        public EquipmentData()
        {
            ReceivedTime = DateTime.Now;
            Device = string.Empty;
        }

        public EquipmentData(string device) : this()
        {
            // A null device name is stored as empty, so Device is never null after this
            // constructor.
            Device = device ?? string.Empty;
        }

        public object GetSensorValue(string labelName)
        {
            if (string.IsNullOrEmpty(labelName) || Labels == null)
                return null;

            // Takes one copy of the data so the bounds check and the read use the same list even
            // if Data is replaced in between.
            var currentData = Data;
            // Matching ignores case and stops at the first hit, so with labels "Temp" and "TEMP"
            // both lookups return the first value.
            var index = Labels.FindIndex(label => label.Equals(labelName, StringComparison.OrdinalIgnoreCase));

            // A label past the end of the data list yields null, the same result as an unknown
            // label or a stored null.
            if (index >= 0 && index < currentData.Count)
            {
                return currentData[index];
            }

            return null;
        }

        public T GetSensorValue<T>(string labelName)
        {
            var value = GetSensorValue(labelName);
            
            if (value == null)
                return default(T);

            try
            {
                // Convert.ChangeType needs an IConvertible value and uses the current culture for
                // strings; a stored long 5 read as int gives 5, while the string "abc" read as int
                // throws and falls to the catch.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to convert sensor value '{value}' to type {typeof(T).Name}: {ex.Message}");
                // Failures are only written to debug output; the caller gets default(T), such as 0
                // for int, which can't be told apart from a real zero.
                return default(T);
            }
        }

        public string GetSensorUnit(string labelName)
        {
            if (string.IsNullOrEmpty(labelName) || Labels == null || Units == null)
                return string.Empty;

            var index = Labels.FindIndex(label => label.Equals(labelName, StringComparison.OrdinalIgnoreCase));
            // A missing label, a units list shorter than the label's index, or a null unit all
            // give an empty string.
            return (index >= 0 && index < Units.Count) ? Units[index] ?? string.Empty : string.Empty;
        }

        public SensorReading GetSensorReading(string labelName)
        {
            if (string.IsNullOrEmpty(labelName) || Labels == null)
                return null;

            var currentData = Data;
            var index = Labels.FindIndex(label => label.Equals(labelName, StringComparison.OrdinalIgnoreCase));

            // A reading is returned whenever the label exists, even if the data or units list is
            // shorter; the missing parts become null and empty.
            if (index >= 0 && index < Labels.Count)
            {
                // The reading carries the message's TimeStamp, not ReceivedTime.
                return new SensorReading
                {
                    Label = Labels[index],
                    Value = index < currentData.Count ? currentData[index] : null,
                    Unit = Units != null && index < Units.Count ? Units[index] ?? string.Empty : string.Empty,
                    Timestamp = TimeStamp
                };
            }

            return null;
        }

        public IEnumerable<SensorReading> GetAllSensorReadings()
        {
            if (Labels == null || Labels.Count == 0)
                return Enumerable.Empty<SensorReading>();

            // One data copy serves the whole loop, so all readings come from the same state of the
            // data list.
            var currentData = Data;
            var readings = new List<SensorReading>();

            // Produces one reading per label in label order; labels [A, B, C] with data [1, 2]
            // give A=1, B=2 and C=null.
            for (int i = 0; i < Labels.Count; i++)
            {
                try
                {
                    readings.Add(new SensorReading
                    {
                        Label = Labels[i] ?? string.Empty,
                        Value = i < currentData.Count ? currentData[i] : null,
                        Unit = Units != null && i < Units.Count ? Units[i] ?? string.Empty : string.Empty,
                        Timestamp = TimeStamp
                    });
                }
                catch (Exception ex)
                {
                    // A failure at one index is logged and that reading is skipped, so the result
                    // can hold fewer items than Labels.
                    Debug.WriteLine($"Error creating sensor reading for index {i}: {ex.Message}");
                }
            }

            return readings;
        }

        public IEnumerable<SensorReading> GetSensorReadings(Func<SensorReading, bool> predicate)
        {
            // Checked at call time; the predicate itself runs later through Where, but the list it
            // filters is built during this call.
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            return GetAllSensorReadings().Where(predicate);
        }

        public IEnumerable<SensorReading> GetValidSensorReadings()
        {
            // Keeps readings whose value is non-null, which drops both stored nulls and labels
            // past the end of the data list.
            return GetSensorReadings(reading => reading.Value != null);
        }

        public bool HasSensor(string labelName)
        {
            if (string.IsNullOrEmpty(labelName) || Labels == null)
                return false;

            return Labels.Any(label => label.Equals(labelName, StringComparison.OrdinalIgnoreCase));
        }

        public bool AddOneTriplet(string label, object data, string unit)
        {
            // Null data is accepted, but a null label or unit rejects the whole triplet so none of
            // the three lists grows alone.
            if (label == null || unit == null)
                return false;

            // The three appends happen in one lock hold shared with Data's getter and setter, so
            // when the lists start equal in length the value lands at the same index as its label
            // and unit.
            lock (_dataLock)
            {
                Labels.Add(label);
                _data.Add(data);
                Units.Add(unit);
            }
            
            return true;
        }

        public EquipmentData CreateSnapshot()
        {
            // Each list is copied, so changing the snapshot's lists leaves this object alone,
            // though list items are the same references; ReceivedTime is assigned before Data, so
            // the Data setter sees a non-default time and keeps it.
            return new EquipmentData(Device)
            {
                ReceivedTime = this.ReceivedTime,
                Labels = this.Labels != null ? new List<string>(this.Labels) : new List<string>(),
                Data = this.Data, // Uses the getter which returns a copy
                Units = new List<string>(this.Units ?? new List<string>()),
                TimeStamp = this.TimeStamp,
                FirstParms = new List<object>(this.FirstParms ?? new List<object>()),
                SecondParms = new List<object>(this.SecondParms ?? new List<object>())
            };
        }

        public bool IsValid()
        {
            if (Labels == null || Units == null)
                return false;

            var currentData = Data;
            // An empty message passes, since all three counts are 0.
            return Labels.Count == currentData.Count && 
                   Labels.Count == Units.Count;
        }

        public ValidationResult ValidateData()
        {
            // Starts valid and each failed check sets it to false, so errors accumulate rather
            // than stopping at the first.
            var result = new ValidationResult { IsValid = true };

            if (Labels == null)
            {
                result.IsValid = false;
                result.Errors.Add("Labels collection is null");
            }

            if (Units == null)
            {
                result.IsValid = false;
                result.Errors.Add("Units collection is null");
            }

            var currentData = Data;
            if (currentData == null)
            {
                result.IsValid = false;
                result.Errors.Add("Data collection is null");
            }

            // Count and duplicate checks run only when no collection was null, which keeps them
            // from dereferencing a null list.
            if (result.IsValid)
            {
                if (Labels.Count != currentData.Count)
                {
                    result.IsValid = false;
                    result.Errors.Add($"Labels count ({Labels.Count}) does not match Data count ({currentData.Count})");
                }

                if (Labels.Count != Units.Count)
                {
                    result.IsValid = false;
                    result.Errors.Add($"Labels count ({Labels.Count}) does not match Units count ({Units.Count})");
                }

                // Duplicates are grouped ignoring case and reported only as warnings, so IsValid
                // stays true; labels ["Temp", "TEMP"] give one warning naming "Temp", the first
                // spelling seen.
                var duplicateLabels = Labels.GroupBy(x => x, StringComparer.OrdinalIgnoreCase)
                                           .Where(g => g.Count() > 1)
                                           .Select(g => g.Key);

                foreach (var duplicate in duplicateLabels)
                {
                    result.Warnings.Add($"Duplicate label found: {duplicate}");
                }
            }

            return result;
        }

        public string ToJson()
        {
            // Relaxed escaping leaves characters such as angle brackets, ampersands and non-ASCII
            // text as written, unlike the default encoder used by the webpage method.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };

            // All public readable properties are written, so the computed DataPointCount and
            // HasData appear next to the message fields.
            return JsonSerializer.Serialize(this, options);
        }

        public string ToJsonWebpage()
        {
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Default
            };

            var json = JsonSerializer.Serialize(this, options);
            // Rewrites any closing script tag text in the payload so the embedded JSON can't end
            // the script element early.
            var jsonSafe = json.Replace("</script", "<\\/script");

            // The page reads the payload from the application/json script tag, parses it in the
            // browser, renders it as nested collapsible elements, and shows an error object
            // instead if parsing fails.
            string template = @"
            <!DOCTYPE html>
            <html>
            <head>
            <meta charset=""utf-8"">
            <meta http-equiv=""Cache-Control"" content=""no-store"" />
            <title>JSON Viewer</title>
            <style>
              :root {
                --bg:#0b1020; --card:#141a2f; --muted:#9aa3b2; --txt:#e9eef7;
                --line:#202741;
              }
              * { box-sizing: border-box; }
              body {
                font-family: ui-monospace, SFMono-Regular, Menlo, Consolas, 'Liberation Mono', monospace;
                font-size: 13px; line-height: 1.45;
                margin: 0; padding: 16px;
                background: var(--bg); color: var(--txt);
              }
              .toolbar { display:flex; gap:8px; margin-bottom: 12px; }
              .btn {
                background:#1b2240; border:1px solid var(--line); color:var(--txt);
                padding:6px 10px; border-radius:8px; cursor:pointer;
              }
              .btn:hover { background:#232b52; }
              #viewer { max-width: 1100px; }
              details {
                margin: 6px 0 6px 0.75em;
                background: var(--card);
                border: 1px solid var(--line);
                border-radius: 10px;
                padding: 8px 10px;
              }
              summary { cursor: pointer; outline: none; }
              .row { display:flex; gap:8px; align-items:baseline; }
              .key   { color:#7aa2ff; }
              .str   { color:#f78c6c; white-space: pre-wrap; }
              .num   { color:#c3e88d; }
              .bool  { color:#82aaff; }
              .nul   { color:#82aaff; }
              .mono  { white-space: pre-wrap; word-break: break-word; }
            </style>
            </head>
            <body>
              <div class=""toolbar"">
                <button class=""btn"" id=""expandAll"">Expand all</button>
                <button class=""btn"" id=""collapseAll"">Collapse all</button>
                <button class=""btn"" id=""copyJson"">Copy JSON</button>
              </div>

              <div id=""viewer""></div>

              <!-- Raw JSON payload (safer than stuffing into a JS string) -->
              <script id=""jsonData"" type=""application/json"">__JSON__</script>

            <script>
            // Re-entrancy guard to avoid double init on quick reloads/BFCache restores
            if (!window.__json_viewer_loaded__) {
              window.__json_viewer_loaded__ = true;

              function el(tag, cls, text) {
                var n = document.createElement(tag);
                if (cls) n.className = cls;
                if (text != null) n.textContent = text;
                return n;
              }

              function renderValue(v) {
                if (v === null) return el('span', 'nul mono', 'null');
                var t = typeof v;
                if (t === 'string') return el('span', 'str mono', JSON.stringify(v));   // keeps quotes/escapes
                if (t === 'number') return el('span', 'num mono', String(v));
                if (t === 'boolean') return el('span', 'bool mono', String(v));

                // Arrays
                if (Array.isArray(v)) {
                  var d = document.createElement('details');
                  var s = document.createElement('summary');
                  s.textContent = 'Array[' + v.length + ']';
                  d.appendChild(s);

                  var wrap = document.createElement('div');
                  for (var i = 0; i < v.length; i++) {
                    var row = el('div', 'row');
                    row.appendChild(el('span', 'key mono', '[' + i + ']:'));
                    row.appendChild(renderValue(v[i]));
                    wrap.appendChild(row);
                  }
                  d.appendChild(wrap);
                  return d;
                }

                // Objects
                if (t === 'object') {
                  var d2 = document.createElement('details');
                  var s2 = document.createElement('summary');
                  s2.textContent = 'Object';
                  d2.appendChild(s2);

                  var wrap2 = document.createElement('div');
                  var keys = Object.keys(v);
                  for (var j = 0; j < keys.length; j++) {
                    var k = keys[j];
                    var row2 = el('div', 'row');
                    row2.appendChild(el('span', 'key mono', JSON.stringify(k) + ':'));
                    row2.appendChild(renderValue(v[k]));
                    wrap2.appendChild(row2);
                  }
                  d2.appendChild(wrap2);
                  return d2;
                }

                return el('span', 'mono', String(v));
              }

              function build(jsonObj) {
                var container = document.getElementById('viewer');
                while (container.firstChild) container.removeChild(container.firstChild);
                container.appendChild(renderValue(jsonObj));
              }

              function expandAll() {
                var all = document.querySelectorAll('details');
                for (var i = 0; i < all.length; i++) all[i].open = true;
              }
              function collapseAll() {
                var all = document.querySelectorAll('details');
                for (var i = 0; i < all.length; i++) all[i].open = false;
              }
              function copyJson(jsonObj) {
                var text = JSON.stringify(jsonObj, null, 2);
                if (navigator.clipboard && navigator.clipboard.writeText) {
                  navigator.clipboard.writeText(text).then(function(){ alert('Copied to clipboard!'); }, function(){ fallbackCopy(text); });
                } else {
                  fallbackCopy(text);
                }
              }
              function fallbackCopy(text) {
                var ta = document.createElement('textarea');
                ta.value = text;
                document.body.appendChild(ta);
                ta.select();
                try { document.execCommand('copy'); alert('Copied to clipboard!'); } catch(e) {}
                document.body.removeChild(ta);
              }

              document.addEventListener('DOMContentLoaded', function() {
                // Parse from the <script type=""application/json""> tag
                var raw = document.getElementById('jsonData').textContent || '';
                var data;
                try { data = JSON.parse(raw); } catch (e) { data = { error: 'Invalid JSON', detail: String(e) }; }

                // Yield once so the browser stays responsive on reload
                setTimeout(function() {
                  build(data);
                  document.getElementById('expandAll').onclick = expandAll;
                  document.getElementById('collapseAll').onclick = collapseAll;
                  document.getElementById('copyJson').onclick = function(){ copyJson(data); };
                }, 0);
              });
            }
            </script>
            </body>
            </html>
            ";
            // Replace is ordinal and case-sensitive, so only the placeholder matches and the
            // lowercase window flag in the script is untouched; the inserted JSON is not scanned
            // again.
            string resultPage = template.Replace("__JSON__", jsonSafe);

            return resultPage;
        }
    }
}
