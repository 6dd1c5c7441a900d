/*
 * Builds a GET_ALARM_CONSTRAINTS command; the constructor sets includeAlarmConfigInResponse to
 * true, and a caller can still clear it afterward.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class GetAlarmConfig : ControlCommandBase
{
    [JsonPropertyName("includeAlarmConfigInResponse")]
    public bool IncludeAlarmConfigInResponse { get; set; }
    
    public GetAlarmConfig() : base("GET_ALARM_CONSTRAINTS")
    {
        IncludeAlarmConfigInResponse = true;
    }
}
