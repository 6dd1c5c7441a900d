/*
 * The pump's answer to a command: how far it got with it (NOT_YET_RECEIVED, RECEIVED_OK, ...) and why.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class CommandResponse
{
    [JsonPropertyName("commandExecutionStatus")]
    public CommandExecutionStatus CommandExecutionStatus { get; set; }
}

public class CommandExecutionStatus
{
    [JsonPropertyName("value")]
    public string Value { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }
}
