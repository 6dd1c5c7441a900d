/*
 * Sets SOFTWARE_INSTANT_NEUTRAL as an Int32; true sends 3 and false sends 0, not the 1 that
 * SetEKill uses for true.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetInstantNeutral : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    public SetInstantNeutral(bool value) : base("SOFTWARE_INSTANT_NEUTRAL")
    {
        Value = value ? 3 : 0;
        ValueType = "Int32";
    }
}
