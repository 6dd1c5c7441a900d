/*
 * Sets PRESSURE_TRIP_SET_POINT on POWERTRAIN1 and writes the setpoint twice, once as the Int32
 * value and once as the double TotalCommandValue. For example, 5000 gives value 5000 and
 * TotalCommandValue 5000.0, with TotalCommandId fixed at 5.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetPressureTripSetpoint : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    [JsonPropertyName("TotalCommandValue")] 
    public double TotalCommandValue { get; set; }
    
    [JsonPropertyName("TotalCommandId")] 
    public int TotalCommandId { get; set; }
    
    public SetPressureTripSetpoint(int setpoint) : base("PRESSURE_TRIP_SET_POINT")
    {
        Value = setpoint;
        TotalCommandValue = setpoint;
        TotalCommandId = 5;
        ValueType = "Int32";
    }
}
