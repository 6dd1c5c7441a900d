/*
 * Builds a GET_FRAC_PUMP_PARAMETERS command for POWERTRAIN1 with an empty component name; the
 * constructor takes no arguments to change either value.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class GetPumpParameters : ControlCommandBase
{
    [JsonPropertyName("powertrain")]
    public string Powertrain { get; set; }
    
    [JsonPropertyName("componentName")]
    public string ComponentName { get; set; }
    
    public GetPumpParameters() : base("GET_FRAC_PUMP_PARAMETERS")
    {
        Powertrain = "POWERTRAIN1";
        ComponentName = "";
    }
}
