// Settings of the valve control over the missile valve blocks and the acid boost pump.
namespace PumpControl.Models
{
    public class MultiMissileValveControlSettings
    {
        public enum WorkModes
        {
            Manual,
            Automatic
        }

        public bool IsEnabled { get; set; }
        public bool AcidBoostPumpIsEnabled { get; set; }
        /// <summary>
        /// Device index of the acid boost pump; -1 = none.
        /// </summary>
        public int AcidPumpIndex { get; set; } = -1;
        public WorkModes WorkMode { get; set; } = WorkModes.Manual;
        public List<MissileValveControlSettings> MissileValveControlsSettings { get; set; } = new List<MissileValveControlSettings>();
    }
}
