/*
 * Builds a CONTROL_KEEP_ALIVE command for one powertrain, which is POWERTRAIN1 unless the caller
 * names another.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class ControlKeepAlive : ControlCommandBase
{
    [JsonPropertyName("powertrainId")] 
    public string PowertrainId { get; set; }

    public ControlKeepAlive(string powertrainId = "POWERTRAIN1") : base("CONTROL_KEEP_ALIVE")
    {
        PowertrainId = powertrainId;
    }
}
