/*
 * The pump's answer to GET_POWERTRAIN_PARAMETERS for its lube system.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class PumpLubeSystemResponse
{
    [JsonPropertyName("component")] public PumpLubeSystem PumpLubeSystem { get; set; }
}
