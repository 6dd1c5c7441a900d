/*
 * Builds a SET_SENSOR_CONFIGS command whose configs list holds exactly the one SensorConfig given;
 * timestamp stays 0.0 unless set after construction. A null argument yields a one-element list
 * containing null.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetSensorConfig : ControlCommandBase
{
    [JsonPropertyName("configs")]
    public List<SensorConfig> Configs { get; set; }
    
    [JsonPropertyName("timestamp")]
    public double Timestamp { get; set; } = 0.0;

    public SetSensorConfig(SensorConfig sensorConfig) : base("SET_SENSOR_CONFIGS")
    {
        Configs = [sensorConfig];
    }
}
