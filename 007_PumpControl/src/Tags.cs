// Names of the alarms (AlarmSettings.Name) and the texts of the alarm log lines and events.
namespace PumpControl
{
    public static class Tags
    {
        /// <summary>
        /// Each alarm name equals its constant name and has no spaces, unlike the log texts below.
        /// </summary>
        public const string EngineOilPressure = "EngineOilPressure";
        public const string EngineCoolantTemperature = "EngineCoolantTemperature";
        public const string TransmissionOilTemperature = "TransmissionOilTemperature";
        public const string PEOilPressure = "PEOilPressure";
        public const string PEOilTemperature = "PEOilTemperature";
        public const string HydraulicOilTemperature = "HydraulicOilTemperature";
        public const string BatteryVoltage = "BatteryVoltage";
        public const string LockupTimeout = "LockupTimeout";

        /// <summary>
        /// These are joined around an alarm name: this prefix, then the name, then IsNow gives
        /// "Alarm delay time of BatteryVoltage is now active", and IsOff takes IsNow's place for
        /// the off line.
        /// </summary>
        public const string AlarmDelayTimeActive = "Alarm delay time of ";
        public const string IsNow = " is now active";
        public const string IsOff = " is now off";
        public const string AlarmEvent = "Alarm";
    }
}
