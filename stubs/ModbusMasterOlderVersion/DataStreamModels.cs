// Stand-in for ModbusMasterOlderVersion.Models, the data-stream part of an older program version
// that can't be had: the UI texts and date-time formats that DataStreamSettings offers, the
// default channel lists, and the connection text of the running data stream. Called members only.
namespace ModbusMasterOlderVersion.Models
{
    public enum Language
    {
        English,
        Czech,
        Serbian
    }

    public static class UiTranslator
    {
        /// <summary>
        /// Date and time keys give .NET date-time format strings in the language's order; the
        /// separator keys give their names.
        /// </summary>
        public static string GetString(string key, Language language)
        {
            string date = language switch
            {
                Language.Czech => "dd.MM.yyyy",
                Language.Serbian => "yyyy-MM-dd",
                _ => "MM/dd/yyyy"
            };
            return key switch
            {
                "Date" => date,
                "Time.seconds" or "Time.seconds.short" => "HH:mm:ss",
                "Date.milliseconds" or "Date.milliseconds.short" => date + " HH:mm:ss.fff",
                "Rel.Time.seconds" or "Rel.Time.seconds.short" => "HH:mm:ss",
                "Rel.Time.milliseconds" or "Rel.Time.milliseconds.short" => "HH:mm:ss.fff",
                "No.Time" => "''",
                _ => key
            };
        }
    }

    public static class DataStreamHandler
    {
        public const string DefaultChannels_1251 = "1251";
        public const string DefaultChannels_1228 = "1228";

        /// <summary>
        /// Set by the data stream while it runs (where it listens or sends).
        /// </summary>
        public static string ConnectionInfo { get; set; } = "";

        public static string GetConnectionInfo() => ConnectionInfo;
    }
}
