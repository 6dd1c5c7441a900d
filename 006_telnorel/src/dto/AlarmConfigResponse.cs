/*
 * Defines the JSON shape of an alarm-configuration reply, mapping the device's camelCase names
 * onto properties through JsonPropertyName attributes. TelnoRel.ReadSettings receives it from a
 * GetAlarmConfig command and stores its AlarmConfig in the pump's settings.
 */
namespace telnorel
{
    using telnorel.dto;
    using System;
    using System.Collections.Generic;

    namespace dto
    {
        public class AlarmConfigResponse
        {
            [System.Text.Json.Serialization.JsonPropertyName("alarmConfig")]
            public AlarmConfig? AlarmConfig { get; set; }

            /// <summary>
            /// Stays 0 when the reply omits it.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("status")]
            public int Status { get; set; }
        }

        public class AlarmConfig
        {
            /// <summary>
            /// Collections start empty, so a reply that omits an array yields an empty list rather
            /// than null.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("alarms")]
            public List<AlarmData> Alarms { get; set; } = [];

            [System.Text.Json.Serialization.JsonPropertyName("constraints")]
            public List<AlarmConstraint> Constraints { get; set; } = [];
        }

        public class AlarmData
        {
            [System.Text.Json.Serialization.JsonPropertyName("name")]
            public string? Name { get; set; }

            /// <summary>
            /// Nullable, so an absent flag can be told apart from false.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("disableSendingToHmi")]
            public bool? DisableSendingToHmi { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("type")]
            public string? Type { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("repeatOnEachEval")]
            public bool? RepeatOnEachEval { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("constraints")]
            public List<string> Constraints { get; set; } = [];

            [System.Text.Json.Serialization.JsonPropertyName("actions")]
            public List<AlarmAction> Actions { get; set; } = [];
        }
    }
}
