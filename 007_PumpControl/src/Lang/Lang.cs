/*
 * Texts of the links' log lines and messages (DragonModbusTCP), English.
 */
namespace PumpControl.Lang
{
    /// <summary>
    /// The class has the same name as its namespace, so outside it the texts read as Lang.Lang.X
    /// unless the namespace is imported. Every member is a get-only expression-bodied property over
    /// a literal, so each read returns the same English text.
    /// </summary>
    public static class Lang
    {
        public static string ConnectingFailedAfterRetries => "Connecting failed after several retries.";
        /// <summary>
        /// This text ends in a space and ConnectionAttemptFailed starts with one, so text joined
        /// after this one or before that one stays separated by a space; CouldNotBeRetrieved,
        /// DM1Message and RC_Evaluate are padded the same way.
        /// </summary>
        public static string ConnectionAttempt => "Connection attempt ";
        public static string ConnectionAttemptFailed => " failed.";
        public static string ConnectionError => "Connection error.";
        public static string ConnectionTask_stopped_StopRequested => "Connection task stopped (stop requested).";
        public static string CouldNotBeRetrieved => " could not be retrieved.";
        public static string DM1Message => "DM1 message ";
        public static string DeviceCommunicationConnecting => "Connecting...";
        public static string DeviceCommunicationStart => "Device communication started.";
        public static string DevicesConnnected => "Device connected.";
        public static string ModbusTask_Cancelled => "Modbus task cancelled.";
        public static string ModbusTask_stopped => "Modbus task stopped.";
        public static string ModbusTask_stopped_CR => "Modbus task stopped, connection reset.";
        public static string ModbusTask_stopped_StopRequested => "Modbus task stopped (stop requested).";
        public static string RC_DevicesDisconnected => "Device disconnected.";
        public static string RC_Evaluate => "Evaluate ";
        public static string Reconnecting => "Reconnecting...";
        /// <summary>
        /// Unlike the fragments above, this is a bare word with no padding.
        /// </summary>
        public static string Unknown => "Unknown";
    }
}
