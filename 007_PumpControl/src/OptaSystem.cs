/*
 * The Opta system, an add-on device over Modbus TCP; its channels are offered by the HTTP API.
 */
using PumpControl.Models;

namespace PumpControl
{
    public class OptaSystem : ExtensionDeviceControlBase
    {
        public List<ChannelModel> DasChannels { get; } = new List<ChannelModel>();

        public OptaSystem(MultiPumpControl multiPumpControl, OptaSystemSettings settings, ref List<ExtensionDeviceControlBase> extensionDevices)
            : base(multiPumpControl, settings, ref extensionDevices)
        {
            Initialize();
        }

        public override void Initialize()
        {
            DeviceCommands = new PumpControl.Commands.DeviceCommands(this, null, multiPumpControl, false);
        }
    }
}
