/*
 * Batch of sensor samples with a timestamp and a source label; only Time has an explicit JSON key.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class Readings
{
    [JsonPropertyName("time")] public TimeDto Time { get; set; } = new();

    public List<Reading> Samples { get; set; } = [];

    public string Source { get; set; } = string.Empty;
}
