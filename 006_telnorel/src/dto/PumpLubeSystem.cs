/*
 * Maps a pump lubrication system entry from JSON, with relays, switches and gear given as strings.
 * CycleDuration is the serialized value, and CycleDurationSec is a JSON-ignored view of it scaled
 * by 1000.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class PumpLubeSystem
{
    [JsonPropertyName("rotationsPerLubeCycleOff")]
    public int RotationsPerLubeCycleOff { get; set; }

    [JsonPropertyName("lubePressureSwitch")]
    public string LubePressureSwitch { get; set; }

    [JsonPropertyName("lubeProximitySwitch")]
    public string LubeProximitySwitch { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("componentType")]
    public string ComponentType { get; set; }

    [JsonPropertyName("pumpLubeType")]
    public string PumpLubeType { get; set; }

    [JsonPropertyName("lubeSystemEnableRelay")]
    public string LubeSystemEnableRelay { get; set; }

    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("lubeAlarmRelay")]
    public string LubeAlarmRelay { get; set; }

    [JsonPropertyName("onGear")]
    public string OnGear { get; set; }

    [JsonPropertyName("proximityCountsPerCycle")]
    public int ProximityCountsPerCycle { get; set; }

    [JsonPropertyName("cycleDuration")]
    public int CycleDuration { get; set; }

    [JsonIgnore]
    public int CycleDurationSec
    {
        get
        {
            // Integer division truncates: 2500 reads as 2, and writing 2 back stores 2000, so a
            // round trip drops the remainder.
            return CycleDuration / 1000;
        }
        set
        {
            CycleDuration = value * 1000;
        }
    }
}
