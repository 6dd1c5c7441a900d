/*
 * Sets the control variable PRESSURE_TRIPPED on POWERTRAIN1 to Int32 0; the constructor takes no
 * arguments and always writes 0.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class ResetPressureTripped : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    public ResetPressureTripped() : base("PRESSURE_TRIPPED")
    {
        Value = 0;
        ValueType = "Int32";
    }
}
