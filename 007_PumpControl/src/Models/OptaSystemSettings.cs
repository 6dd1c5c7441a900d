// Connection settings of the Opta system (an add-on device over Modbus TCP).
namespace PumpControl.Models
{
    public class OptaSystemSettings : ExtensionDeviceSettingsBase
    {
        public override int SimulatorPort => 5310;
    }
}
