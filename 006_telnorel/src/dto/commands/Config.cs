/*
 * Plain JSON-mapped classes describe powertrain configuration, with no logic of their own.
 * PowertrainsConfig is the root and holds a list of PowertrainConfig. Each powertrain nests one
 * ControlPanelDto and a list of ComponentDto. The panel builds on SwitchDto, GearSelectorDto and
 * ThrottleDto, and the last two each wrap an AxisDto. ComponentDto uses GearRelayCodeDto and
 * GearRatioDto lists for its transmission settings. Relays, sensors and LEDs are referenced only
 * by string values, so any link between these objects and real hardware is made outside these
 * classes.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace telnorel.dto.commands
{
    /// <summary>
    /// The list starts empty, so a document without a powertrains key deserializes to zero
    /// powertrains rather than a null list.
    /// </summary>
    public class PowertrainsConfig
    {
        [JsonPropertyName("powertrains")]
        public List<PowertrainConfig> Powertrains { get; set; } = new List<PowertrainConfig>();
    }

    /// <summary>
    /// One powertrain: its control panel, its relay and timing settings, and the components it
    /// drives. Its int and bool members are non-nullable, so a missing key reads as 0 or false and
    /// cannot be told apart from an explicit zero or false.
    /// </summary>
    public class PowertrainConfig
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("controlPanel")]
        public ControlPanelDto ControlPanel { get; set; }

        /// <summary>
        /// Relay references here are plain strings; this class does no lookup or validation on
        /// them.
        /// </summary>
        [JsonPropertyName("engineEnableRelay")]
        public string EngineEnableRelay { get; set; }

        [JsonPropertyName("ekillRelay")]
        public string EkillRelay { get; set; }

        /// <summary>
        /// Non-nullable bool, so leaving out ekillOnState means false.
        /// </summary>
        [JsonPropertyName("ekillOnState")]
        public bool EkillOnState { get; set; }

        /// <summary>
        /// Durations and delays are plain ints with no unit stated in these classes, and a missing
        /// key gives 0.
        /// </summary>
        [JsonPropertyName("ekillRelayOnDuration")]
        public int EkillRelayOnDuration { get; set; }

        [JsonPropertyName("ekillDelay")]
        public int EkillDelay { get; set; }

        [JsonPropertyName("ekillFirst")]
        public bool EkillFirst { get; set; }

        /// <summary>
        /// A sensor reference kept as a string, like the relay fields above.
        /// </summary>
        [JsonPropertyName("dischargePressureSensor")]
        public string DischargePressureSensor { get; set; }
        
        [JsonPropertyName("delayBeforeParkAfterStart")]
        public int DelayBeforeParkAfterStart { get; set; }

        [JsonPropertyName("maxControlHeartBeatInterval")]
        public int MaxControlHeartBeatInterval { get; set; }
        
        [JsonPropertyName("defaultPressureTrip")]
        public int DefaultPressureTrip { get; set; }
        
        [JsonPropertyName("minDischargePressureSensorUa")]
        public int MinDischargePressureSensorUa { get; set; }

        [JsonPropertyName("stopEngineRpm")]
        public int StopEngineRpm { get; set; }

        [JsonPropertyName("stopEngineMaxTime")]
        public int StopEngineMaxTime { get; set; }
        
        [JsonPropertyName("restrictStopEngineToPorN")]
        public bool RestrictStopEngineToPorN { get; set; }
        
        [JsonPropertyName("engineDisableDelay")]
        public int EngineDisableDelay { get; set; }

        /// <summary>
        /// Starts as an empty list, so a powertrain with no components key iterates as empty rather
        /// than throwing on null.
        /// </summary>
        [JsonPropertyName("components")]
        public List<ComponentDto> Components { get; set; } = new List<ComponentDto>();
    }

    /// <summary>
    /// Switches share SwitchDto, while the gear selector and throttle each carry an AxisDto. None
    /// of these sub-objects has an initializer, so a missing key leaves it null and readers must
    /// check before dereferencing.
    /// </summary>
    public class ControlPanelDto
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("requireMainPowerOffBeforeStart")]
        public bool RequireMainPowerOffBeforeStart { get; set; }

        [JsonPropertyName("ekillSwitch")]
        public SwitchDto EkillSwitch { get; set; }

        [JsonPropertyName("instantNeutralSwitch")]
        public SwitchDto InstantNeutralSwitch { get; set; }

        [JsonPropertyName("gearSelector")]
        public GearSelectorDto GearSelector { get; set; }

        [JsonPropertyName("instantIdleSwitch")]
        public SwitchDto InstantIdleSwitch { get; set; }

        [JsonPropertyName("throttle")]
        public ThrottleDto Throttle { get; set; }

        [JsonPropertyName("operatorPresentSwitch")]
        public SwitchDto OperatorPresentSwitch { get; set; }

        /// <summary>
        /// LED references are strings, null when their key is absent.
        /// </summary>
        [JsonPropertyName("checkEngineLed")]
        public string CheckEngineLed { get; set; }

        [JsonPropertyName("stopEngineLed")]
        public string StopEngineLed { get; set; }

        [JsonPropertyName("checkPowerEndLed")]
        public string CheckPowerEndLed { get; set; }

        /// <summary>
        /// Both lamp lists start empty, so a panel without these keys yields empty lists, not null.
        /// </summary>
        [JsonPropertyName("engineLamps")]
        public List<string> EngineLamps { get; set; } = new List<string>();

        [JsonPropertyName("transmissionLamps")]
        public List<string> TransmissionLamps { get; set; } = new List<string>();
    }

    /// <summary>
    /// Reused for panel switches, for ComponentDto.Rigsaver1 and for
    /// ComponentDto.TorqueConverterLockupSensor, so a change here affects all three.
    /// </summary>
    public class SwitchDto
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("sensor")]
        public string Sensor { get; set; }

        /// <summary>
        /// ActiveState is a required-style bool that defaults to false, while both thresholds below
        /// are nullable and stay null when omitted.
        /// </summary>
        [JsonPropertyName("activeState")]
        public bool ActiveState { get; set; }

        /// <summary>
        /// Nullable doubles, so an omitted threshold is null rather than 0.0.
        /// </summary>
        [JsonPropertyName("offThreshold")]
        public double? OffThreshold { get; set; }

        [JsonPropertyName("onThreshold")]
        public double? OnThreshold { get; set; }
        
        [JsonPropertyName("onAlarmStayCurrent")]
        public bool OnAlarmStayCurrent { get; set; }
    }

    /// <summary>
    /// Both thresholds are non-nullable ints, so each reads as 0 when its key is missing.
    /// </summary>
    public class GearSelectorDto
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("axis")]
        public AxisDto Axis { get; set; }

        [JsonPropertyName("shiftThreshold")]
        public int ShiftThreshold { get; set; }

        [JsonPropertyName("resetThreshold")]
        public int ResetThreshold { get; set; }
    }

    /// <summary>
    /// Pairs a throttle type string with an axis and two int counters that default to 0.
    /// </summary>
    public class ThrottleDto
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("axis")]
        public AxisDto Axis { get; set; }

        [JsonPropertyName("rpmRequestCount")]
        public int RpmRequestCount { get; set; }

        [JsonPropertyName("rpmIncrement")]
        public int RpmIncrement { get; set; }
    }

    /// <summary>
    /// Shared by GearSelectorDto and ThrottleDto. The statuses and the position are kept as
    /// strings, and only PositionCount is numeric.
    /// </summary>
    public class AxisDto
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("forwardAxisStatus")]
        public string ForwardAxisStatus { get; set; }

        [JsonPropertyName("backAxisStatus")]
        public string BackAxisStatus { get; set; }

        [JsonPropertyName("neutralStatus")]
        public string NeutralStatus { get; set; }

        [JsonPropertyName("axisPosition")]
        public string AxisPosition { get; set; }

        [JsonPropertyName("positionCount")]
        public int PositionCount { get; set; }
    }

    /// <summary>
    /// One flat class covers every component kind. Every value-type field is nullable, so keys that
    /// do not apply to a given component stay null instead of turning into 0 or false.
    /// </summary>
    public class ComponentDto
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("componentType")]
        public string ComponentType { get; set; }

        [JsonPropertyName("engineType")]
        public string EngineType { get; set; }

        /// <summary>
        /// RPM limits are nullable ints; an entry that omits them keeps null, which is distinct
        /// from a limit of 0.
        /// </summary>
        [JsonPropertyName("offRPM")]
        public int? OffRPM { get; set; }

        [JsonPropertyName("engineMinTargetRPM")]
        public int? EngineMinTargetRPM { get; set; }

        [JsonPropertyName("engineMaxTargetRPM")]
        public int? EngineMaxTargetRPM { get; set; }

        [JsonPropertyName("pressureTestMaxRPM")]
        public int? PressureTestMaxRPM { get; set; }

        /// <summary>
        /// Uses the shared SwitchDto shape; it is null when the key is absent.
        /// </summary>
        [JsonPropertyName("rigsaver1")]
        public SwitchDto Rigsaver1 { get; set; }

        [JsonPropertyName("cylinders")]
        public int? Cylinders { get; set; }

        [JsonPropertyName("bore")]
        public double? Bore { get; set; }

        [JsonPropertyName("stroke")]
        public double? Stroke { get; set; }

        [JsonPropertyName("efficiency")]
        public double? Efficiency { get; set; }

        /// <summary>
        /// A single nullable ratio on the component, separate from the per-gear GearRatios list
        /// further down.
        /// </summary>
        [JsonPropertyName("gearRatio")]
        public double? GearRatio { get; set; }

        /// <summary>
        /// System.Text.Json matches property names case-sensitively by default, so the lowercase u
        /// in this key must appear exactly so in the document.
        /// </summary>
        [JsonPropertyName("flowRateunitsMultiplier")]
        public double? FlowRateunitsMultiplier { get; set; }

        [JsonPropertyName("hhpRateunitsMultiplier")]
        public double? HhpRateunitsMultiplier { get; set; }

        /// <summary>
        /// Ranges are kept as single strings; this class does not split or parse them.
        /// </summary>
        [JsonPropertyName("peLubeTempRange")]
        public string PeLubeTempRange { get; set; }

        [JsonPropertyName("peLubePressRange")]
        public string PeLubePressRange { get; set; }

        [JsonPropertyName("pumpLubeType")]
        public string PumpLubeType { get; set; }

        [JsonPropertyName("onGear")]
        public string OnGear { get; set; }

        [JsonPropertyName("enableRelay")]
        public string EnableRelay { get; set; }

        [JsonPropertyName("onDuration")]
        public int? OnDuration { get; set; }

        [JsonPropertyName("offDuration")]
        public int? OffDuration { get; set; }

        [JsonPropertyName("miscType")]
        public string MiscType { get; set; }

        /// <summary>
        /// Nullable here, unlike SwitchDto.ActiveState, so a component without the key keeps null
        /// rather than false.
        /// </summary>
        [JsonPropertyName("activeState")]
        public bool? ActiveState { get; set; }

        // Transmission Fields
        [JsonPropertyName("transmissionType")]
        public string TransmissionType { get; set; }

        [JsonPropertyName("maxParkRpm")]
        public int? MaxParkRpm { get; set; }

        [JsonPropertyName("parkSafeShiftRpm")]
        public int? ParkSafeShiftRpm { get; set; }

        [JsonPropertyName("maxShiftRpm")]
        public int? MaxShiftRpm { get; set; }

        [JsonPropertyName("minGear")]
        public string MinGear { get; set; }

        [JsonPropertyName("maxGear")]
        public string MaxGear { get; set; }

        [JsonPropertyName("maxRelativeGearRequest")]
        public int? MaxRelativeGearRequest { get; set; }

        [JsonPropertyName("lockupDisableRelay")]
        public string LockupDisableRelay { get; set; }

        /// <summary>
        /// A nullable flag stored alongside the lockupDisableRelay string above.
        /// </summary>
        [JsonPropertyName("lockupDisableThroughJ1939")]
        public bool? LockupDisableThroughJ1939 { get; set; }

        [JsonPropertyName("instantNeutralRelay")]
        public string InstantNeutralRelay { get; set; }

        /// <summary>
        /// Nullable bool, so an omitted on-state is null rather than false.
        /// </summary>
        [JsonPropertyName("instantNeutralOnState")]
        public bool? InstantNeutralOnState { get; set; }

        [JsonPropertyName("maxRequestDuration")]
        public int? MaxRequestDuration { get; set; }

        [JsonPropertyName("warmupEnabled")]
        public bool? WarmupEnabled { get; set; }

        [JsonPropertyName("warmupGear")]
        public string WarmupGear { get; set; }

        [JsonPropertyName("finalInstantNeutralGear")]
        public string FinalInstantNeutralGear { get; set; }
        
        [JsonPropertyName("maxShiftFromNeutralRPM")]
        public int? MaxShiftFromNeutralRPM { get; set; }

        [JsonPropertyName("provideTransLockup")]
        public bool? ProvideTransLockup { get; set; }

        [JsonPropertyName("lockupShiftInhibitMode")]
        public string LockupShiftInhibitMode { get; set; }
        
        /// <summary>
        /// Uses the same SwitchDto shape as the panel switches, including its thresholds.
        /// </summary>
        [JsonPropertyName("torqueConverterLockupSensor")]
        public SwitchDto TorqueConverterLockupSensor { get; set; }

        [JsonPropertyName("outputShaftSpeedSensor")]
        public string OutputShaftSpeedSensor { get; set; }

        [JsonPropertyName("initialGearAfterNeutral")]
        public string InitialGearAfterNeutral { get; set; }

        [JsonPropertyName("unexpectedGearAlarmHoldTime")]
        public int? UnexpectedGearAlarmHoldTime { get; set; }

        /// <summary>
        /// A nullable double, so an absent tolerance is null rather than 0 percent.
        /// </summary>
        [JsonPropertyName("calculatedGearRpmTolerancePercent")]
        public double? CalculatedGearRpmTolerancePercent { get; set; }

        [JsonPropertyName("treatNeutralGearsAsHighestGear")]
        public bool? TreatNeutralGearsAsHighestGear { get; set; }

        /// <summary>
        /// Unlike most lists in this file, this has no initializer, so a missing key leaves null
        /// instead of an empty list.
        /// </summary>
        [JsonPropertyName("gearRelayChannels")]
        public List<string> GearRelayChannels { get; set; }

        /// <summary>
        /// Each entry maps one gear string to its relay list; the list itself is null when the key
        /// is absent.
        /// </summary>
        [JsonPropertyName("gearRelayCodes")]
        public List<GearRelayCodeDto> GearRelayCodes { get; set; }

        /// <summary>
        /// Per-gear ratios, also null rather than empty when the key is missing.
        /// </summary>
        [JsonPropertyName("gearRatios")]
        public List<GearRatioDto> GearRatios { get; set; }

        [JsonPropertyName("maxUpshiftEngineLoad")]
        public int? MaxUpshiftEngineLoad { get; set; }

        [JsonPropertyName("maxDownshiftRpm")]
        public int? MaxDownshiftRpm { get; set; }

        [JsonPropertyName("shiftDelay")]
        public int? ShiftDelay { get; set; }
    }

    /// <summary>
    /// Pairs one gear with the relays listed for it; Relays starts empty, so an entry without that
    /// key has no relays instead of a null list.
    /// </summary>
    public class GearRelayCodeDto
    {
        [JsonPropertyName("gear")]
        public string Gear { get; set; }

        [JsonPropertyName("relays")]
        public List<string> Relays { get; set; } = new List<string>();
    }

    /// <summary>
    /// Ratio is a non-nullable double, so an entry missing the ratio key reads as 0.0.
    /// </summary>
    public class GearRatioDto
    {
        [JsonPropertyName("gear")]
        public string Gear { get; set; }

        [JsonPropertyName("ratio")]
        public double Ratio { get; set; }
    }
}
