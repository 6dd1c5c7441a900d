/*
 * Maps a license validation JSON reply onto properties by its snake_case keys. The four dates
 * travel as strings, and each has a DateTime wrapper excluded from JSON that parses it with
 * LicenseInfo.DT_FORMAT under the invariant culture as UTC, and writes values back in the same
 * format. A wrapper returns default(DateTime), which is DateTime.MinValue, when its string is
 * null, empty or doesn't match the format. So a missing date can't be told apart from a malformed
 * one.
 */
using System.Globalization;
using System.Text.Json.Serialization;

namespace PumpControl.Models.OlmCon
{
    public class ValidateLicenseResponse
    {
        [JsonPropertyName("company")]
        public string Company { get; set; } = string.Empty;
        [JsonPropertyName("license_id")]
        public string LicenseId { get; set; } = string.Empty;
        [JsonPropertyName("license_name")]
        public string LicenseName { get; set; } = string.Empty;
        [JsonPropertyName("module")]
        public string Module { get; set; } = string.Empty;
        /// <summary>
        /// A reply without is_valid leaves this false, so it reads as invalid.
        /// </summary>
        [JsonPropertyName("is_valid")]
        public bool IsValid { get; set; } = false;
        [JsonPropertyName("error_message")]
        public string ErrorMessage { get; set; } = string.Empty;

        [JsonIgnore]
        public DateTime SubscriptionDateTimeUtc
        {
            get
            {
                var dt = default(DateTime);
                // AssumeUniversal treats text with no zone as UTC, and AdjustToUniversal keeps the
                // result as a UTC value instead of converting it to local time.
                if (DateTime.TryParseExact(SubscriptionDt, LicenseInfo.DT_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out dt))
                    return dt;
                return default;
            }
            set
            {
                // The value is formatted as it is, with the current culture and no conversion to
                // UTC. The getter reads the text back as UTC, so only a UTC value gives back the
                // same instant.
                SubscriptionDt = value.ToString(LicenseInfo.DT_FORMAT);
            }
        }

        [JsonIgnore]
        public DateTime ExpirationDateTimeUtc
        {
            get
            {
                var dt = default(DateTime);
                if (DateTime.TryParseExact(Expiration, LicenseInfo.DT_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out dt))
                    return dt;
                return default;
            }
            set
            {
                Expiration = value.ToString(LicenseInfo.DT_FORMAT);
            }
        }

        [JsonIgnore]
        public DateTime ValidityDateTimeUtc
        {
            get
            {
                var dt = default(DateTime);
                if (DateTime.TryParseExact(Validity, LicenseInfo.DT_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out dt))
                    return dt;
                return default;
            }
            set
            {
                Validity = value.ToString(LicenseInfo.DT_FORMAT);
            }
        }

        [JsonIgnore]
        public DateTime GeneratedDateTimeUtc
        {
            get
            {
                var dt = default(DateTime);
                if (DateTime.TryParseExact(Generated, LicenseInfo.DT_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                    out dt))
                    return dt;
                return default;
            }
            set
            {
                Generated = value.ToString(LicenseInfo.DT_FORMAT);
            }
        }

        /// <summary>
        /// These four strings have no initializer, so they stay null when the JSON leaves them out.
        /// The wrappers then return default.
        /// </summary>
        [JsonPropertyName("subscription_dt")]
        public string SubscriptionDt { get; set; }

        [JsonPropertyName("expiration_dt")]
        public string Expiration { get; set; }

        [JsonPropertyName("validity_dt")]
        public string Validity { get; set; }

        [JsonPropertyName("generated_dt")]
        public string Generated { get; set; }
    }
}
