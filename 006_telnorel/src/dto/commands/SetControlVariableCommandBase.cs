/*
 * Shared base for SET_CONTROL_VARIABLE commands. Each subclass passes its variable id, sets
 * ValueType and adds its own value property under the value key, while the powertrain is fixed to
 * POWERTRAIN1. ValueType stays empty if a subclass never sets it.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.

using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public abstract class SetControlVariableCommandBase : ControlCommandBase
{
    [JsonPropertyName("variableId")]
    public string VariableId { get; set; }
    
    [JsonPropertyName("powertrainId")]
    public string PowertrainId { get; set; }
    
    [JsonPropertyName("valueType")]
    public string ValueType { get; set; } = "";

    protected SetControlVariableCommandBase(string variableId) : base("SET_CONTROL_VARIABLE")
    {
        PowertrainId = "POWERTRAIN1";
        VariableId = variableId;
    }
}
