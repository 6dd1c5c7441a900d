/*
 * Maps a JSON list of calculated sensors. Each entry names a source sensor, how to interpret and
 * sample it, a calculation type, an optional sample-rate cap and a filter.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace telnorel.dto.commands
{
    public class CalculatedSensorsConfig
    {
        [JsonPropertyName("calculatedSensors")]
        public List<CalculatedSensorConfig> CalculatedSensors { get; set; } = new List<CalculatedSensorConfig>();
    }

    public class CalculatedSensorConfig
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("sensor")]
        public string Sensor { get; set; }

        [JsonPropertyName("sensorInterpretation")]
        public string SensorInterpretation { get; set; }

        [JsonPropertyName("sampleType")]
        public string SampleType { get; set; }

        [JsonPropertyName("calculationType")]
        public string CalculationType { get; set; }

        /// <summary>
        /// Nullable, so a missing maxSampleRate stays null and can be told apart from an explicit
        /// 0.
        /// </summary>
        [JsonPropertyName("maxSampleRate")]
        public int? MaxSampleRate { get; set; }

        [JsonPropertyName("filter")]
        public FilterDto Filter { get; set; }
    }

    public class FilterDto
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// Size is a non-nullable int, so a filter without a size key reads as 0.
        /// </summary>
        [JsonPropertyName("size")]
        public int Size { get; set; }
    }
}
