/*
 * Holds the last known cloud service state; the space figures are plain properties without events,
 * while the three watched flags notify through parameterless Action events.
 */
using System;

namespace CloudServiceClient.Models
{
    /// <summary>
    /// State of the cloud service as CloudExport last saw it. The three flags that callers watch
    /// raise their event only when their value changes.
    /// </summary>
    public class Data
    {
        private bool internetConnection;
        private bool freeSpaceWarning;
        private bool freeSpaceError;

        public event Action InternetConnectionStateChanged;
        public event Action FreeSpaceWarningStateChanged;
        public event Action FreeSpaceErrorStateChanged;

        public bool ServiceIsInstalled { get; set; }
        /// <summary>
        /// Availability equals installation alone; the internet flag is not checked.
        /// </summary>
        public bool IsAvaillable => ServiceIsInstalled;
        public double UsedSpaceMB { get; set; }
        public double MaxSpaceMB { get; set; }
        public double UsedSpaceInPercent { get; set; }

        public bool InternetConnection
        {
            get => internetConnection;
            // Writing an unchanged value raises nothing, so repeated writes do not refire
            // handlers; the field is updated before handlers run, so they read the new value.
            set { if (internetConnection != value) { internetConnection = value; InternetConnectionStateChanged?.Invoke(); } }
        }

        public bool FreeSpaceWarning
        {
            get => freeSpaceWarning;
            set { if (freeSpaceWarning != value) { freeSpaceWarning = value; FreeSpaceWarningStateChanged?.Invoke(); } }
        }

        public bool FreeSpaceError
        {
            get => freeSpaceError;
            set { if (freeSpaceError != value) { freeSpaceError = value; FreeSpaceErrorStateChanged?.Invoke(); } }
        }
    }
}
