/*
 * Holds window placement and size, two selected group names and two indexes. Only the two group
 * selections raise PropertyChanged; the geometry, the maximized state and the indexes are plain
 * fields, so bindings are not told when they change. Geometry starts at zero and the groups
 * default to Basic and RunLog.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace PumpControl.Models
{
    public class WindowSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _windowMaximized = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _windowTop = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _windowLeft = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _selectedGroup1 = "Basic";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _selectedGroup2 = "RunLog";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _windowHeight = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _windowWidth = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _windowIndex = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _deviceIndex = 0;

        /// <summary>
        /// Setters from here to WindowWidth raise no notification, so a bound view does not refresh
        /// when code changes them.
        /// </summary>
        public bool WindowMaximized
        {
            get => _windowMaximized;
            set => _windowMaximized = value;
        }

        public double WindowTop
        {
            get => _windowTop;
            set => _windowTop = value;
        }

        public double WindowLeft
        {
            get => _windowLeft;
            set => _windowLeft = value;
        }

        public double WindowHeight
        {
            get => _windowHeight;
            set => _windowHeight = value;
        }

        public double WindowWidth
        {
            get => _windowWidth;
            set => _windowWidth = value;
        }

        public string SelectedGroup1
        {
            get { return _selectedGroup1; }
            set
            {
                // Raises the event on every assignment, even when the value is unchanged, unlike
                // the equality checks in ValveData.
                _selectedGroup1 = value;
                OnPropertyChanged(nameof(SelectedGroup1));
            }
        }

        public string SelectedGroup2
        {
            get { return _selectedGroup2; }
            set
            {
                _selectedGroup2 = value;
                OnPropertyChanged(nameof(SelectedGroup2));
            }
        }

        public int WindowIndex { 
            get => _windowIndex; 
            set => _windowIndex = value; 
        }

        public int DeviceIndex { 
            get => _deviceIndex; 
            set => _deviceIndex = value;
        }



        private void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
