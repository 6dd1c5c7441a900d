/*
 * Base of every command put to the pump's /control/command: the command id tells the pump what to do.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public abstract class ControlCommandBase
{
    [JsonPropertyName("commandId")]
    public string CommandId { get; set; }

    protected ControlCommandBase(string commandId)
    {
        CommandId = commandId;
    }
}
