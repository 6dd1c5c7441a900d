/*
 * Command payloads that each pass a fixed command string to ControlCommandBase and carry
 * JSON-named fields holding the values to send.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto.commands
{
    public class SetDgbModeSetPoint : ControlCommandBase
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("value")]
        public float Value { get; set; }

        /// <summary>
        /// Name is fixed, so this command only ever targets ENGINE_DGB_MODE_SET_POINT under the
        /// SET_MAINBOARD_READING_VALUE string; callers supply only the float.
        /// </summary>
        public SetDgbModeSetPoint(float value) : base("SET_MAINBOARD_READING_VALUE")
        {
            Name = "ENGINE_DGB_MODE_SET_POINT";
            Value = value;
        }
    }

    public class SetOutputValue : ControlCommandBase
    {
        [JsonPropertyName("outputId")]
        public string OutputId { get; set; }

        [JsonPropertyName("value")]
        public int Value { get; set; }

        public SetOutputValue(string outputId, int value) : base("SET_OUTPUT_VALUE")
        {
            OutputId = outputId;
            Value = value;
        }
    }

    public class SetPidSetpoint : ControlCommandBase
    {
        [JsonPropertyName("pidId")]
        public string PidId { get; set; }

        [JsonPropertyName("value")]
        public float Value { get; set; }

        public SetPidSetpoint(PidIds pidId, float value) : base("SET_PID_SETPOINT")
        {
            // The enum is stored by its member name, so CPUMP_01_PIDCONTROL is carried as that
            // text rather than as its numeric value 0.
            PidId = pidId.ToString();
            Value = value;
        }

        public enum PidIds
        {
            CPUMP_01_PIDCONTROL
        }
    }
}
