/*
 * Holds MQTT connect payload fields (will topic, will message, username, password) under JSON keys
 * containing spaces; each defaults to an empty string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrimeWrapper
{
    public class PayloadSettings
    {
        [JsonPropertyName("Will Topic")]
        public string WillTopic { get; set; } = "";
        [JsonPropertyName("Will Message")]
        public string WillMessage { get; set; } = "";
        [JsonPropertyName("Username")]
        public string Username { get; set; } = "";
        [JsonPropertyName("Password")]
        public string Password { get; set; } = "";
    }
}
