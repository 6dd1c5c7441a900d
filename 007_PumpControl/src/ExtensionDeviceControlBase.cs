/*
 * Base for extra devices that run beside the pumps over a Modbus TCP link. Each instance adds
 * itself to a shared device list when it is built. Subclasses provide the link, the data object,
 * the commands and Initialize. Start opens the link only for enabled devices, Stop always closes
 * it, and Restart does both in turn, so a device disabled before Restart ends up stopped.
 */
using System.ComponentModel;

namespace PumpControl;
using NLog;
using PumpControl.Models;
using PumpControl.Commands;
using PumpControl.Comm;

public abstract class ExtensionDeviceControlBase : INotifyPropertyChanged
{
    protected readonly MultiPumpControl multiPumpControl;
    public List<ExtensionDeviceControlBase> ExtensionDevices { get; set; }
    public ExtensionDeviceSettingsBase Settings { get; init; }
    protected static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
    
    public PumpControl.Models.ExtensionDeviceDataBase ExtensionDeviceData { get; protected set; } = null;

    #region Modbus stuff

    /// <summary>
    /// Set by subclasses. While it is null, Start and Stop do nothing.
    /// </summary>
    protected ModbusTCPBase modbusTCP;
    
    #endregion
    
    public ExtensionDeviceControlBase(MultiPumpControl multiPumpControl, ExtensionDeviceSettingsBase Settings, ref List<ExtensionDeviceControlBase> extensionDevices)
    {
        this.multiPumpControl = multiPumpControl;
        this.Settings = Settings;
        // Registering in the constructor means every constructed device ends up in the caller's
        // list, even before Initialize runs.
        extensionDevices.Add(this);
    }

    public void Restart()
    {
        Stop();
        Start();
    }
    public void Start()
    {
        if (Settings.IsEnabled)
        {
            modbusTCP?.Start();
        }
    }

    public void Stop()
    {
        modbusTCP?.Stop();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
         PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
    }

    public abstract void Initialize();

    #region Commands
    public PumpControl.Commands.DeviceCommands DeviceCommands { get; protected set; } = null;
    #endregion
}
