/*
 * Holds the envelope fields shared by every MelvariaCommand: a settable messageId, which is 0
 * until assigned, and an expectingResponse flag fixed at construction.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands;

public class MelvariaCommandBase
{
    [JsonPropertyName("messageId")]
    public int MessageId { get; set; }
    
    [JsonPropertyName("expectingResponse")]
    public bool ExpectingResponse { get; }
    
    public MelvariaCommandBase(bool expectingResponse)
    {
        ExpectingResponse = expectingResponse;
    }
}
