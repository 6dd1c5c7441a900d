/*
 * Tracks one valve's measured position and commanded setpoint for UI binding. Setting Position
 * raises change notifications for it and each flag derived from it, copies it into the _Position
 * channel, then fires PositionsChanged; setting Setpoint notifies its own flags. The green and red
 * flags mark an open or close setpoint that the position has not yet reached. Position starts as
 * inactive.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace PumpControl.Models
{
    public class ValveData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Position codes; any other integer makes all four Is flags false.
        /// </summary>
        public const int POSITION_OPEN = 90;
        public const int POSITION_CLOSE = 0;
        public const int POSITION_UNKNOWN = 45;
        public const int POSITION_INACTIVE = -1;

        public Device DeviceAttached { get; set; }
        public int MissileIndex { get; set; } = 0;
        public int MissileValveIndex { get; set; } = 0;

        public int Position
        {
            get => _pos;
            set
            {
                // Assigning the current value does nothing, so repeats fire neither notifications
                // nor PositionsChanged.
                if (_pos != value)
                {
                    _pos = value;
                    OnPropertyChanged(nameof(Position));
                    OnPropertyChanged(nameof(IsOpened));
                    OnPropertyChanged(nameof(IsClosed));
                    OnPropertyChanged(nameof(IsUnknown));
                    OnPropertyChanged(nameof(IsInactive));
                    OnPropertyChanged(nameof(SetpointGreen));
                    OnPropertyChanged(nameof(SetpointRed));
                    // The channel is written before PositionsChanged fires, so its handlers see
                    // the new position there.
                    _Position.Value = Position;
                    PositionsChanged?.Invoke(this);
                }
            }
        }
        public ChannelModel _Position { 
            get => _pos_ch;
            set => _pos_ch = value;
        }

        private int _setpoint = 0;
        public int Setpoint
        {
            get { return _setpoint; }
            set
            {
                if (value != _setpoint)
                {
                    _setpoint = value;
                    OnPropertyChanged(nameof(SetpointOpen));
                    OnPropertyChanged(nameof(Setpoint));
                    OnPropertyChanged(nameof(SetpointClose));
                    OnPropertyChanged(nameof(SetpointGreen));
                    OnPropertyChanged(nameof(SetpointRed));
                }
            }
        }
        /// <summary>
        /// Setpoint 1 means open and 0 means close; any other value makes both false, so neither
        /// colour flag can be set.
        /// </summary>
        public bool SetpointOpen { get => Setpoint == 1; }
        public bool SetpointClose { get => Setpoint == 0; }
        public bool IsOpened { get => Position == POSITION_OPEN; }
        public bool IsUnknown { get => Position == POSITION_UNKNOWN; }
        public bool IsClosed { get => Position == POSITION_CLOSE; }
        public bool IsInactive { get => Position == POSITION_INACTIVE; }
        /// <summary>
        /// Example: setpoint 1 with position 45 gives green; once position becomes 90, green
        /// clears. Setpoint 0 with position 90 gives red.
        /// </summary>
        public bool SetpointGreen { get => SetpointOpen && !IsOpened; }
        public bool SetpointRed { get => SetpointClose && !IsClosed; }
        public delegate void PositionChangedEvent(object sender);
        public event PositionChangedEvent PositionsChanged;

        private int _pos = POSITION_INACTIVE;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel _pos_ch = new ChannelModel("RunLog");
    }
}
