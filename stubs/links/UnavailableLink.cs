// Stand-in base of the pump links whose protocol the tree does not show (BJ serial, S&S serial,
// Rolligon CAN, Concept Controls CAN): with no frame or register layout known, the link talks to no
// pump. Start reports the pump as not connected, with a message naming its link type, so a program
// configured with such a pump runs; Stop leaves it not connected.
using NLog;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Comm
{
    public abstract class UnavailableLink : DeviceComm
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly Device device;

        protected UnavailableLink(Device device) : base(device)
        {
            this.device = device;
        }

        public override void Start()
        {
            device.DeviceData.Connected = false;
            device.DeviceData.ReadOrWriteData = false;
            device.DeviceData.ConnectingFailed = true;
            device.DeviceData.ErrorMessage = device.LogPrefix + $"The {device.DeviceSettings.CommType} link is not available: pump is not connected.";
            logger.Warn(device.DeviceData.ErrorMessage);
        }

        public override void Stop()
        {
            device.DeviceData.Connected = false;
        }

        public override void DeviceConnectedOrSettingsLoaded() { }
        public override void GetUnitUniqueID() { }
        public override void InitChannelSettings() { }
        public override void InitializeData() { }
        public override void SetOverpressureSetpoint(CommandModel commandModel) { }
    }
}
