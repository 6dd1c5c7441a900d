/*
 * Builds a SET_FRAC_PUMP_PARAMETERS command for PUMP1 on POWERTRAIN1 by copying cylinders, bore,
 * stroke, efficiency and gear ratio from a PumpParameters object. These fields are nullable, so a
 * value left null goes out as JSON null unless the serializer is set to skip nulls.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetPumpParameters : ControlCommandBase
{
    [JsonPropertyName("componentName")]
    public string ComponentName { get; set; }
    
    [JsonPropertyName("powertrain")]
    public string Powertrain { get; set; }
    
    [JsonPropertyName("cylinders")]
    public int? Cylinders { get; set; }
    
    [JsonPropertyName("bore")]
    public double? Bore { get; set; }
    
    [JsonPropertyName("stroke")]
    public double? Stroke { get; set; }
    
    [JsonPropertyName("efficiency")]
    public double? Efficiency { get; set; }
    
    [JsonPropertyName("gearRatio")]
    public double? GearRatio { get; set; }
    
    /// <summary>
    /// A null pumpParameters throws NullReferenceException at the first copy, after the fixed names
    /// are already set.
    /// </summary>
    public SetPumpParameters(PumpParameters pumpParameters) : base("SET_FRAC_PUMP_PARAMETERS")
    {
        Powertrain = "POWERTRAIN1";
        ComponentName = "PUMP1";
        
        this.Cylinders = pumpParameters.Cylinders;
        this.Bore = pumpParameters.Bore;
        this.Stroke = pumpParameters.Stroke;
        this.Efficiency = pumpParameters.Efficiency;
        this.GearRatio = pumpParameters.GearRatio;
    }
}
