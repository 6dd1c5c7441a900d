/*
 * Extends the license fields with a gateway IP address, sent in JSON as gateway_ip.
 */
using System.Text.Json.Serialization;
using NLog;
namespace PumpControl.Models.OlmCon
{
    public class DownloadLicenseFileRequest : LicenseInfo
    {
        [JsonPropertyName("gateway_ip")]
        public string GatewayIP { get; set; } = string.Empty;
    }
}
