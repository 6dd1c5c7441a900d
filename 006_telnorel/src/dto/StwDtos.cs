/*
 * Defines the JSON shape of an error report: a list of Error entries plus a time held as a long
 * sec field and an int ms field. Errors and Time start as an empty list and a zeroed TimeDto, so
 * omitting either key leaves neither null.
 */
#pragma warning disable CS8618 // Non-nullable property must contain a non-null value when exiting constructor.

using System.Text.Json.Serialization;

namespace telnorel.dto;

public class StwErrors
{
    [JsonPropertyName("errors")] 
    public List<Error> Errors { get; set; } = [];
    
    [JsonPropertyName("time")] 
    public TimeDto Time { get; set; } = new();
}

public class TimeDto
{
    [JsonPropertyName("sec")]
    public long Sec { get; set; }

    [JsonPropertyName("ms")]
    public int Ms { get; set; }
}
