/*
 * The pump's answer to GET_FRAC_PUMP_PARAMETERS.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class PumpParametersResponse
{
    [JsonPropertyName("pumpParameters")] public PumpParameters PumpParameters { get; set; }
}
