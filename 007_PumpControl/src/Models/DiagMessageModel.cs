/*
 * Holds one diagnostic message raised by a unit or service. A message carries either free text
 * with an ID or, for DM1 messages, the SPN, FMI and OC triple. Constructors that take a Device
 * copy its unit name, IP and port when the message is built, so later changes to the device don't
 * show in SourceName or SourceIPandPort. Two static comparers decide whether a message is a
 * repeat: one matches only the SPN, FMI and OC triple, the other matches the device, source and
 * text. Every property except Description has an internal setter, so code outside the assembly
 * can't change a message once it is built.
 */
using System;
using System.Diagnostics;

namespace PumpControl.Models
{
    public class DiagMessageModel
    {
        /// <summary>
        /// Null when the message was built from a name, IP and port rather than from a Device.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PumpControl.Device device;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string sourceName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string sourceIPandPort;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime timestamp;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string text;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DiagMessageModel.MessageSources source;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DiagMessageModel.MessageType type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort registerNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint spn;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte fmi;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte oc;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;

        public PumpControl.Device Device
        {
            get => device;
            internal set => device = value;
        }

        public string SourceName
        {
            get => sourceName;
            internal set => sourceName = value;
        }

        /// <summary>
        /// The IP and the port joined by a colon; for example, a host and port 502 give "host:502".
        /// </summary>
        public string SourceIPandPort
        {
            get => sourceIPandPort;
            internal set => sourceIPandPort = value;
        }

        public string ID
        {
            get => id;
            internal set => id = value;
        }

        public DateTime Timestamp
        {
            get => timestamp;
            internal set => timestamp = value;
        }

        public string Text
        {
            get => text;
            internal set => text = value;
        }

        public DiagMessageModel.MessageSources Source
        {
            get => source;
            internal set => source = value;
        }

        public DiagMessageModel.MessageType Type
        {
            get => type;
            internal set => type = value;
        }

        public ushort RegisterNumber
        {
            get => registerNumber;
            internal set => registerNumber = value;
        }

        /// <summary>
        /// SPN, FMI and OC are set only by the DM1 constructor and stay zero otherwise, which
        /// matters to DM1MessagesAreEqual.
        /// </summary>
        public uint SPN
        {
            get => spn;
            internal set => spn = value;
        }

        public byte FMI
        {
            get => fmi;
            internal set => fmi = value;
        }

        public byte OC
        {
            get => oc;
            internal set => oc = value;
        }

        /// <summary>
        /// The only property with a public setter, so code outside the assembly can fill it in
        /// after construction.
        /// </summary>
        public string Description
        {
            get => description;
            set => description = value;
        }

        /// <summary>
        /// Says which part of the system raised the message; DiagMessagesAreEqual treats messages
        /// from different sources as distinct even when their text matches.
        /// </summary>
        public enum MessageSources
        {
            Unknown,
            Engine,
            Transmission,
            Pump,
            Hydraulic,
            Interface,
            System,
            DataLogger,
            DataStream_Jobs,
            DataStream_Units,
            DataStream_Unit_1,
            DataStream_Unit_2,
            DataStream_Unit_3,
            DataStream_Unit_4,
            DataStream_Unit_5,
            DataStream_Unit_6,
            DataStream_Unit_7,
            DataStream_Unit_8,
            DataStream_Unit_9,
            DataStream_Unit_10,
            DataStream_Unit_11,
            DataStream_Unit_12,
            DataStream_Unit_13,
            DataStream_Unit_14,
            DataStream_Unit_15,
            DataStream_Unit_16,
            DataStream_Unit_17,
            DataStream_Unit_18,
            DataStream_Unit_19,
            DataStream_Unit_20,
            DataStream_Unit_21,
            DataStream_Unit_22,
            DataStream_Unit_23,
            DataStream_Unit_24,
            DataStream_Unit_25,
            DataStream_Unit_26,
            DataStream_Unit_27,
            DataStream_Unit_28,
            DataStream_Unit_29,
            DataStream_Unit_30,
            DataStream_Unit_31,
            DataStream_Unit_32,
            DataStream_Unit_33,
            DataStream_Unit_34,
            BJSerial,
            DBDataLogger,
            DBDataLogger2,
            CloudExport,
            CloudExport2,
            Unit,
            OptaSystem,
            MissileValveControl1,
            MissileValveControl2,
            MissileValveControl3,
            MissileValveControl4,
            AcidBoostPump,
            TelnoRel
        }

        /// <summary>
        /// The int-taking constructor maps onto this enum by numeric value, from 0 for Event
        /// through 4 for DM1.
        /// </summary>
        public enum MessageType
        {
            Event,
            Information,
            Warning,
            Error,
            DM1,
            Info = Information
        }

        public DiagMessageModel()
        {
        }

        /// <summary>
        /// Needs a non-null device with DeviceData and DeviceSettings set, since their members are
        /// read here. messageType is converted by ToMessageType, and unknown values become Event.
        /// </summary>
        public DiagMessageModel(PumpControl.Device device, string id, DateTime timestamp, string text, DiagMessageModel.MessageSources source, int messageType)
        {
            Device = device;
            SourceName = device.DeviceData.UnitNameOrDefault;
            SourceIPandPort = $"{device.DeviceSettings.IP}:{device.DeviceSettings.Port}";
            ID = id;
            Timestamp = timestamp;
            Text = text;
            Source = source;
            Type = ToMessageType(messageType);
        }

        public DiagMessageModel(PumpControl.Device device, string id, DateTime timestamp, string text, DiagMessageModel.MessageSources source, MessageType type)
        {
            Device = device;
            SourceName = device.DeviceData.UnitNameOrDefault;
            SourceIPandPort = $"{device.DeviceSettings.IP}:{device.DeviceSettings.Port}";
            ID = id;
            Timestamp = timestamp;
            Text = text;
            Source = source;
            Type = type;
        }

        /// <summary>
        /// Builds a message for sources known only by name and address, so Device stays null. ip
        /// and port are joined as given, even when empty.
        /// </summary>
        public DiagMessageModel(string name, string ip, string port, string id, DateTime timestamp, string text, DiagMessageModel.MessageSources source, MessageType type)
        {
            SourceName = name;
            SourceIPandPort = ip + ":" + port;
            ID = id;
            Timestamp = timestamp;
            Text = text;
            Source = source;
            Type = type;
        }

        /// <summary>
        /// DM1 form: no ID is set, so ID stays null, and SPN, FMI and OC identify the fault.
        /// </summary>
        public DiagMessageModel(PumpControl.Device device, DateTime timestamp, uint spn, byte fmi, byte oc, string text, DiagMessageModel.MessageSources source, MessageType type)
        {
            Device = device;
            SourceName = device.DeviceData.UnitNameOrDefault;
            SourceIPandPort = $"{device.DeviceSettings.IP}:{device.DeviceSettings.Port}";
            Timestamp = timestamp;
            SPN = spn;
            FMI = fmi;
            OC = oc;
            Text = text;
            Source = source;
            Type = type;
        }

        /// <summary>
        /// Neither argument may be null, because their members are read directly.
        /// </summary>
        public static bool DM1MessagesAreEqual(DiagMessageModel m1, DiagMessageModel m2)
        {
            return DM1MessagesAreEqual(m1, m2.SPN, m2.FMI, m2.OC);
        }

        /// <summary>
        /// True only when SPN, FMI and OC all match. Device, text, timestamp and type are ignored,
        /// so the same triple from two devices counts as equal.
        /// </summary>
        public static bool DM1MessagesAreEqual(DiagMessageModel m1, uint spn, byte fmi, byte oc)
        {
            if (m1.SPN != spn)
                return false;
            if (m1.FMI != fmi)
                return false;
            if (m1.OC != oc)
                return false;
            return true;
        }

        /// <summary>
        /// Compares device, name, address, text, type and source. ID, timestamp, description and
        /// the DM1 triple are ignored, so the same text arriving again with a new timestamp counts
        /// as equal. Device is compared with its == operator, and the strings compare by value.
        /// </summary>
        public static bool DiagMessagesAreEqual(DiagMessageModel m1, DiagMessageModel m2)
        {
            if (m1.Device != m2.Device)
                return false;
            if (m1.SourceName != m2.SourceName)
                return false;
            if (m1.SourceIPandPort != m2.SourceIPandPort)
                return false;
            if (m1.Text != m2.Text)
                return false;
            if (m1.Type != m2.Type)
                return false;
            if (m1.Source != m2.Source)
                return false;
            return true;
        }

        /// <summary>
        /// Walks the enum's declared values and returns the one whose number equals value; for
        /// example, 3 gives Error, while 7 or -1 fall through to Event.
        /// </summary>
        private MessageType ToMessageType(int value)
        {
            foreach (MessageType item in Enum.GetValues(typeof(MessageType)))
            {
                if ((int)item == value)
                    return item;
            }
            return MessageType.Event;
        }
    }
}
