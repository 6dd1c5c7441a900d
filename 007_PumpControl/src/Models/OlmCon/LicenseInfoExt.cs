/*
 * Adds a generation timestamp stored in JSON as a DT_FORMAT string, with an unserialized UTC
 * DateTime view that parses and formats that same string.
 */
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace PumpControl.Models.OlmCon
{
    public class LicenseInfoExt : LicenseInfo
    {
       
        [JsonIgnore]
        public DateTime GeneratedDateTimeUtc
        {
            get
            {
                // Parsed as UTC; a null, empty or malformed string yields default(DateTime)
                // instead of throwing.
                if(DateTime.TryParseExact(Generated, DT_FORMAT, 
                    CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime dt)) return dt;
                return default(DateTime);
            }
            set
            {
                // Formats without converting the value's Kind, so a local time is stored as its
                // local digits.
                Generated = value.ToString(DT_FORMAT);
            }
        }

        /// <summary>
        /// Unlike the inherited fields, starts as null.
        /// </summary>
        [JsonPropertyName("generated_dt")]
        public string Generated { get; set; }

    }
}
