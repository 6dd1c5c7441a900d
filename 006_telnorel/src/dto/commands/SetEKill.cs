/*
 * Sets SOFTWARE_EKILL as an Int32, mapping the flag to a number: true sends 1 and false sends 0.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetEKill : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    public SetEKill(bool value) : base("SOFTWARE_EKILL")
    {
        Value = value ? 1 : 0;
        ValueType = "Int32";
    }
}
