/*
 * Builds a GET_POWERTRAIN_PARAMETERS command for one component of POWERTRAIN1, selected by a
 * component name and a component type.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class GetPowertrainParameters : ControlCommandBase
{
    [JsonPropertyName("powertrain")]
    public string Powertrain { get; set; }
    
    [JsonPropertyName("componentName")]
    public string ComponentName { get; set; }
    
    [JsonPropertyName("componentType")]
    public string ComponentType { get; set; }
    
    /// <summary>
    /// Both arguments are stored as given, with no check, so null or empty strings go straight into
    /// the JSON.
    /// </summary>
    public GetPowertrainParameters(string componenentName, string componentType) : base("GET_POWERTRAIN_PARAMETERS")
    {
        Powertrain = "POWERTRAIN1";
        ComponentName = componenentName;
        ComponentType = componentType;
    }
}
