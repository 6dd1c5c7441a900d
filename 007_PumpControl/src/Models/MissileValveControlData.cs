// Live state of one missile valve block: the base link state and whether it has the acid valve.
namespace PumpControl.Models
{
    public class MissileValveControlData : ExtensionDeviceDataBase
    {
        public bool AcidValveIsInstalled { get; set; }
    }
}
