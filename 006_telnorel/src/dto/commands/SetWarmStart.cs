/*
 * Sets WARM_START_REQUESTED to true; it is the only subclass here whose value is a Boolean rather
 * than an Int32.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetWarmStart : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public bool Value { get; set; }
    
    public SetWarmStart() : base("WARM_START_REQUESTED")
    {
        Value = true;
        ValueType = "Boolean";
    }
}
