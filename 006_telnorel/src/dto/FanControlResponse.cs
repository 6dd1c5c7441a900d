/*
 * The pump's answer to GET_POWERTRAIN_PARAMETERS for a fan control.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class FanControlResponse
{
    [JsonPropertyName("component")] public FanControl Component { get; set; }
}
