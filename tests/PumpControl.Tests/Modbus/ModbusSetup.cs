using ModbusPumpController;
using PumpControl.Models;
using PumpControl.Tests.Core;

namespace PumpControl.Tests.Modbus
{
    /// <summary>
    /// A pump controller stand-in serving a register table on a free port of this machine, and the
    /// program's MultiPumpControl whose first unit is linked to it by the given link type.
    /// </summary>
    public sealed class ModbusSetup : IDisposable
    {
        private readonly CoreSetup core = new CoreSetup();
        public PumpController Controller { get; }
        public MultiPumpControl Mpc { get; }
        public Device Device => Mpc.Devices[0];

        public ModbusSetup(string table, DeviceSettings.CommTypes commType = DeviceSettings.CommTypes.ModbusTCPSimulator, Action<PumpController> prepare = null, Action<MultiPumpSettings> change = null)
        {
            Controller = PumpController.FromFile(Path.Combine(AppContext.BaseDirectory, "ModbusPumpTables", table));
            prepare?.Invoke(Controller);
            Controller.Start();
            Mpc = core.Start(settings =>
            {
                settings.DeviceSettings[0].CommType = commType;
                settings.DeviceSettings[0].Port = Controller.Port;
                change?.Invoke(settings);
            });
        }

        public static Task WaitFor(Func<bool> condition, int timeoutMs = 8000) => CoreSetup.Until(condition, timeoutMs / 1000);

        public Task WaitForWrite(string entry) => WaitFor(() => Controller.WriteLog.Contains(entry));

        public void Dispose()
        {
            Device.Stop();
            Controller.Dispose();
            core.Dispose();
        }
    }
}
