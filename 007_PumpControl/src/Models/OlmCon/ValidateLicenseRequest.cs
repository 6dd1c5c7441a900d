/*
 * License fields plus a module name, sent in JSON as module.
 */
using System.Text.Json.Serialization;

namespace PumpControl.Models.OlmCon
{
    public class ValidateLicenseRequest : LicenseInfo
    {
        [JsonPropertyName("module")]
        public string Module { get; set; } = string.Empty;

    }
}
