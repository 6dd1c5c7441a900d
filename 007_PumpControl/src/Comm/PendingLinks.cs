// Temporary shells of classes whose real files are not yet in the build (see PumpControl.csproj).
// Each owner deletes its shell here when joining the real file.
using PumpControl.Models;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Comm.Dragon
{
    // Shell of DragonModbusTCP (real: Comm/Dragon/DragonModbusTCP.cs); owner: modbus dev.
    public class DragonModbusTCP : DeviceComm
    {
        public DragonModbusTCP(Device device) : base(device) { }
        public override void Start() { }
        public override void Stop() { }
        public override void DeviceConnectedOrSettingsLoaded() { }
        public override void GetUnitUniqueID() { }
        public override void InitChannelSettings() { }
        public override void InitializeData() { }
        public override void SetOverpressureSetpoint(CommandModel commandModel) { }
    }
}

namespace PumpControl.Comm.Lime
{
    // Shell of LimeMqtt (real: Comm/Lime/LimeMqtt.cs); owner: Lime/MELVARIA dev.
    public class LimeMqtt : DeviceComm
    {
        public LimeMqtt(Device device, LicenseData license, PrimeWrapper.ProtocolController protocolController) : base(device) { }
        public override void Start() { }
        public override void Stop() { }
        public override void DeviceConnectedOrSettingsLoaded() { }
        public override void GetUnitUniqueID() { }
        public override void InitChannelSettings() { }
        public override void InitializeData() { }
        public override void SetOverpressureSetpoint(CommandModel commandModel) { }
    }
}

namespace PumpControl.Comm
{
    // Shell of ModbusTCPBase (real: Comm/ModbusTCPBase.cs), used by ExtensionDeviceControlBase; owner: modbus dev.
    public abstract class ModbusTCPBase
    {
        public void Start() { }
        public void Stop() { }
    }
}
