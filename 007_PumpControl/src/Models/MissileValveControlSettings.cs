// Connection settings of one missile valve block (an add-on device over Modbus TCP).
namespace PumpControl.Models
{
    public class MissileValveControlSettings : ExtensionDeviceSettingsBase
    {
        public override int SimulatorPort => 5301 + MissileId;

        public int MissileId { get; set; }
    }
}
