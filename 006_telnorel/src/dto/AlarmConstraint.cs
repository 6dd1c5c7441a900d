/*
 * Holds one alarm rule exchanged as JSON, with optional low and high limits that can be switched
 * off and back on without losing the last limit. The limit setters keep the outgoing non-null
 * value in a private field, and the JSON-ignored enable flags read and restore from it. For that
 * reason, toggling must go through the properties, not the fields.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class AlarmConstraint
{
    /// <summary>
    /// The previous fields change only when a non-null limit is replaced, so they survive a switch
    /// to null.
    /// </summary>
    private double? minReading = null;
    private double? maxReading = null;
    private double? previousMinReading = null;
    private double? previousMaxReading = null;

    [JsonPropertyName("registryName")]
    public string RegistryName { get; set; }

    [JsonPropertyName("registrySensorName")]
    public string RegistrySensorName { get; set; }

    [JsonPropertyName("calculatedSensor")]
    public string CalculatedSensor { get; set; }

    [JsonPropertyName("constraints")]
    public List<string> Constraints { get; set; } = [];

    [JsonPropertyName("resetDuration")]
    public int? ResetDuration { get; set; }

    [JsonPropertyName("hmiOnly")]
    public bool? HmiOnly { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("messageType")]
    public string MessageType { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("hmiName")]
    public string HmiName { get; set; }

    [JsonPropertyName("maxDuration")]
    public int? MaxDuration { get; set; }

    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("sensor")]
    public string Sensor { get; set; }

    [JsonPropertyName("alarmLevel")]
    public string AlarmLevel { get; set; }

    [JsonPropertyName("hmiSensor")]
    public string HmiSensor { get; set; }

    [JsonPropertyName("sampleType")]
    public string SampleType { get; set; }

    [JsonPropertyName("minReading")]
    public double? MinReading
    {
        get { return minReading; }
        set
        {
            // Only a non-null outgoing value is kept: setting null after 60 remembers 60, and a
            // later null-to-null set leaves it untouched.
            if (minReading != null) previousMinReading = minReading;

            minReading = value;
        }
    }

    [JsonPropertyName("maxReading")]
    public double? MaxReading
    {
        get { return maxReading; }
        set
        {
            if (maxReading != null) previousMaxReading = maxReading;

            maxReading = value;
        }
    }

    [JsonPropertyName("consecutiveBadReads")]
    public int? ConsecutiveBadReads { get; set; }

    [JsonIgnore]
    public string DescriptionOrName => !string.IsNullOrWhiteSpace(Description) ? Description : Name;

    [JsonIgnore]
    public bool MinReadingEnabled
    {
        get => MinReading.HasValue;
        set
        {
            // Trace: with a limit of 50, disabling stores 50 and sets null, and enabling restores
            // 50. A limit that was never set comes back as 0.
            if (value)
            {
                MinReading ??= previousMinReading.HasValue ? previousMinReading : 0;
            }
            else
            {
                MinReading = null;
            }
        }
    }

    [JsonIgnore]
    public bool MaxReadingEnabled
    {
        get => MaxReading.HasValue;
        set
        {
            if (value)
            {
                MaxReading ??= previousMaxReading.HasValue ? previousMaxReading : 0;
            }
            else
            {
                MaxReading = null;
            }
        }
    }
}
