/*
 * Base class for an add-on device's connection settings: the communication type and the IP and
 * port used to reach the device over Modbus TCP. In ModbusTCPSimulator mode, the IP and Port
 * getters return the loopback address and the subclass's SimulatorPort. The stored values are
 * kept, so they return when the mode changes back.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public abstract class ExtensionDeviceSettingsBase : System.ComponentModel.INotifyPropertyChanged
    {
        private string ip = "";

        /// <summary>
        /// 502 is the standard Modbus TCP port.
        /// </summary>
        private int port = 502;

        private DeviceSettings.CommTypes commType = DeviceSettings.CommTypes.None;

        [JsonIgnore]
        public abstract int SimulatorPort { get; }

        /// <summary>
        /// Returns a new array on each access, listing the three types offered for add-on devices.
        /// </summary>
        public static DeviceSettings.CommTypes[] CommTypes => new DeviceSettings.CommTypes[3]
        {
            DeviceSettings.CommTypes.None,
            DeviceSettings.CommTypes.ModbusTCPSimulator,
            DeviceSettings.CommTypes.SolnoNorTCP
        };

        public DeviceSettings.CommTypes CommType
        {
            get
            {
                return commType;
            }
            set
            {
                if (commType != value)
                {
                    commType = value;
                    // IsEnabled is derived from CommType, so its change is announced here too.
                    OnPropertyChanged("CommType");
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// True whenever CommType's numeric value is not zero; marked JsonIgnore since it is
        /// derived.
        /// </summary>
        [JsonIgnore]
        public bool IsEnabled => ((uint)CommType) != 0;

        public string IP
        {
            get
            {
                if (CommType == DeviceSettings.CommTypes.ModbusTCPSimulator)
                {
                    return "127.0.0.1";
                }
                return ip;
            }
            set
            {
                ip = value;
                OnPropertyChanged("IP");
            }
        }

        public int Port
        {
            get
            {
                if (CommType == DeviceSettings.CommTypes.ModbusTCPSimulator)
                {
                    return SimulatorPort;
                }
                return port;
            }
            set
            {
                port = value;
                OnPropertyChanged("Port");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
