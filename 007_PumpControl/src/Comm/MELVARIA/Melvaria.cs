// MELVARIA HTTP link: only the constructor Device uses so far; the link itself is written in its own issue.
using PumpControl.Models;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Comm.MELVARIA
{
    public class Melvaria : DeviceComm
    {
        public Melvaria(Device device, LicenseData license, telnorel.TelnoRel telnoRel) : base(device)
        {
        }

        public override void Start() { }
        public override void Stop() { }
        public override void DeviceConnectedOrSettingsLoaded() { }
        public override void GetUnitUniqueID() { }
        public override void InitChannelSettings() { }
        public override void InitializeData() { }
        public override void SetOverpressureSetpoint(CommandModel commandModel) { }
    }
}
