/*
 * Per-pump settings kept by this service: an id and its spare channels.
 */
namespace telnorel.dto;

public class MelvariaPumpSettings
{
    public string Id { get; set; }
    public List<SensorConfigExtended> SpareChannels { get; set; } = [];

    public MelvariaPumpSettings()
    {
    }

    /// <summary>
    /// Seeds spare channels SPARE 1 to SPARE 4, whose descriptions match the spare entries of the
    /// sensor filter in PumpSettings.
    /// </summary>
    public MelvariaPumpSettings(string pumpId)
    {
        this.Id = pumpId;

        // Create objects for spare channels 1..4
        for (var i = 1; i <= 4; i++)
        {
            var settings = new SensorConfigExtended
            {
                Description = $"SPARE {i}",
                IpcId = $"SPARE_{i}"
            };
            SpareChannels.Add(settings);
        }
    }
}
