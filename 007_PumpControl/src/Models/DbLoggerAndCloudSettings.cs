/*
 * Holds the database-logging and cloud-export preferences as plain values, with no change
 * notification and no validation. Static arrays give the choices offered for recording period,
 * autostart delay and cleanup setpoint. The defaults below are members of those arrays.
 */
namespace PumpControl.Models
{
    public class DbLoggerAndCloudSettings
    {
        #region Local DB Logger

        /// <summary>
        /// These arrays are shared by all instances and exposed through getter-only properties. The
        /// instance values are never checked against them.
        /// </summary>
        static readonly int[] recordingPeriods = {1,3,5,10,30,60};
        static readonly int[] dbAutostartDelays = { 10, 30, 60, 120, 180 };
        static readonly double[] removeJobsSetpoints = { 60, 70, 80, 90 };

        private bool dbAutostart = false;

        public bool DbAutostart
        {
            get => dbAutostart;
            set => dbAutostart = value;
        }
        public static int[] RecordingPeriods
        {
            get => recordingPeriods;
        }

        public static int[] DBAutostartDelays
        {
            get => dbAutostartDelays;
        }

        public static double[] RemoveJobsSetpoints
        {
            get => removeJobsSetpoints;
        }

        /// <summary>
        /// The default of 60 is one of the DBAutostartDelays entries.
        /// </summary>
        private int dbAutostartCountdownTime = 60;
        public int DBAutostartCountdownTime
        {
            get => dbAutostartCountdownTime;
            set => dbAutostartCountdownTime = value;
        }

        #endregion

        #region Cloud Export

        private bool cloudAutostart = false;
        public bool CloudAutostart
        {
            get => cloudAutostart;
            set => cloudAutostart = value;
        }

        private bool exportPumpData = false;
        /// <summary>
        /// This auto-property is separate from ExportPumpData, and setting one does not affect the
        /// other.
        /// </summary>
        public bool LogPumpDataToDb { get; set; } = false;
        public bool ExportPumpData
        {
            get => exportPumpData;
            set => exportPumpData = value;
        }

        /// <summary>
        /// The default of 10 is an entry of RecordingPeriods.
        /// </summary>
        private int pumpDataRecordingPeriod = 10;
        public int PumpDataRecordingPeriod
        {
            get => pumpDataRecordingPeriod;
            set => pumpDataRecordingPeriod = value;
        }

        private bool deleteOldestJobsEnabled = false;
        public bool DeleteOldestJobsEnabled
        {
            get => deleteOldestJobsEnabled;
            set => deleteOldestJobsEnabled = value;
        }
        /// <summary>
        /// The default of 90 is the largest entry of RemoveJobsSetpoints, and the field is a double
        /// to match that array's element type.
        /// </summary>
        private double deleteOldestJobThreshold = 90;
        public double DeleteOldestJobThreshold
        {
            get => deleteOldestJobThreshold;
            set => deleteOldestJobThreshold = value;
        }
        private bool archiveBeforeDeleting = true;
        public bool ArchiveBeforeDeleting
        {
            get => archiveBeforeDeleting;
            set => archiveBeforeDeleting = value;
        }

        #endregion
    }
}
