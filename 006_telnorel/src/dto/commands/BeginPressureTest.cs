/*
 * Builds a BEGIN_PRESSURE_TEST command carrying a duration in milliseconds, a target RPM and a
 * target gear, always aimed at POWERTRAIN1.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class BeginPressureTest : ControlCommandBase
{
    [JsonPropertyName("durationMs")]
    public int DurationMs { get; set; }
    
    [JsonPropertyName("targetRpm")]
    public int TargetRpm { get; set; }
    
    [JsonPropertyName("targetGear")]
    public int TargetGear { get; set; }
    
    [JsonPropertyName("powertrainId")] 
    public string PowertrainId { get; set; }
    
    /// <summary>
    /// The arguments run rpm, duration, gear, unlike the property order, and all three are ints, so
    /// swapped arguments still compile.
    /// </summary>
    public BeginPressureTest(int rpm, int durationMs, int gear) : base("BEGIN_PRESSURE_TEST")
    {
        PowertrainId = "POWERTRAIN1";
        DurationMs = durationMs;
        TargetRpm = rpm;
        TargetGear = gear;
    }
}
