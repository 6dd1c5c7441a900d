/*
 * What a pump puts to the registration endpoint: its name (the pump id).
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class Registration
{
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
}
