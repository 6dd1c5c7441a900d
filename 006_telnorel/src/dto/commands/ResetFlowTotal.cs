/*
 * Sets the control variable PUMP_FLOW_TOTAL on POWERTRAIN1 to Int32 0 through the
 * SET_CONTROL_VARIABLE base.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class ResetFlowTotal : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }

    public ResetFlowTotal() : base("PUMP_FLOW_TOTAL")
    {
        Value = 0;
        ValueType = "Int32";
    }
}
