/*
 * Carries one engine fault code as plain integers plus an alarm key, which defaults to an empty
 * string rather than null when absent from JSON.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class J1939Fault
{
    [JsonPropertyName("spn")] public int Spn { get; set; }
    [JsonPropertyName("fmi")] public int Fmi { get; set; }
    [JsonPropertyName("oc")] public int Oc { get; set; }
    [JsonPropertyName("severity")] public int Severity { get; set; }
    [JsonPropertyName("faultType")] public int FaultType { get; set; }
    [JsonPropertyName("alarmKey")] public string AlarmKey { get; set; } = "";
}
