/*
 * Plain container for pump factors, alarm limits and trip settings read from an instrument
 * configuration file; fields the file lacks stay 0 or false.
 */
namespace PrimeWrapper
{
    public class LogicConfig
    {
        public float GearRatio { get; set; }
        public float NumberOfTeeth { get; set; }
        public float Efficiency { get; set; }
        public float Diameter { get; set; }
        public float NumberOfPlungers { get; set; }
        public float Stroke { get; set; }
        public float OvertripStpt { get; set; }
        public float DumpValveTime { get; set; }
        public float LubeTempAlrm { get; set; }
        public float LubePsiAlrm { get; set; }
        public float TorqConvTempStpt { get; set; }
        public bool IdleOnLowLubePress { get; set; }
        public float MaxRodLoad { get; set; }
        public float LowDischTrip { get; set; }
        public float LubeOffSpeedLimit { get; set; }
        public float MinSuctPsiThres { get; set; }
        public bool MinSuctPsiThresEnabled { get; set; }
        public bool AllowShiftInLockup { get; set; }
        public int AstmEngineSpeedAccelerationRateLimit { get; set; }
        /// <summary>
        /// Set by the parser: true whenever the XML itself parsed, even if some values were absent
        /// and left at their defaults.
        /// </summary>
        public bool ParseSuccessful { get; set; }
    }
}
