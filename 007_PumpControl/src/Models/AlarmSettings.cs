/*
 * Describes one named alarm: whether it can be set, whether its lower and upper limits are enabled
 * and where they sit, and which error code string belongs to each limit and to a timeout. The
 * error codes are picked by matching Name against tag constants, so Name must be one of the listed
 * tags before any code is read. Changes to the two enable flags and the two setpoints are reported
 * through PropertyChanged, but the engine-running flags change without notice. Hysteresis and the
 * on-delay are fixed values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public class AlarmSettings : INotifyPropertyChanged
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PropertyChangedEventHandler? propertyChanged;
        /// <summary>
        /// The explicit add and remove accessors store handlers in the private delegate field that
        /// SendPropertyChanged invokes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged { add => propertyChanged += value; remove => propertyChanged -= value; }

        /// <summary>
        /// Name is the value the error-code properties switch on, and IsSettable is true when the
        /// caller leaves it out.
        /// </summary>
        public AlarmSettings(string name, bool isSettable = true)
        {
            Name = name;
            IsSettable = isSettable;
        }

        public bool IsSettable { get; set; }
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Excluded from JSON, so serializing never reads this getter, which throws
        /// NotImplementedException for any Name outside the eight listed tags.
        /// </summary>
        [JsonIgnore]
        public string MinAlarmErrorCode 
        { 
            get 
            {
                return Name switch
                {
                    Tags.EngineOilPressure => na.tf.CO(),
                    Tags.EngineCoolantTemperature => na.tf.Co(),
                    Tags.TransmissionOilTemperature => na.tf.CP(),
                    Tags.PEOilPressure => na.tf.Cp(),
                    Tags.PEOilTemperature => na.tf.CQ(),
                    Tags.HydraulicOilTemperature => na.tf.Cq(),
                    Tags.BatteryVoltage => na.tf.CR(),
                    Tags.LockupTimeout => na.tf.f(),
                    _ => throw new NotImplementedException()
                }; 
            }
        }

        [JsonIgnore]
        public string MaxAlarmErrorCode
        { 
            get 
            {
                return Name switch
                {
                    Tags.EngineOilPressure => na.tf.Cr(),
                    Tags.EngineCoolantTemperature => na.tf.CS(),
                    Tags.TransmissionOilTemperature => na.tf.Cs(),
                    Tags.PEOilPressure => na.tf.CT(),
                    Tags.PEOilTemperature => na.tf.Ct(),
                    Tags.HydraulicOilTemperature => na.tf.CU(),
                    Tags.BatteryVoltage => na.tf.Cu(),
                    Tags.LockupTimeout => na.tf.f(),
                    _ => throw new NotImplementedException()
                }; 
            }
        }

        [JsonIgnore]
        public string TimeoutAlarmErrorCode
        {
            get
            {
                // Seven tags share one call here and only LockupTimeout gets its own code. That
                // shared call is also what LockupTimeout returns for its minimum and maximum
                // codes.
                return Name switch
                {
                    Tags.EngineOilPressure => na.tf.f(),
                    Tags.EngineCoolantTemperature => na.tf.f(),
                    Tags.TransmissionOilTemperature => na.tf.f(),
                    Tags.PEOilPressure => na.tf.f(),
                    Tags.PEOilTemperature => na.tf.f(),
                    Tags.HydraulicOilTemperature => na.tf.f(),
                    Tags.BatteryVoltage => na.tf.f(),
                    Tags.LockupTimeout => na.tf.CV(),
                    _ => throw new NotImplementedException()
                };
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool minAlarmActiveWhenEngineRunning = false;
        /// <summary>
        /// Unlike the enable and setpoint properties, this flag and the next one raise no
        /// PropertyChanged when set.
        /// </summary>
        public bool MinAlarmActiveWhenEngineRunning
        {
            get => minAlarmActiveWhenEngineRunning;
            set => minAlarmActiveWhenEngineRunning = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool maxAlarmActiveWhenEngineRunning = false;
        public bool MaxAlarmActiveWhenEngineRunning
        {
            get => maxAlarmActiveWhenEngineRunning;
            set => maxAlarmActiveWhenEngineRunning = value;
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool minAlarmEnabled = false;
        public bool MinAlarmEnabled
        {
            get
            {
                return minAlarmEnabled;
            }
            set
            {
                // Returning early on an equal value means listeners hear only real changes, so
                // assigning the same value twice raises at most one event.
                if (minAlarmEnabled == value)
                    return;
                minAlarmEnabled = value;
                SendPropertyChanged(nameof(MinAlarmEnabled));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float minAlarmSetpoint;
        public float MinAlarmSetpoint
        {
            get
            {
                return minAlarmSetpoint;
            }
            set
            {
                // Floats are compared exactly, so any change, however small, is stored and raised.
                // This setpoint starts at 0, while MaxAlarmSetpoint below starts at 100.
                if (value == minAlarmSetpoint)
                    return;
                minAlarmSetpoint = value;
                SendPropertyChanged(nameof(MinAlarmSetpoint));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool maxAlarmEnabled = false;
        public bool MaxAlarmEnabled
        {
            get
            {
                return maxAlarmEnabled;
            }
            set
            {
                if (maxAlarmEnabled == value)
                    return;
                maxAlarmEnabled = value;
                SendPropertyChanged(nameof(MaxAlarmEnabled));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float maxAlarmSetpoint = 100;
        public float MaxAlarmSetpoint
        {
            get
            {
                return maxAlarmSetpoint;
            }
            set
            {
                if (value == maxAlarmSetpoint)
                    return;
                maxAlarmSetpoint = value;
                SendPropertyChanged(nameof(MaxAlarmSetpoint));
            }
        }

        public float Hysteresis => 0.01f;
        public int OnDelaySec => 5;

        [JsonIgnore]
        public TimeSpan OnDelaySpan => new(0, 0, OnDelaySec);

        private void SendPropertyChanged(string name)
        {
            // With no subscribers the field is null, so the event is skipped instead of throwing.
            if (propertyChanged is null)
                return;
            propertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
