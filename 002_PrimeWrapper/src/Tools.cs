/*
 * Small helpers shared with the core project, and the PrimeComm namespace the unit controller
 * imports (it holds nothing of its own).
 */
using System.Runtime.CompilerServices;

namespace PrimeComm
{
}

namespace PrimeWrapper
{
    public static class Tools
    {
        /// <summary>
        /// The name of the calling method, used as the log message beside a caught exception.
        /// </summary>
        public static string GetCurrentMethod([CallerMemberName] string memberName = "") => memberName;
    }
}
