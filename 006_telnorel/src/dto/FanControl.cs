/*
 * Describes one fan control entry read from JSON, used by pump settings for both the PWM fan and
 * the voltage fan. Every value is nullable, so a key missing from the payload stays null and can
 * be told apart from false or zero.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class FanControl
{
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("activatedValue")] public int? ActivatedValue { get; set; }
    [JsonPropertyName("enabled")] public bool? Enabled { get; set; }
    [JsonPropertyName("activatedOutput")] public string ActivatedOutput { get; set; }
    [JsonPropertyName("fanControlType")] public string FanControlType { get; set; }
    [JsonPropertyName("failOn")] public bool? FailOn { get; set; }
    /// <summary>
    /// Output bounds are independent nullable values, and nothing here checks that MinOutput is
    /// below MaxOutput.
    /// </summary>
    [JsonPropertyName("minOutput")] public int? MinOutput { get; set; }
    [JsonPropertyName("componentType")] public string ComponentType { get; set; }
    [JsonPropertyName("output")] public string Output { get; set; }
    [JsonPropertyName("constantOn")] public bool? ConstantOn { get; set; }
    [JsonPropertyName("invertedRange")] public bool? InvertedRange { get; set; }
    [JsonPropertyName("maxOutput")] public int? MaxOutput { get; set; }
    [JsonPropertyName("booleanFanControl")] public bool? BooleanFanControl { get; set; }
    [JsonPropertyName("deactivatedValue")] public int? DeactivatedValue { get; set; }
    [JsonPropertyName("cooldownTimeoutMs")] public int? CooldownTimeoutMs { get; set; }
    [JsonPropertyName("lowTemperature")] public double? LowTemperature { get; set; }
    [JsonPropertyName("highTemperature")] public double? HighTemperature { get; set; }
    /// <summary>
    /// These three hold string references rather than objects, and nothing in this type resolves
    /// them.
    /// </summary>
    [JsonPropertyName("temperatureReading")] public string TemperatureReading { get; set; }
    [JsonPropertyName("temperatureAlarmConstraint")] public string TemperatureAlarmConstraint { get; set; }
    [JsonPropertyName("cooldownConstraint")] public string CooldownConstraint { get; set; }
}
