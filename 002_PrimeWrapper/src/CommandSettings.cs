/*
 * Holds a topic filter and a QoS label for JSON, where QoS is free text defaulting to "0 (At Most
 * Once)".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrimeWrapper
{
    public class CommandSettings
    {
        [JsonPropertyName("Topic Filter")]
        public string TopicFilter { get; set; } = "";
        [JsonPropertyName("QoS")]
        public string QoS { get; set; } = "0 (At Most Once)";
    }
}
