/*
 * Maps readable names for pump-unit signals to channel strings, each made of a group word
 * ("Diagnostics" or "AnalogData"), a space, and a key. Every member is a public static string
 * field with no methods or state beyond these values, so callers read a field wherever a channel
 * string is needed. Several fields hold identical strings, so different names can resolve to the
 * same channel.
 */
namespace PumpControl.Comm.Lime;

/// <summary>
/// Because the fields are static and not readonly, an assignment anywhere in the program changes
/// the value for every reader of that field. Comparisons against these values are plain string
/// matches, so spacing and case must match exactly.
/// </summary>
public class LimeMqttChannelMapping
{
    /// <summary>
    /// This block holds lamp, kill and alarm signals. Every key in it is distinct from the rest of
    /// the class, unlike many of the telemetry entries further down.
    /// </summary>
    public static string CheckEngine = "Diagnostics checkEngine";

    public static string CheckTrans = "Diagnostics checkTrans";

    public static string CheckPump = "Diagnostics checkPump";

    public static string EKillRoad = "Diagnostics roadKill";

    public static string EKillCurb = "Diagnostics curbKill";

    public static string ExtEKillIdleN = "Diagnostics idleWarn";

    public static string Brake = "Diagnostics brake";

    public static string OvertripAlrm = "Diagnostics overTripAlrm";

    public static string TorqueConverter = "Diagnostics torqueConverter";

    public static string DieselLow = "Diagnostics dieselLow";

    public static string DefLowLamp = "Diagnostics defLowLamp";

    /// <summary>
    /// Each threshold key here has a partner below whose key adds the suffix "Settings", for
    /// example "WSPRodLoadHighThreshold" and "WSPRodLoadHighThresholdSettings". The two are
    /// separate channels, so a change to one name leaves its partner unchanged.
    /// </summary>
    public static string WSPGearBoxOilPressureLowThreshold = "Diagnostics WSPGearBoxOilPressureLowThreshold";

    public static string WSPGearBoxOilPressureHighThreshold = "Diagnostics WSPGearBoxOilPressureHighThreshold";

    public static string WSPGearBoxOilTemperatureLowThreshold = "Diagnostics WSPGearBoxOilTemperatureLowThreshold";

    public static string WSPGearBoxOilTemperatureHighThreshold = "Diagnostics WSPGearBoxOilTemperatureHighThreshold";

    public static string WSPSuctionPressureLowThreshold = "Diagnostics WSPSuctionPressureLowThreshold";

    public static string WSPSuctionPressureHighThreshold = "Diagnostics WSPSuctionPressureHighThreshold";

    public static string WSPRodLoadHighThreshold = "Diagnostics WSPRodLoadHighThreshold";


    public static string WSPGearBoxOilPressureLowThresholdSettings = "Diagnostics WSPGearBoxOilPressureLowThresholdSettings";

    public static string WSPGearBoxOilPressureHighThresholdSettings = "Diagnostics WSPGearBoxOilPressureHighThresholdSettings";

    public static string WSPGearBoxOilTemperatureLowThresholdSettings = "Diagnostics WSPGearBoxOilTemperatureLowThresholdSettings";

    public static string WSPGearBoxOilTemperatureHighThresholdSettings = "Diagnostics WSPGearBoxOilTemperatureHighThresholdSettings";

    public static string WSPSuctionPressureLowThresholdSettings = "Diagnostics WSPSuctionPressureLowThresholdSettings";

    public static string WSPSuctionPressureHighThresholdSettings = "Diagnostics WSPSuctionPressureHighThresholdSettings";

    public static string WSPRodLoadHighThresholdSettings = "Diagnostics WSPRodLoadHighThresholdSettings";

    /// <summary>
    /// GearControl has the same string as TransmissionRequestedGear, "Diagnostics gearControl", so
    /// both names refer to one channel.
    /// </summary>
    public static string GearControl = "Diagnostics gearControl";

    public static string EngineSpeedControl = "Diagnostics engspdControl";

    public static string CPumpSpeedControl = "Diagnostics hydspdControl";

    public static string OverpressureSetPoint = "Diagnostics chargePumpPressure";


    /// <summary>
    /// ITRBatteryVoltageSystem and EngineBatteryVoltage both hold "Diagnostics voltage".
    /// WorkhoursEngineRunning and EngineTotalHoursOfOperation both hold "Diagnostics engtotal".
    /// </summary>
    public static string ITRBatteryVoltageSystem = "Diagnostics voltage";

    public static string ITRBatteryVoltageStarter = "Diagnostics voltageStartCrank";

    public static string WorkhoursIgnition = "Diagnostics igniteTotal";

    public static string WorkhoursEngineRunning = "Diagnostics engtotal";

    public static string WorkhoursEngineIdle = "Diagnostics engwarmtotal";

    public static string WorkhoursEngineITR = "Diagnostics itrTotal";

    public static string WorkhoursTransmissionRunning = "Diagnostics trangdtotal";

    public static string WorkhoursTransmissionInGear = "Diagnostics trangeTotal";

    /// <summary>
    /// WorkhoursPumpRunning has the same value, "Diagnostics hydTotal", as
    /// PumpTotalHoursOfOperation and HydraulicTotalHoursOfOperation.
    /// </summary>
    public static string WorkhoursPumpRunning = "Diagnostics hydTotal";

    public static string WorkhoursPumpPERunning = "Diagnostics chgTotal";

    public static string WorkhoursPumpFERunning = "Diagnostics fedTotal";

    public static string WorkhoursReserve = "Diagnostics rtcDrift";


    /// <summary>
    /// EngineSpeedSetpoint and EngineSpeedSetpointRpm are two different channels ("rssEngineSet"
    /// and "engspdCmd"), not aliases of each other.
    /// </summary>
    public static string EngineSpeed = "Diagnostics rssEngine";

    public static string EngineSpeedSetpoint = "Diagnostics rssEngineSet";

    public static string EngineSpeedSetpointRpm = "Diagnostics engspdCmd";

    public static string EngineTorque = "Diagnostics engreal";

    public static string EngineLoad = "Diagnostics engLoad";

    public static string EngineOilPressure = "Diagnostics engPressure";

    public static string EngineOilTemperature = "Diagnostics engTemp";

    public static string EngineOilQuality = "Diagnostics engOilQuality";

    public static string EngineCrankasePressure = "Diagnostics crankcasePressure";

    public static string EngineCoolantPressure = "Diagnostics coolantPressure";

    /// <summary>
    /// This is one of three entries in the "AnalogData" group, along with PumpRate and PumpTotal.
    /// Code that splits these strings on the space will get a different group word for them.
    /// </summary>
    public static string EngineCoolantTemperature = "AnalogData tTemp";

    /// <summary>
    /// The intercooler and charge-air pairs alias each other. EngineIntercoolerPressure and
    /// EngineChargeAirPressure both hold "Diagnostics pIcIn", and both temperature fields hold
    /// "Diagnostics engChargingAirTemperature".
    /// </summary>
    public static string EngineIntercoolerPressure = "Diagnostics pIcIn";

    public static string EngineIntercoolerTemperature = "Diagnostics engChargingAirTemperature";

    public static string EngineChargeAirPressure = "Diagnostics pIcIn";

    public static string EngineChargeAirTemperature = "Diagnostics engChargingAirTemperature";

    public static string EngineFuelPressure = "Diagnostics engFuelPress";

    public static string EngineFuelTemperature = "Diagnostics tOil";

    public static string EngineFuelLevel = "Diagnostics fuele";

    public static string EngineFuelRate = "Diagnostics engFuelRate";

    public static string EngineTotalFuelUsed = "Diagnostics engFuelTotal";

    public static string EngineBatteryVoltage = "Diagnostics voltage";

    public static string EngineTotalHoursOfOperation = "Diagnostics engtotal";

    public static string EngineDefLevel = "Diagnostics defLevel";

    /// <summary>
    /// The engine, transmission and other fault groups each have an SPN, FMI and OC field. Their
    /// keys differ only by the suffix Eng, Trans or Other.
    /// </summary>
    public static string EngineSPN = "Diagnostics spnEng";

    public static string EngineFMI = "Diagnostics fmiEng";

    public static string EngineOC = "Diagnostics ocEng";


    public static string TransmissionOilPressure = "Diagnostics trangPressure";

    public static string TransmissionOilTemperature = "Diagnostics trangTemp";

    public static string TransmissionOilTemperatureTorqueConverter = "Diagnostics trangTempTC";

    public static string TransmissionOilQuality = "Diagnostics trangFluidQuality";

    public static string TransmissionInputSpeed = "Diagnostics rssIdle";

    public static string TransmissionOutputSpeed = "Diagnostics rssDrive";

    public static string TransmissionRatio = "Diagnostics trangRatio";

    /// <summary>
    /// TransmissionRequestedGear and GearControl hold the same string, while the gear feedback uses
    /// the separate key "gear".
    /// </summary>
    public static string TransmissionRequestedGear = "Diagnostics gearControl";

    public static string TransmissionCurrentGearFeedback = "Diagnostics gear";

    public static string TransmissionLockup = "Diagnostics trangLockup";

    /// <summary>
    /// The key is "trangtotal", which differs from WorkhoursTransmissionRunning ("trangdtotal") and
    /// WorkhoursTransmissionInGear ("trangeTotal"). So these three hour counters are three
    /// channels.
    /// </summary>
    public static string TransmissionTotalHoursOfOperation = "Diagnostics trangtotal";


    public static string TransSPN = "Diagnostics spnTrans";

    public static string TransFMI = "Diagnostics fmiTrans";

    public static string TransOC = "Diagnostics ocTrans";


    /// <summary>
    /// PumpPELubeOilPressure shares its string with PumpPEGearboxPressure ("chargeOilPress").
    /// PumpPELubeOilTemperature shares its string with PumpFluidTemperature ("chargeOilTemp").
    /// </summary>
    public static string PumpPELubeOilPressure = "Diagnostics chargeOilPress";

    public static string PumpPELubeOilTemperature = "Diagnostics chargeOilTemp";

    public static string PumpPELubeOilQuality = "Diagnostics chargeOilQuality";

    public static string PumpFEOilPressure = "Diagnostics fedOilPress";

    public static string PumpFEOilTemperature = "Diagnostics fedOilTemp";

    public static string PumpSuctionPressure = "Diagnostics suctionPressurev";

    /// <summary>
    /// PumpSpeed, HydraulicCPumpSpeed and HydraulicCPumpSpeedSetpoint all hold "Diagnostics
    /// hydspdCmd". CPumpSpeedControl uses the different key "hydspdControl".
    /// </summary>
    public static string PumpSpeed = "Diagnostics hydspdCmd";

    public static string PumpRate = "AnalogData instFlow";

    public static string PumpTotal = "AnalogData accFlow";

    /// <summary>
    /// PumpDischargePressure and PumpDischargePressurePrimary both hold "Diagnostics hydPressure".
    /// PumpDischargePressureBackup points to its own channel.
    /// </summary>
    public static string PumpDischargePressure = "Diagnostics hydPressure";

    public static string PumpDischargePressurePrimary = "Diagnostics hydPressure";

    public static string PumpDischargePressureBackup = "Diagnostics dischargePressureBackup";

    public static string PumpHydraulicHorsePower = "Diagnostics hyppower";

    public static string PumpTotalHoursOfOperation = "Diagnostics hydTotal";

    public static string PumpRodLoad = "Diagnostics fosLoad";

    public static string PumpRodLoadPercent = "Diagnostics fosLoadPercent";

    public static string PumpPEGearboxPressure = "Diagnostics chargeOilPress";

    public static string PumpFluidTemperature = "Diagnostics chargeOilTemp";


    /// <summary>
    /// The fan entries follow the same layout as the CPump entries below (speed, charge pressure,
    /// work pressure, setpoint, setpoint output), with keys starting "fed" instead of "hyd".
    /// </summary>
    public static string HydraulicFANSpeed = "Diagnostics fedSpd";

    public static string HydraulicFANChargePressure = "Diagnostics fedPresureCrg";

    public static string HydraulicFANWorkPressure = "Diagnostics fedPressureWork";

    public static string HydraulicFANSpeedSetpoint = "Diagnostics fedSpdCmd";

    public static string HydraulicFANSpeedSetpoinOutput = "Diagnostics fedCmdOut";


    public static string HydraulicCPumpSpeed = "Diagnostics hydspdCmd";

    public static string HydraulicCPumpChargePressure = "Diagnostics hydPressureCrg";

    public static string HydraulicCPumpWorkPressure = "Diagnostics hydPressureWork";

    /// <summary>
    /// The setpoint and the measured speed share one channel. HydraulicCPumpSpeedSetpointOutput
    /// uses the distinct key "hydCmdOut".
    /// </summary>
    public static string HydraulicCPumpSpeedSetpoint = "Diagnostics hydspdCmd";

    public static string HydraulicCPumpSpeedSetpointOutput = "Diagnostics hydCmdOut";

    public static string HydraulicValveBlockWorkPressure = "Diagnostics valblkPressureWork";


    public static string HydraulicOilTemperature = "Diagnostics hydTemp";

    public static string HydraulicOilQuality = "Diagnostics hydOilQuality";

    /// <summary>
    /// This is the third field holding "Diagnostics hydTotal", alongside WorkhoursPumpRunning and
    /// PumpTotalHoursOfOperation.
    /// </summary>
    public static string HydraulicTotalHoursOfOperation = "Diagnostics hydTotal";


    public static string OtherSPN = "Diagnostics spnOther";

    public static string OtherFMI = "Diagnostics fmiOther";

    public static string OtherOC = "Diagnostics ocOther";
}
