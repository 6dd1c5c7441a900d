/*
 * Builds a SET_POWERTRAIN_COMPONENT_PARAMETERS command for POWERTRAIN1 with a FanControl object
 * under component. SetGreaserSettings sends the same command name with a different component type.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetFanSettings : ControlCommandBase
{
    [JsonPropertyName("component")]
    public FanControl Component { get; set; }
    
    [JsonPropertyName("powertrain")] 
    public string Powertrain { get; set; }

    public SetFanSettings(FanControl fanSettings) : base("SET_POWERTRAIN_COMPONENT_PARAMETERS")
    {
        Component = fanSettings;
        Powertrain = "POWERTRAIN1";
    }
}
