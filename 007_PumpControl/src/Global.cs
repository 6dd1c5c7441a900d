/*
 * Program-wide file helpers of the message and unit tables (GoesMessUnits, SolnoNorDiagMess,
 * SolnoNorDM1Mess): a relative table path is taken from the program folder, columns are split at
 * the separator returned here.
 */
namespace PumpControl
{
    public static class Global
    {
        public static string GetUsedSeparator() => ";";

        public static string GetFilePath(string fileName) => Path.IsPathRooted(fileName) ? fileName : Path.Combine(AppContext.BaseDirectory, fileName);

        public static string EmptyString() => string.Empty;
    }
}
