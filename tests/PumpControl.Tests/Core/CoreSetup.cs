using PumpControl;
using PumpControl.Models;
using Xunit;

namespace PumpControl.Tests.Core
{
    // The core tests share the static ApplicationSettings.DataFolder, so they run one after another.
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection { }

    /// <summary>
    /// A temporary data folder with a pump settings file, and the MultiPumpControl built on it as
    /// the main window builds it.
    /// </summary>
    public sealed class CoreSetup : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "pc-core-" + Guid.NewGuid().ToString("N"));
        public string SettingsFile => Path.Combine(Folder, "pumps.json");
        private readonly string previousDataFolder = ApplicationSettings.DataFolder;

        public CoreSetup()
        {
            Directory.CreateDirectory(Folder);
            ApplicationSettings.DataFolder = Folder + Path.DirectorySeparatorChar;
            // The HTTP API that Start opens listens on a free port of this machine.
            ApplicationSettings.Write(new AppSettings { ApiServicePort = FreePort() });
        }

        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits up to the given seconds for the condition, which must then hold.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 5)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Writes a settings file whose first units are enabled pumps of the given link type on this
        /// machine, with the given groups.
        /// </summary>
        public MultiPumpSettings WriteSettings(DeviceSettings.CommTypes commType, params string[] groups)
        {
            var settings = new MultiPumpSettings();
            settings.CompleteDeviceSettings();
            for (int i = 0; i < groups.Length; i++)
            {
                var device = settings.DeviceSettings[i];
                device.Enabled = true;
                device.CommType = commType;
                device.IP = "127.0.0.1";
                device.Port = FreePort();
                device.Group = groups[i];
                device.ValveIndex = i;
            }
            settings.Write(SettingsFile);
            return settings;
        }

        public MultiPumpControl Start(Action<MultiPumpSettings> change = null, params string[] groups)
        {
            var settings = WriteSettings(DeviceSettings.CommTypes.ModbusTCPSimulator, groups.Length == 0 ? new[] { "A" } : groups);
            if (change != null)
            {
                change(settings);
                settings.Write(SettingsFile);
            }
            return new MultiPumpControl(SettingsFile);
        }

        /// <summary>
        /// A pump as its link leaves it once connected and in control, with its settings loaded.
        /// </summary>
        public static Device Connected(MultiPumpControl mpc, int index)
        {
            var device = mpc.Devices[index];
            device.DeviceComm.OnDeviceCommSettingsLoaded();
            device.DeviceData.Connected = true;
            device.DeviceData.CanControl = true;
            return device;
        }

        public void Dispose()
        {
            ApplicationSettings.DataFolder = previousDataFolder;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
