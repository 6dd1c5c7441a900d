/*
 * Maps a pump's parameter entry from JSON. Every numeric field is nullable, so absent keys stay
 * null.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class PumpParameters
{
    /// <summary>
    /// The key spells unitsMultiplier in lower case after flowRate, unlike the property name. The
    /// attribute string must match the payload exactly, so it must stay as written.
    /// </summary>
    [JsonPropertyName("flowRateunitsMultiplier")]
    public double? FlowRateUnitsMultiplier { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("componentType")]
    public string ComponentType { get; set; }

    [JsonPropertyName("hhpRateunitsMultiplier")]
    public double? HhpRateUnitsMultiplier { get; set; }

    [JsonPropertyName("peLubeTempRange")]
    public string PeLubeTempRange { get; set; }

    [JsonPropertyName("peLubePressRange")]
    public string PeLubePressRange { get; set; }

    [JsonPropertyName("cylinders")]
    public int? Cylinders { get; set; }

    [JsonPropertyName("bore")]
    public double? Bore { get; set; }

    [JsonPropertyName("stroke")]
    public double? Stroke { get; set; }

    [JsonPropertyName("efficiency")]
    public double? Efficiency { get; set; }

    [JsonPropertyName("gearRatio")]
    public double? GearRatio { get; set; }
}
