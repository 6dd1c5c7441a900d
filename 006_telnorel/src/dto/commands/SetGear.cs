/*
 * Sets TRANS_GEAR_CONTROL_REQUEST on POWERTRAIN1 to the given gear as an Int32, with no range
 * check on the value.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetGear : SetControlVariableCommandBase
{
    [JsonPropertyName("value")] 
    public int Value { get; set; }

    public SetGear(int gear) : base("TRANS_GEAR_CONTROL_REQUEST")
    {
        Value = gear;
        ValueType = "Int32";
    }
}
