/*
 * Builds a SET_POWERTRAIN_COMPONENT_PARAMETERS command for POWERTRAIN1 carrying a PumpLubeSystem
 * object under component. It shares its command name with SetFanSettings, so only the shape of the
 * component object tells the two apart in the JSON.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.

using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class SetGreaserSettings : ControlCommandBase
{
    [JsonPropertyName("component")]
    public PumpLubeSystem Component { get; set; }
    
    [JsonPropertyName("powertrain")] 
    public string Powertrain { get; set; }

    public SetGreaserSettings(PumpLubeSystem lubeSystemSettings) : base("SET_POWERTRAIN_COMPONENT_PARAMETERS")
    {
        Component = lubeSystemSettings;
        Powertrain = "POWERTRAIN1";
    }
}
