/*
 * Builds a REQUEST_COMMAND_STATUS command that refers back to an earlier command by its integer
 * id, serialized as origCommandId.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class ExecutionCommandStatus : ControlCommandBase
{
    [JsonPropertyName("origCommandId")]
    public int OrigCommandId { get; set; }
    
    public ExecutionCommandStatus(int originCommandId) : base("REQUEST_COMMAND_STATUS")
    {
        OrigCommandId = originCommandId;
    }
}
