// Plain texts of the data stream: log and diagnostic message parts, message ids, and the channel
// names of the InteliV0 units channel list.
namespace PumpControl
{
    /// <summary>
    /// Every member is a const string, so its value is compiled into the code that reads it, and
    /// changing one means rebuilding those users as well.
    /// </summary>
    public static class StaticStrings
    {
        /// <summary>
        /// This is a complete phrase with no leading or trailing space, so it can stand alone as a
        /// message instead of being joined to other fragments.
        /// </summary>
        public const string UnknownError = "Unknown error";
        /// <summary>
        /// This is an identifier rather than display text: the value is the constant name without
        /// its ID suffix and has no spaces.
        /// </summary>
        public const string DataStreamChangedID = "DataStreamChanged";
        public const string SerialPortOpeningIssueID = "SerialPortOpeningIssue";
        /// <summary>
        /// This is a key, not display text; its value drops the Key suffix of the constant name.
        /// </summary>
        public const string ConnErrorPortHasBeenEnteredKey = "ConnErrorPortHasBeenEntered";
        /// <summary>The separator placeholder in the date-time format, replaced by the data separator.</summary>
        public const string dot = "<DS>";
        /// <summary>
        /// The fragments from here on begin or end with spaces, commas or colons so that they can
        /// be concatenated directly around a source name, port or address. For example, a source
        /// text, then TcpListenerStarted, then 5000 gives "...: TCP listener started on port 5000".
        /// </summary>
        public const string Port = ", port ";
        public const string CouldntStart = " couldn't start";
        /// <summary>
        /// The 10 is literal text; nothing in this class ties it to a limit value.
        /// </summary>
        public const string MaxNoOfConnections10 = " (max. 10 connections)";
        public const string TcpListenerStarted = ": TCP listener started on port ";
        public const string TcpClientConnection = ": TCP client connection ";
        public const string HasBeenAccepted = " has been accepted";
        /// <summary>
        /// The connection text goes after TcpClientConnection, and either HasBeenAccepted or this
        /// ending completes the line.
        /// </summary>
        public const string HasBeenDeclinedTooManyConnections = " has been declined: too many connections";
        /// <summary>
        /// Unlike the fragments that start with ": ", this one and the next one open a message
        /// themselves.
        /// </summary>
        public const string TcpServerPortNoLongerListeningOn = "TCP server no longer listening on port ";
        public const string TcpConnectedPortSource = "TCP connection to port ";
        public const string TryToConnectTo = ": try to connect to ";
        public const string StartStreamingToAddress = ": start streaming to address ";
        public const string TcpMode = ": TCP mode ";
        public const string StopListeningTo = ": stop listening";
        public const string SerialPortOpenErrorSource = "Serial port can't be opened: ";
        public const string OpenedSuccessfully = " opened successfully";
        public const string DataStreamErrorSending = ": error sending the data stream";
        public const string DataStreamErrorSendingRemovingClient = ": error sending the data stream, client removed";
        /// <summary>
        /// This ends with a space for the port text, and Loss supplies the trailing question.
        /// </summary>
        public const string DataStreamSerialPortErrorSendingCheckingConnectedLoss = ": error sending to serial port ";
        public const string Loss = ", connection lost?";
        /// <summary>
        /// From here on each value equals its constant name exactly, so the text is the channel
        /// name itself and renaming the value renames the channel.
        /// </summary>
        public const string UnitUID = "UnitUID";
        public const string DateTime = "DateTime";
        /// <summary>
        /// Underscore use is uneven (Engine_Oil_Temp beside Engine_OilPressure); the exact spelling
        /// is the name, so keep it as written.
        /// </summary>
        public const string Engine_Speed = "Engine_Speed";
        public const string Engine_OilPressure = "Engine_OilPressure";
        public const string Engine_FuelPressure = "Engine_FuelPressure";
        public const string Engine_Oil_Temp = "Engine_Oil_Temp";
        public const string Engine_Fuel_Temp = "Engine_Fuel_Temp";
        public const string Engine_Coolant_Temp = "Engine_Coolant_Temp";
        public const string Transmission_Lockup_Engaged = "Transmission_Lockup_Engaged";
        public const string Transmission_Current_Gear_Feedback = "Transmission_Current_Gear_Feedback";
        public const string Transmission_Oil_Pressure = "Transmission_Oil_Pressure";
        public const string Transmission_Oil_Temp = "Transmission_Oil_Temp";
        public const string Pump_DischargePressure = "Pump_DischargePressure";
        public const string Pump_HydraulicHorsePower = "Pump_HydraulicHorsePower";
        public const string Pump_PElubeOilPressure = "Pump_PElubeOilPressure";
        public const string Pump_PElubeOilTemp = "Pump_PElubeOilTemp";
        public const string Pump_SuctionPressure = "Pump_SuctionPressure";
        public const string Pump_Speed = "Pump_Speed";
        public const string Pump_Rate = "Pump_Rate";
        public const string Pump_Total = "Pump_Total";
        public const string Engine_TotalHoursOfOperation = "Engine_TotalHoursOfOperation";
        public const string Pump_TotalHoursOfOperation = "Pump_TotalHoursOfOperation";
        public const string Metering_TotalHoursOfOperation = "Metering_TotalHoursOfOperation";
        public const string Engine_BatteryVoltage = "Engine_BatteryVoltage";
        public const string Engine_IntercoolerTemp = "Engine_IntercoolerTemp";
        public const string Engine_ChargeAirPressure = "Engine_ChargeAirPressure";
        public const string Engine_CrankcasePressure = "Engine_CrankcasePressure";
        public const string Engine_ExhaustTempLeft = "Engine_ExhaustTempLeft";
        public const string Engine_ExhaustTempRight = "Engine_ExhaustTempRight";
        public const string Engine_Load = "Engine_Load";
    }
}
