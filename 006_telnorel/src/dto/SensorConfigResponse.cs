/*
 * The pump's answer to GET_CURRENT_SENSOR_CONFIG.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class SensorConfigResponse
{
    [JsonPropertyName("configs")] public List<SensorConfig> Configs { get; set; } = [];
}
