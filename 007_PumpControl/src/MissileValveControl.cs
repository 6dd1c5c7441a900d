/*
 * One missile valve block, an add-on device over Modbus TCP. It has its own command queue, which
 * its link (MissileValveModbusTCP) writes to the block as valve setpoints.
 */
using PumpControl.Models;

namespace PumpControl
{
    public class MissileValveControl : ExtensionDeviceControlBase
    {
        public MissileValveControl(MultiPumpControl multiPumpControl, MissileValveControlSettings settings, ref List<ExtensionDeviceControlBase> extensionDevices)
            : base(multiPumpControl, settings, ref extensionDevices)
        {
            Initialize();
        }

        public MissileValveControlData Data => (MissileValveControlData)ExtensionDeviceData;
        /// <summary>
        /// Channels of the acid skid, for a block that has the acid valve.
        /// </summary>
        public List<ChannelModel> AcidSkidDasChannels { get; } = new List<ChannelModel>();

        public override void Initialize()
        {
            ExtensionDeviceData = new MissileValveControlData();
            DeviceCommands = new PumpControl.Commands.DeviceCommands(this, null, multiPumpControl, false);
            modbusTCP = new PumpControl.Comm.MissileValveModbusTCP(multiPumpControl, this, ((MissileValveControlSettings)Settings).MissileId);
        }
    }
}
