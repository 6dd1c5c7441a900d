/*
 * The pump's active J1939 DM1 faults with the time they were sent.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class Dm1Messages
{
    [JsonPropertyName("faults")] public List<J1939Fault> Faults { get; set; } = [];

    [JsonPropertyName("time")] public TimeDto Time { get; set; } = new();
}
