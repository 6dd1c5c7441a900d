/*
 * One sample: a raw value and the sensor it came from.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class Reading
{
    [JsonPropertyName("raw")] public double Raw { get; set; }

    [JsonPropertyName("sensor")] public string Sensor { get; set; } = string.Empty;
}
