/*
 * Wraps a payload of type T under the command key inside the MelvariaCommandBase envelope.
 * System.Text.Json serializes by T as declared, so T should be the concrete command type, not a
 * base class.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class MelvariaCommand<T> : MelvariaCommandBase
{
    [JsonPropertyName("command")]
    public T Command { get; set; }

    public MelvariaCommand(T command, bool expectingResponse) : base(expectingResponse)
    {
        Command = command;
    }
}
