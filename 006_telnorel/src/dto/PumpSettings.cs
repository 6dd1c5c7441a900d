/*
 * Gathers one pump's configuration and narrows it for display. Computed lists pick alarm
 * constraints by name and sensors by description from fixed allow-lists, returned in allow-list
 * order. Spare channels come from the wrapped MelvariaPump rather than from this object, so they appear
 * only when that pump and its settings are present. The filtered lists are not serialized.
 */
using System.Text.Json.Serialization;

namespace telnorel.dto;

public class PumpSettings
{
    /// <summary>
    /// Names are checked against AlarmConstraint.Name, and their order here sets the order of the
    /// result.
    /// </summary>
    private static readonly string[] ALARM_FILTER =
    [
        // Instant Brake
        "DriveShaftCoverRemovedInstantBrake",
        // Instant Neutral
        "lubePressInstantNeutral",
        "lubeTempInstantNeutral",
        "transmissionPressureInstantNeutral",
        "transmissionTempInstantNeutral",
        // Warning
        "lubePressWarning",
        "suctionPressureWarning",
        "transmissionOilFilterDP",
        "transmissionPressureWarning",
        "transmissionTempWarning",
    ];

    /// <summary>
    /// Entries are matched against Description, and the SPARE entries equal those seeded by
    /// MelvariaPumpSettings.
    /// </summary>
    private static readonly string[] SENSOR_FILTER =
    [
        // Fixed Sensors
        "SUCTION PRESS",
        "DISCHARGE PRESS",
        "TRANS LUBE PRESS",
        "PWR END LUBE PRESS",
        "PWR END LUBE TEMP",
        // Spare Sensors
        "SPARE 1",
        "SPARE 2",
        "SPARE 3",
        "SPARE 4",
    ];

    private MelvariaPump MelvariaPump { get; set; }

    public PumpSettings(MelvariaPump melvariaPump)
    {
        this.MelvariaPump = melvariaPump;
    }

    public AlarmConfig AlarmConfig { get; set; }

    public List<SensorConfig> SensorConfig { get; set; }
    /// <summary>
    /// Null when MelvariaPump or its settings are null; otherwise it returns that pump's own list
    /// object.
    /// </summary>
    public List<SensorConfigExtended> SpareChannels => this.MelvariaPump?.MelvariaPumpSettings?.SpareChannels;

    public PumpParameters PumpParameters { get; set; }

    public PumpLubeSystem LubeSystem { get; set; }

    public FanControl PwmFanControl { get; set; }

    public FanControl VoltageFanControl { get; set; }

    [JsonIgnore]
    public List<AlarmConstraint> AlarmConstraints
    {
        get
        {
            var alarmConstraints = new List<AlarmConstraint>();

            if (AlarmConfig?.Constraints?.Any() is true)
            {
                if (ALARM_FILTER?.Any() is true)
                {
                    // Only ones we care about
                    foreach (var filter in ALARM_FILTER)
                    {
                        // Find returns the first constraint with that name, so later duplicates
                        // are dropped and names with no match are skipped.
                        var alarmConstraint = this.AlarmConfig.Constraints.Find(x => x.Name == filter);
                        if (alarmConstraint != null)
                            alarmConstraints.Add(alarmConstraint);
                    }
                }
                else
                {
                    return this.AlarmConfig.Constraints;
                }
            }

            return alarmConstraints;
        }
    }

    [JsonIgnore]
    public List<SensorConfig> AnalogSensorConfig
    {
        get
        {
            var sensors = new List<SensorConfig>();

            // When SensorConfig is null or empty, the result is empty even if spare channels
            // exist.
            if (SensorConfig?.Any() is true)
            {
                if (SENSOR_FILTER?.Any() is true)
                {
                    // Only ones we care about
                    foreach (var filter in SENSOR_FILTER)
                    {
                        var sensor = this.SensorConfig.Find(x => x.Description == filter);
                        if (sensor != null)
                            sensors.Add(sensor);
                    }

                    if (SpareChannels?.Any() is true)
                    {
                        // Include any SparePins
                        foreach (var filter in SENSOR_FILTER)
                        {
                            // Spares are appended after all fixed sensors. For example, with
                            // SUCTION PRESS and DISCHARGE PRESS configured and the four seeded
                            // spares, the result holds six entries in filter order. A SensorConfig
                            // entry with a SPARE description is added a second time here if a
                            // spare channel shares it.
                            var sparePin = SpareChannels.Find(x => x.Description == filter);
                            if (sparePin != null)
                                sensors.Add(sparePin);
                        }
                    }
                }
                else
                {
                    // Check Spare Sensors
                    if (SpareChannels?.Any() is true)
                    {
                        // Include any SparePins
                        return SensorConfig.Concat(SpareChannels).ToList();
                    }

                    return this.SensorConfig;
                }
            }

            return sensors;
        }
    }
}
