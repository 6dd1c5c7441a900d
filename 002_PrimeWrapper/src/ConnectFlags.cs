/*
 * Mirrors the flag bits of an MQTT connect packet as separate booleans, each serialized under a
 * spaced JSON key and defaulting to false.
 */
using System.Text.Json.Serialization;

namespace PrimeWrapper
{
    public class ConnectFlags
    {
        [JsonPropertyName("Reserved")]
        public bool Reserved { get; set; } = false;
        [JsonPropertyName("Clean Session")]
        public bool CleanSession { get; set; } = false;
        [JsonPropertyName("Will Flag")]
        public bool WillFlag { get; set; } = false;
        /// <summary>
        /// The two-bit will QoS level is split into two booleans, one per bit.
        /// </summary>
        [JsonPropertyName("Will QoS 1")]
        public bool WillQoS1 { get; set; } = false;
        [JsonPropertyName("Will QoS 2")]
        public bool WillQoS2 { get; set; } = false;
        [JsonPropertyName("Will Retain")]
        public bool WillRetain { get; set; } = false;
        [JsonPropertyName("Password Flag")]
        public bool PasswordFlag { get; set; } = false;
        [JsonPropertyName("User Name Flag")]
        public bool UserNameFlag { get; set; } = false;
    }
}
