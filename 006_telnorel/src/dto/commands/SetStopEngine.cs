/*
 * Sets SOFTWARE_STOP_ENGINE to Int32 1, with TotalCommandId fixed at 2 and TotalCommandValue at
 * 0.0.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetStopEngine : SetControlVariableCommandBase
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
    
    /// <summary>
    /// This property has no JsonPropertyName, so its JSON key follows the serializer's naming
    /// policy rather than a fixed name.
    /// </summary>
    public double TotalCommandValue { get; set; }
    
    [JsonPropertyName("TotalCommandId")] 
    public int TotalCommandId { get; set; }
    
    public SetStopEngine() : base("SOFTWARE_STOP_ENGINE")
    {
        Value = 1;
        ValueType = "Int32";
        TotalCommandValue = 0.0;
        TotalCommandId = 2;
    }
}
