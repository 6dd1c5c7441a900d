/*
 * Maps the controller's HMI settings payload: a response wrapper around the settings, which list
 * powertrains. Each powertrain pairs an engine, transmission, pressure-test range and spare
 * sensors with the names of its fans, greaser and pump. Parts the service does not model are typed
 * as object, which System.Text.Json fills with JsonElement values so they can still be read or
 * passed on. Nested objects default to null and lists to empty, so a missing key yields an empty
 * list but a null child.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class HmiSettingsResponse
{
    [JsonPropertyName("hmiSettings")] public HmiSettings HmiSettings { get; set; } = null;
}

public class HmiSettings
{
    [JsonPropertyName("commandTimeoutMs")] public int CommandTimeoutMs { get; set; }
    [JsonPropertyName("powertrains")] public List<Powertrain> Powertrains { get; set; } = new();
    [JsonPropertyName("secondaryLanes")] public List<object> SecondaryLanes { get; set; } = new();
    [JsonPropertyName("genericComponents")] public List<object> GenericComponents { get; set; } = new();
    [JsonPropertyName("pseudoSensors")] public List<object> PseudoSensors { get; set; } = new();
    [JsonPropertyName("faultCodes")] public List<object> FaultCodes { get; set; } = new();
    /// <summary>
    /// Alarms only wraps the clear-codes menu, whose reset flag and item list are the only alarm
    /// fields mapped.
    /// </summary>
    [JsonPropertyName("alarms")] public Alarms Alarms { get; set; } = null;
}

public class Powertrain
{
    [JsonPropertyName("engine")] public Engine Engine { get; set; } = null;
    [JsonPropertyName("transmission")] public Transmission Transmission { get; set; } = null;
    [JsonPropertyName("pressureTest")] public PressureTest PressureTest { get; set; } = null;
    /// <summary>
    /// Fan controls, greaser and pump are referenced by name strings, which are empty when absent.
    /// </summary>
    [JsonPropertyName("voltageFanControlName")] public string VoltageFanControlName { get; set; } = "";
    [JsonPropertyName("pwmFanControlName")] public string PwmFanControlName { get; set; } = "";
    [JsonPropertyName("greaserName")] public string GreaserName { get; set; } = "";
    [JsonPropertyName("pumpName")] public string PumpName { get; set; } = "";

    [JsonPropertyName("configurableAlarms")]
    public List<string> ConfigurableAlarms { get; set; } = new();

    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("hmiActions")] public List<object> HmiActions { get; set; } = new();

    [JsonPropertyName("auxSensors")]
    public List<AuxSensor> AuxSensors { get; set; } = new();

    [JsonPropertyName("configurableAlarmDefinitions")]
    public List<object> ConfigurableAlarmDefinitions { get; set; } = new();

    [JsonPropertyName("features")] public List<object> Features { get; set; } = new();
}

public class Engine
{
    [JsonPropertyName("idleRpm")] public int IdleRpm { get; set; }
    [JsonPropertyName("minRpm")] public int MinRpm { get; set; }
    [JsonPropertyName("maxRpm")] public int MaxRpm { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; } = "";
}

public class Transmission
{
    [JsonIgnore]
    public short MaxGearInt
    {
        get
        {
            // MaxGear examples: "GEAR_9", "GEAR_10"
            for (var i = 11; i >= 1; i--)
            {
                // Counts down from 11 so two-digit gears match before their last digit does:
                // GEAR_11 also ends with 1, so an upward loop would return 1, while GEAR_10 is
                // found at i = 10. Anything with no trailing 1 to 11, such as an empty string,
                // falls through to 9.
                if (MaxGear.EndsWith($"{i}"))
                {
                    return (short)i;
                }
            }
            // Default if parsing fails
            return 9;
        }
    }
    
    [JsonPropertyName("hasWarmup")]
    public bool HasWarmup { get; set; }
    [JsonPropertyName("maxGear")] public string MaxGear { get; set; } = "";
    [JsonPropertyName("minGear")] public string MinGear { get; set; } = "";
    [JsonPropertyName("name")] public string Name { get; set; } = "";
}

public class PressureTest
{
    [JsonPropertyName("maxRpm")] public int MaxRpm { get; set; }
    [JsonPropertyName("minRpm")] public int MinRpm { get; set; }
}

public class Alarms
{
    [JsonPropertyName("clearCodesMenu")] public ClearCodesMenu ClearCodesMenu { get; set; } = null;
}

public class ClearCodesMenu
{
    [JsonPropertyName("resetMenu")] public bool ResetMenu { get; set; }

    [JsonPropertyName("clearCodesMenuItem")]
    public List<object> ClearCodesMenuItem { get; set; } = new();
}
