/*
 * Settings of one unit, stored as an element of MultiPumpSettings.DeviceSettings: the link type
 * and address, its place (index, group, valve) and its role (boost pump, acid pump). Every change
 * is announced, since Device follows ValveIndex and the screens bind to the rest.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PumpControl.Models
{
    public class DeviceSettings : INotifyPropertyChanged
    {
        public enum CommTypes
        {
            [Description("None")] None = 0,
            [Description("Modbus TCP simulator")] ModbusTCPSimulator,
            [Description("GOES Modbus TCP")] SolnoNorTCP,
            [Description("BJ serial")] BJSerial,
            [Description("BJ serial metric")] BJSerialMetric,
            [Description("S&S serial")] SAndSSerial,
            [Description("S&S serial metric")] SAndSSerialMetric,
            [Description("Rolligon CAN")] RolligonCAN,
            [Description("Dragon Modbus TCP")] DragonModbusTCP,
            [Description("Lime MQTT")] LimeMqtt,
            [Description("MELVARIA")] MELVARIA,
            [Description("Concept Controls CAN")] ConceptControlsCAN,
            [Description("C-pump CC")] CPumpCC,
            [Description("C-pump full fast")] CPumpFullFast,
            [Description("C-pump tab 2")] CPumpTab2,
            [Description("CAN")] Can,
            [Description("Kom")] Kom,
            [Description("Kom simulator")] KomSimulator,
            [Description("S&S CC")] SAndSCC,
            [Description("Serial")] Serial
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private CommTypes commType = CommTypes.None;
        private int deviceIndex;
        private bool enabled;
        private string group = "";
        private string ip = "";
        private int port = 502;
        private string language = "en";
        private bool isBoostPump;
        private bool isSupplementaryAcidPump;
        private int valveIndex = -1;
        private int valveNumber = -1;
        private int unitModbusId = 1;
        private int windowIndex;
        private string pumpID = "";
        private string unitId = "";

        public CommTypes CommType { get => commType; set => Set(ref commType, value); }
        public int DeviceIndex { get => deviceIndex; set => Set(ref deviceIndex, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public string Group { get => group; set => Set(ref group, value); }
        public string IP { get => ip; set => Set(ref ip, value); }
        public int Port { get => port; set => Set(ref port, value); }
        public string Language { get => language; set => Set(ref language, value); }
        public bool IsBoostPump { get => isBoostPump; set => Set(ref isBoostPump, value); }
        public bool IsSupplementaryAcidPump { get => isSupplementaryAcidPump; set => Set(ref isSupplementaryAcidPump, value); }
        public int ValveIndex { get => valveIndex; set => Set(ref valveIndex, value); }
        /// <summary>
        /// -1 means automatic: Device numbers the valve after its DeviceIndex.
        /// </summary>
        public int ValveNumber { get => valveNumber; set => Set(ref valveNumber, value); }
        public int UnitModbusId { get => unitModbusId; set => Set(ref unitModbusId, value); }
        /// <summary>
        /// The main window the unit is shown in.
        /// </summary>
        public int WindowIndex { get => windowIndex; set => Set(ref windowIndex, value); }
        /// <summary>
        /// Unit ID of a Rolligon pump on the CAN bus (up to 5 characters); empty for other types.
        /// </summary>
        public string PumpID { get => pumpID; set => Set(ref pumpID, value); }
        /// <summary>
        /// Name a MELVARIA pump registers with (chosen in the settings window); empty for other types.
        /// </summary>
        public string UnitId { get => unitId; set => Set(ref unitId, value); }
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsNotBoostPump => !IsBoostPump;
        /// <summary>
        /// The valve numbers the unit may be given (settings window).
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public IEnumerable<int> ValveIndices => Enumerable.Range(1, MultiPumpSettings.NUMBER_OF_VALVES_TOTAL);
        /// <summary>
        /// Lime test window: ignition and start by the second (V2) command.
        /// </summary>
        public bool LimeIgnitionV2 { get; set; }
        public bool LimeStartV2 { get; set; }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
