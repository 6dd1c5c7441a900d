/*
 * Base license record shared by the request and extended license types, mapping four string fields
 * to snake_case JSON names, each defaulting to empty rather than null.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace PumpControl.Models.OlmCon
{
    public class LicenseInfo
    {
        /// <summary>
        /// Fourteen-digit timestamp layout from year down to seconds, read and written by
        /// LicenseInfoExt.
        /// </summary>
        public static string DT_FORMAT = "yyyyMMddHHmmss";
        [JsonPropertyName("license_id")]
        public string LicenseId { get; set; } = string.Empty;
        [JsonPropertyName("hardware_code")]
        public string HardwareCode { get; set; } = string.Empty;
        [JsonPropertyName("device_name")]
        public string DeviceName { get; set; } = string.Empty;
        [JsonPropertyName("software_version")]
        public string SoftwareVersion { get; set; } = string.Empty;
    }
}
