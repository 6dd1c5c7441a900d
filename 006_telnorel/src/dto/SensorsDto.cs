#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.

using System.Text.Json.Serialization;

namespace telnorel.dto;

/// <summary>
/// Every numeric setting is nullable, so a key missing from the JSON stays null instead of becoming
/// 0.
/// </summary>
public class SensorConfig
{
    [JsonPropertyName("kfactor")]
    public double? Kfactor { get; set; }
    
    [JsonPropertyName("sensMin")]
    public double? SensMin { get; set; }
    
    [JsonPropertyName("sensMax")]
    public double? SensMax { get; set; }
    
    [JsonPropertyName("sigMin")]
    public double? SigMin { get; set; }
    
    [JsonPropertyName("sigMax")]
    public double? SigMax { get; set; }

    [JsonPropertyName("sigMinOffset")]
    public double? SigMinOffset { get; set; }
    
    [JsonPropertyName("sigMaxOffset")]
    public double? SigMaxOffset { get; set; }
    
    [JsonPropertyName("scalingFactor")]
    public double? ScalingFactor { get; set; }
    
    [JsonPropertyName("unitOfMeasure")]
    public string UnitOfMeasure { get; set; }
    
    [JsonPropertyName("description")]
    public string Description { get; set; }
    
    [JsonPropertyName("ipcId")]
    public string IpcId { get; set; }
}

public class SensorsMetadata
{
    [JsonPropertyName("sensors")]
    public List<SensorMetadata> Sensors { get; set; } = [];

    [JsonPropertyName("fileVersion")]
    public int FileVersion { get; set; } = 0;
}

public class SensorMetadata
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
    
    /// <summary>
    /// The JSON keys differ from the C# names here: unitOfMeasure fills Unit, and scale below fills
    /// Factor.
    /// </summary>
    [JsonPropertyName("unitOfMeasure")]
    public string Unit { get; set; } = string.Empty;
    
    /// <summary>
    /// A missing key leaves Factor at 1.0, Offset at 0.0 and Persist at true.
    /// </summary>
    [JsonPropertyName("scale")]
    public double Factor { get; set; } = 1.0;
    
    [JsonPropertyName("offset")]
    public double Offset { get; set; } = 0.0;
    
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; } = string.Empty;
    
    [JsonPropertyName("sampleKey")]
    public string SampleKey { get; set; } = string.Empty;
    
    [JsonPropertyName("ipcId")]
    public string IpcId { get; set; } = string.Empty;
    
    [JsonPropertyName("persist")]
    public bool Persist { get; set; } = true;
    
    [JsonPropertyName("alarmFilter")]
    public string AlarmFilter { get; set; } = string.Empty;
    
    [JsonPropertyName("constraints")]
    public string[] Constraints { get; set; } = [];
    
    [JsonPropertyName("source")] 
    public string Source { get; set; } = string.Empty;
}
