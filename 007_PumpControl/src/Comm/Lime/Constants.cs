/*
 * The Localization.Constants values the Lime link reads: the diagnostic-message table (shipped in files/), the
 * prefix of its unit names (PrimeComm/<prefix><n>/... topics), two log texts, the default DM1 text and the hours unit.
 */
namespace Localization
{
    public static class Constants
    {
        public static readonly string GOES_DIAG_MESS = PumpControl.Global.GetFilePath("PumpControl/files/GoesDiagMess.txt");
        public const string LIME_PUMP_ID = "Pump";
        public const string NO_DM1_MESSAGES = "No DM1 messages";
        public const string ERROR_DM1_MSG_FROM_STEUERGERAET = "Error reading the DM1 message of the control unit";
        public const string ERROR_SEND_COMMAND = "Error sending the command";
        public const string UNIT_HOURS = "[h]";
    }
}
