/*
 * Holds the current state of the local database logger and of the cloud export, and tells bound
 * listeners through PropertyChanged when that state changes. Each setter notifies only on a real
 * change. The state setters also notify the derived start/stop flags, which are computed on each
 * read rather than stored. A second pair of state fields is kept apart from the main ones and
 * notifies under its own names.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PumpControl.Models
{
    public class DbLoggerAndCloudData : INotifyPropertyChanged
    {
        #region Notification functions

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every call here passes an explicit name. CallerMemberName would supply the calling
        /// member's name only if the argument were left out.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// DBAllowStart and DBAllowStop each accept a disjoint subset of these values, so at most
        /// one of them is true. NotInstalled makes both false.
        /// </summary>
        public enum DBStates { NotInstalled, Idle, WritingToDB, Warning, Error };
        public enum CloudStates { ServiceNotInstalled, Idle, Exporting, Warning, Error };

        #region Local DB Logger


        private DBStates dbState = DBStates.NotInstalled;


        private string cloudOJP = Helper.EmptyStr;
        private string cloudOJPLink = Helper.EmptyStr;

        private CloudStates cloudExportState = CloudStates.ServiceNotInstalled;

        #endregion

        #region public data
        public DBStates DBState
        {
            get { return dbState; }
            set
            {
                // No notification is raised under the name DBState itself. Listeners get
                // "DBStateString" and the two allow flags, which are recomputed when read.
                if (dbState != value)
                {
                    dbState = value;
                    OnPropertyChanged("DBStateString");
                    OnPropertyChanged(nameof(DBAllowStart));
                    OnPropertyChanged(nameof(DBAllowStop));
                }
            }
        }

        /// <summary>
        /// Example: Error gives true here and false for DBAllowStop, so a logger in the Error state
        /// can be started again but not stopped.
        /// </summary>
        public bool DBAllowStart => DBState == DBStates.Idle || DBState == DBStates.Error;

        public bool DBAllowStop => DBState == DBStates.WritingToDB || DBState == DBStates.Warning;
        private int startCountdownCounter = 0;
        public int StartCountdownCounter
        {
            get { return startCountdownCounter; }
            set
            {
                if (value != startCountdownCounter)
                {
                    startCountdownCounter = value;
                    // The notification uses the name "StartConutdownCounterStr", not the
                    // property's own name.
                    OnPropertyChanged("StartConutdownCounterStr");
                }
            }
        }

        private bool cloudAvailable = false;
        public bool CloudAvailable
        {
            get { return cloudAvailable; }
            set 
            {
                if (cloudAvailable != value)
                {
                    cloudAvailable = value;
                    OnPropertyChanged(nameof(CloudAvailable));
                    OnPropertyChanged(nameof(CloudAllowStart));
                    OnPropertyChanged(nameof(CloudAllowStop));
                }
            }
        }
        public CloudStates CloudExportState
        {
            get { return cloudExportState; }
            set
            {
                if (cloudExportState != value)
                {
                    cloudExportState = value;
                    OnPropertyChanged("CloudExportStateString");
                    OnPropertyChanged(nameof(CloudAllowStart));
                    OnPropertyChanged(nameof(CloudAllowStop));
                }
            }
        }

        /// <summary>
        /// Both cloud flags require CloudAvailable; while it is false, start and stop are both
        /// false whatever CloudExportState is. Example: Idle with CloudAvailable true allows start
        /// only.
        /// </summary>
        public bool CloudAllowStart => CloudAvailable &&
                                       (CloudExportState == CloudStates.Idle || CloudExportState == CloudStates.Error);

        public bool CloudAllowStop => CloudAvailable &&
                                      (CloudExportState == CloudStates.Exporting || CloudExportState == CloudStates.Warning);

        public string CloudOJP
        {
            get { return cloudOJP; }
            // The setter is internal, so only code in the same assembly can change this value. The
            // notification goes out under "OJP".
            internal set
            {
                if (cloudOJP != value)
                {
                    cloudOJP = value;
                    OnPropertyChanged("OJP");
                }
            }
        }

        public string CloudOJPLink
        {
            get { return cloudOJPLink; }
            internal set
            {
                if (cloudOJPLink != value)
                {
                    cloudOJPLink = value;
                    OnPropertyChanged("OJPLink");
                }
            }
        }

        #endregion

        #region For WebApp to know that something changed on PC. We poll these two values onPC and if changed it will update WebApp

        /// <summary>
        /// These use the same state types as the main fields but are set separately. Assigning
        /// DBState or CloudExportState does not change them.
        /// </summary>
        private DBStates dbState2 = DBStates.NotInstalled;
        private CloudStates cloudExportState2 = CloudStates.ServiceNotInstalled;
        public DBStates DBState2
        {
            get { return dbState2; }
            set
            {
                if (dbState2 != value)
                {
                    dbState2 = value;
                    OnPropertyChanged(nameof(DBState2));
                }
            }
        }

        public CloudStates CloudExportState2
        {
            get { return cloudExportState2; }
            set
            {
                if (cloudExportState2 != value)
                {
                    cloudExportState2 = value;
                    OnPropertyChanged(nameof(CloudExportState2));
                }
            }
        }

        #endregion
    }
}
