/*
 * Holds the live data-stream output options and signals when a change needs the stream to be
 * rebuilt. Connection-related setters (TCP enable, TCP mode, port, IP, serial enable, serial port,
 * output format) store the new value and then raise restartRequired, but only when the value
 * actually differs. The formatting setters (baudrate, date-time format, decimal and data
 * separators, rounding, channel list) only store. Static arrays built at type initialization
 * supply the option lists shown to the user, and the instance defaults are taken from fixed
 * entries of those arrays. The runtime finishes the static initialization before any instance
 * exists, so those defaults are always available.
 */
using ModbusMasterOlderVersion.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace PumpControl.Models
{
    public class DataStreamSettings
    {
        /// <summary>
        /// Subscribers are called synchronously from inside a setter after the backing field is
        /// updated, so a handler that reads the properties already sees the new value. With no
        /// subscribers, the ?. invocation does nothing.
        /// </summary>
        public delegate void RestartRequired();
        public event RestartRequired restartRequired;
        public DataStreamSettings()
        {

        }

        public static string[] DateTimeFormats => dateTimeFormats;
        public static string[] SerialPorts => serialPorts;
        public static int[] SerialPortBaudrates => serialPortBaudrates;
        public static TcpModes[] TcpModesArray => tcpModesArray;
        public static OutputFormats[] OutputFormatsArray => outputFormatsArray;
        public static KeyValuePair<string, string>[] DecimalSeparators => decimalSeparators;
        public static KeyValuePair<string, string>[] DataSeparators => dataSeparators;
        public static int[] Roundings => roundings;
        public static string[] UnitChannelLists => unitChannelLists;

        public bool TcpIpIsEnabled { 
            get {
                return tcpIpIsEnabled;
            }
            set  {
                // Comparing first means assigning the current value again raises nothing. For
                // example, setting true twice in a row raises the restart only once.
                if (value != tcpIpIsEnabled)
                {
                    tcpIpIsEnabled = value;
                    restartRequired?.Invoke();
                }
            } 
        }
        /// <summary>
        /// The explicit 0 and 1 fix the order that TcpModesArray reports: server first, then
        /// client.
        /// </summary>
        public enum TcpModes { server = 0, client = 1 };
        public TcpModes TcpMode
        {
            get
            {
                return tcpMode;
            }
            set
            {
                // This is the same change-only rule as the other connection setters, written as an
                // early return.
                if (value == tcpMode) return;
                tcpMode = value;
                restartRequired?.Invoke();
            }
        }
        public int Port { 
            get {
                return port;
            } 
            set {
                if (value != port)
                {
                    port = value;
                    restartRequired?.Invoke();
                }
            }
        }
        public string IP { 
            get {
                return iP;
            } 
            set {
                if (value != iP)
                {
                    iP = value;
                    restartRequired?.Invoke();
                }
            } 
        }
        
        public bool SerialIsEnabled {
            get 
            {
                return serialIsEnabled; 
            } 
            set 
            {
                if (value != serialIsEnabled)
                {
                    serialIsEnabled = value;
                    restartRequired?.Invoke();
                }
            } 
        }
        public string SerialPort {
            get 
            {
                return serialPort; 
            } 
            set 
            {
                if (value != serialPort)
                {
                    serialPort = value;
                    restartRequired?.Invoke();
                }
            } 
        }
        /// <summary>
        /// Unlike the port and IP setters, this and the following formatting setters raise no
        /// restartRequired. They accept any value, not only entries of the matching option array.
        /// </summary>
        public int SerialPortBaudrate
        { 
            get => serialPortBaudrate; 
            set => serialPortBaudrate = value;
        }
        public string DateTimeFormat 
        { 
            get => dateTimeFormat; 
            set => dateTimeFormat = value; 
        }
        public string DecimalSeparator
        { 
            get => decimalSeparator; 
            set => decimalSeparator = value;
        }
        public string DataSeparator
        {
            get => dataSeparator;
            set => dataSeparator = value;
        }
        /// <summary>
        /// This is not stored here. Each read asks DataStreamHandler again, so the text can differ
        /// between reads without any setter on this object being called.
        /// </summary>
        public string ConnectionInfo => DataStreamHandler.GetConnectionInfo();
        public int Rounding
        { 
            get => rounding;
            set => rounding = value;
        }
        /// <summary>
        /// The values have no explicit numbers, so ASCII is 0 and AccuFrac is 1, and
        /// OutputFormatsArray lists them in that order.
        /// </summary>
        public enum OutputFormats { ASCII, AccuFrac};
        public OutputFormats OutputFormat {
            get => outputFormat;
            // A format change goes through the restart signal, just like a connection change.
            set {
                if (value == outputFormat) return;
                outputFormat = value;
                restartRequired?.Invoke();
            }
        }
        public string ChannelList { 
            get => channelList;
            set => channelList = value;
        }
        /// <summary>
        /// The attribute only hides the field from debugger variable windows and has no runtime
        /// effect. The array is built once, at type initialization, by translating keys into fixed
        /// languages. It does not change afterwards, and its element 0 is the default for
        /// dateTimeFormat.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string[] dateTimeFormats = {UiTranslator.GetString("Date",Language.English)+" "+ UiTranslator.GetString("Time.seconds",Language.English),
                                                            UiTranslator.GetString("Date", Language.Czech) + " " + UiTranslator.GetString("Time.seconds", Language.Czech),
                                                            UiTranslator.GetString("Date", Language.Serbian) + " " + UiTranslator.GetString("Time.seconds.short", Language.Serbian),
                                                            UiTranslator.GetString("Date.milliseconds",Language.English),
                                                            UiTranslator.GetString("Date.milliseconds",Language.Czech),
                                                            UiTranslator.GetString("Date.milliseconds.short", Language.Serbian),
                                                            UiTranslator.GetString("Rel.Time.seconds",Language.English),
                                                            UiTranslator.GetString("Rel.Time.seconds",Language.Czech),
                                                            UiTranslator.GetString("Rel.Time.seconds.short", Language.Serbian),
                                                            UiTranslator.GetString("Rel.Time.milliseconds",Language.English),
                                                            UiTranslator.GetString("Rel.Time.milliseconds",Language.Czech),
                                                            UiTranslator.GetString("Rel.Time.milliseconds.short", Language.Serbian),
                                                            UiTranslator.GetString("No.Time",Language.English),
                                                            UiTranslator.GetString("No.Time", Language.Czech) };

        /// <summary>
        /// The port names are read once, when the type is first initialized. A port that appears
        /// later is not in this array.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly string[] serialPorts = PumpControl.Helper.GetSerialPortNames();
        /// <summary>
        /// 38400, the instance default below, is one of these entries.
        /// </summary>
        private static readonly int[] serialPortBaudrates = { 9600, 14400, 19200, 38400, 56000, 57600, 115200, 128000, 256000 };
        
        private bool tcpIpIsEnabled = false;
        /// <summary>
        /// The default TCP port is 2000, while the IP and the serial port start as Helper.EmptyStr.
        /// </summary>
        private int port = 2000;
        private string iP = Helper.EmptyStr;
             
        private bool serialIsEnabled = false;
        private string serialPort = Helper.EmptyStr;

        private TcpModes tcpMode = TcpModes.server;

        private OutputFormats outputFormat = OutputFormats.ASCII;

        /// <summary>
        /// Enum.GetValues returns values sorted by their numeric value, so this yields { server,
        /// client }.
        /// </summary>
        private static readonly TcpModes[] tcpModesArray = Enum.GetValues(typeof(DataStreamSettings.TcpModes)).Cast<DataStreamSettings.TcpModes>().ToArray();

        private static readonly OutputFormats[] outputFormatsArray = Enum.GetValues(typeof(DataStreamSettings.OutputFormats)).Cast<DataStreamSettings.OutputFormats>().ToArray();
        private int serialPortBaudrate = 38400;

        /// <summary>
        /// Static fields are initialized before any instance field initializer runs, so
        /// dateTimeFormats is already filled when this reads element 0.
        /// </summary>
        private string dateTimeFormat = dateTimeFormats[0];

        /// <summary>
        /// Each pair holds a display name as Key and the literal separator as Value. Only the Value
        /// is copied into the instance fields.
        /// </summary>
        private static readonly KeyValuePair<string,string>[] decimalSeparators = { new KeyValuePair<string,string>(UiTranslator.GetString("Dot", Language.English), "."),
                                                                                   new KeyValuePair<string,string>(UiTranslator.GetString("Comma", Language.English), ",")};

        private static readonly KeyValuePair<string, string>[] dataSeparators = { new KeyValuePair<string,string>(UiTranslator.GetString("Comma", Language.English), ","),
                                                                                   new KeyValuePair<string, string>(UiTranslator.GetString("Semicolon",Language.English), ";"),
                                                                                   new KeyValuePair<string,string>(UiTranslator.GetString("Tab",Language.English), "\t"),
                                                                                   new KeyValuePair<string,string>(UiTranslator.GetString("Space",Language.English), " ")};
        /// <summary>
        /// The defaults are "." for decimals and "," between data fields, the first entry of each
        /// list.
        /// </summary>
        private string decimalSeparator = decimalSeparators[0].Value;
        private string dataSeparator = dataSeparators[0].Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly int[] roundings = { 2, 3, 4, 5, 6 };
        /// <summary>
        /// Index 4 of { 2, 3, 4, 5, 6 } is 6, so the default rounding is 6.
        /// </summary>
        private int rounding = roundings[4];

        /// <summary>
        /// Both entries come from DataStreamHandler constants, and the default channel list is the
        /// first of them.
        /// </summary>
        private static readonly string[] unitChannelLists = { DataStreamHandler.DefaultChannels_1251, DataStreamHandler.DefaultChannels_1228 };
        private string channelList = DataStreamHandler.DefaultChannels_1251;
    }
}
