/*
 * Holds the display, template and component names for one secondary lane as JSON-mapped strings
 * that start empty rather than null.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto
{
    public class SecondaryLane
    {
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; } = "";

        [JsonPropertyName("templateName")]
        public string TemplateName { get; set; } = "";

        [JsonPropertyName("componentName")]
        public string ComponentName { get; set; } = "";
    }
}
