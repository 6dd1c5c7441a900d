/*
 * Sets SOFTWARE_REQUESTED_RPM on POWERTRAIN1 to the given rpm as an Int32; zero or negative values
 * pass through unchecked.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetRequestedRPM : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    public SetRequestedRPM(int rpm) : base("SOFTWARE_REQUESTED_RPM")
    {
        Value = rpm;
        ValueType = "Int32";
    }
}
