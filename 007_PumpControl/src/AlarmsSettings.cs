/*
 * Checks each monitored pump-unit reading against its configured limits and turns alarm state
 * changes into diagnostic trouble codes. AlarmsSettings holds one AlarmSettings per reading. When
 * Alarms is constructed, it pairs each setting with its ChannelModel, creating an Alarm that
 * re-evaluates whenever the channel value or its settings change. Alarm setters raise their events
 * only on a real state change, so Alarms forwards each transition once, as set or cleared, to
 * MPCDiagnosticMessages. LockupAlarm has no channel; it polls device data on a 100 ms timer and
 * raises its own timeout event.
 */
using System.Text.Json.Serialization;
using PumpControl.Models;
using NLog;

namespace PumpControl
{
    /// <summary>
    /// Serialized settings root. Each property defaults to a fresh AlarmSettings tied to its tag,
    /// and isSettable false marks the lockup entry apart from the adjustable limits.
    /// </summary>
    public class AlarmsSettings
    {
        public AlarmSettings EngineOilPressure { get; set; } = new AlarmSettings(Tags.EngineOilPressure, isSettable: true);
        public AlarmSettings EngineCoolantTemperature { get; set; } = new AlarmSettings(Tags.EngineCoolantTemperature, isSettable: true);
        public AlarmSettings TransmissionOilTemperature { get; set; } = new AlarmSettings(Tags.TransmissionOilTemperature, isSettable: true);
        public AlarmSettings PEOilPressure { get; set; } = new AlarmSettings(Tags.PEOilPressure, isSettable: true);
        public AlarmSettings PEOilTemperature { get; set; } = new AlarmSettings(Tags.PEOilTemperature, isSettable: true);
        public AlarmSettings HydraulicOilTemperature { get; set; } = new AlarmSettings(Tags.HydraulicOilTemperature, isSettable: true);
        public AlarmSettings BatteryVoltage { get; set; } = new AlarmSettings(Tags.BatteryVoltage, isSettable: true);
        public AlarmSettings LockupTimeout { get; set; } = new AlarmSettings(Tags.LockupTimeout, isSettable: false);

        /// <summary>
        /// Built anew on every read in a fixed order, so changes to the returned list never alter
        /// the settings. JsonIgnore keeps this derived view out of the serialized form.
        /// </summary>
        [JsonIgnore]
        public List<AlarmSettings> List
        {
            get
            {
                List<AlarmSettings> list = new List<AlarmSettings>();
                list.Add(EngineOilPressure);
                list.Add(EngineCoolantTemperature);
                list.Add(TransmissionOilTemperature);
                list.Add(PEOilPressure);
                list.Add(PEOilTemperature);
                list.Add(HydraulicOilTemperature);
                list.Add(BatteryVoltage);
                list.Add(LockupTimeout);
                return list;
            }
        }

        /// <summary>
        /// The same entries filtered by IsSettable; with the defaults above this leaves out
        /// LockupTimeout.
        /// </summary>
        [JsonIgnore]
        public List<AlarmSettings> SettingsList
        {
            get => List.Where(x => x.IsSettable).ToList();
        }
    }

    /// <summary>
    /// One limit pair for one channel. It keeps a low and a high alarm flag, mirrors them onto the
    /// channel, and raises an event on each change.
    /// </summary>
    public class Alarm
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public delegate void AlarmStateChangedEvent(object sender);

        public event AlarmStateChangedEvent? MinAlarmStateChanged;
        public event AlarmStateChangedEvent? MaxAlarmStateChanged;

        private bool _minAlarmActive;

        /// <summary>
        /// The setter returns early on an unchanged value, so the channel mirror and
        /// MinAlarmStateChanged are touched only on a real transition; Alarms relies on this to
        /// post each trouble code once per change.
        /// </summary>
        public bool MinAlarmActive
        {
            get
            {
                return _minAlarmActive;
            }

            set
            {
                if (_minAlarmActive == value)
                {
                    return;
                }

                _minAlarmActive = value;
                this.ChannelReference.MinAlarmActive = value;
                MinAlarmStateChanged?.Invoke(this);
            }
        }

        private bool _maxAlarmActive;

        /// <summary>
        /// Same change-only pattern as MinAlarmActive, for the high limit.
        /// </summary>
        public bool MaxAlarmActive
        {
            get
            {
                return _maxAlarmActive;
            }

            set
            {
                if (_maxAlarmActive == value)
                {
                    return;
                }

                _maxAlarmActive = value;
                this.ChannelReference.MaxAlarmActive = value;
                MaxAlarmStateChanged?.Invoke(this);
            }
        }

        public ChannelModel ChannelReference { get; set; }
        public AlarmSettings AlarmSettings { get; set; }
        private readonly Device _device;

        public float CurrentValue { get; set; }
        public string MinAlarmDiagCode { get; set; }
        public string MaxAlarmDiagCode { get; set; }

        /// <summary>
        /// Kept between evaluations so the start and end of the on-delay window are each detected
        /// and logged once.
        /// </summary>
        private bool StartupPhase = false;

        /// <summary>
        /// Trouble codes are copied from the settings once, here. The current channel value is
        /// evaluated immediately, so the alarm state is correct before the first ValueChanged
        /// event. With a null channel both the evaluation and the subscription are skipped.
        /// </summary>
        public Alarm(Device device, AlarmSettings alarmSettings, ChannelModel channelReference)
        {
            _device = device;
            this.AlarmSettings = alarmSettings;
            if (AlarmSettings != null)
                AlarmSettings.PropertyChanged += this.OnAlarmSettingsChanged;

            this.MinAlarmDiagCode = alarmSettings.MinAlarmErrorCode;
            this.MaxAlarmDiagCode = alarmSettings.MaxAlarmErrorCode;

            ChannelReference = channelReference;
            if (channelReference != null)
            {
                this.UpdateValueAndAlarmState(channelReference.Value);
                channelReference.ValueChanged += this.OnCurrentValueChanged;
            }
        }

        #region Events

        private void OnAlarmSettingsChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.UpdateValueAndAlarmState(CurrentValue);
        }
        
        /// <summary>
        /// Only a ChannelModel sender carries a value to evaluate; other senders are ignored.
        /// </summary>
        private void OnCurrentValueChanged(object? sender)
        {
            if (sender is ChannelModel)
            {
                this.UpdateValueAndAlarmState(((ChannelModel)sender).Value);
            }
        }
        #endregion Events

        #region Methods

        /// <summary>
        /// Recomputes both flags on every call, from the value, the settings, the engine state and
        /// the on-delay window; inside the hysteresis band a flag keeps its state. The setters then
        /// decide whether anything is reported.
        /// </summary>
        public void UpdateValueAndAlarmState(float currentValue)
        {
            CurrentValue = currentValue;
            if (!ChannelReference.IsAvailable)
            {
                MinAlarmActive = false;
                MaxAlarmActive = false;
                return;
            }

            // The hysteresis is a fraction of the span between the limits. For example, Min 10,
            // Max 110 and Hysteresis 0.05 give a band of 5 units.
            float hysteresisValue = AlarmSettings.Hysteresis * (AlarmSettings.MaxAlarmSetpoint - AlarmSettings.MinAlarmSetpoint);

            bool previousStartupPhase = StartupPhase;
            // True while the current time is within OnDelaySpan after engine start. With a 30 s
            // delay, an engine started 20 s ago gives true, and one started 40 s ago gives false.
            StartupPhase = _device.DeviceData.EngineStartedTimeStamp.Add(AlarmSettings.OnDelaySpan) > DateTime.Now;
            // Window transitions are logged only when an enabled side actually depends on the
            // engine running; otherwise the window has no effect.
            if ((AlarmSettings.MinAlarmEnabled && AlarmSettings.MinAlarmActiveWhenEngineRunning) || (AlarmSettings.MaxAlarmEnabled && AlarmSettings.MaxAlarmActiveWhenEngineRunning))
            {
                if (StartupPhase && !previousStartupPhase)
                {
                    _logger.Info($"{_device.LogPrefix}{Tags.AlarmDelayTimeActive}{AlarmSettings.Name}{Tags.IsNow}");
                    System.Diagnostics.Debug.WriteLine($"{_device.LogPrefix}{Tags.AlarmDelayTimeActive}{AlarmSettings.Name}{Tags.IsNow}");
                }
                if (!StartupPhase && previousStartupPhase)
                {
                    _logger.Info($"{_device.LogPrefix}{Tags.AlarmDelayTimeActive}{AlarmSettings.Name}{Tags.IsOff}");
                    System.Diagnostics.Debug.WriteLine($"{_device.LogPrefix}{Tags.AlarmDelayTimeActive}{AlarmSettings.Name}{Tags.IsOff}");
                }
            }


            if (!AlarmSettings.MinAlarmEnabled)
            {
                MinAlarmActive = false;
            }
            else if (AlarmSettings.MinAlarmActiveWhenEngineRunning && (StartupPhase || !_device.DeviceData.EngineIsRunning))
            {
                // A side gated on the engine running is held off during the on-delay and whenever
                // the engine is stopped, regardless of the value.
                MinAlarmActive = false;
            }
            else
            {
                // With Min 10 and a band of 5: a value of 8 sets the alarm; a value of 12 keeps
                // its state, because it is below 15; only 15 or above clears it.
                if (CurrentValue < AlarmSettings.MinAlarmSetpoint)
                {
                    MinAlarmActive = true;
                }
                else
                {
                    if (CurrentValue >= AlarmSettings.MinAlarmSetpoint + hysteresisValue)
                        MinAlarmActive = false;
                }
            }

            if (!AlarmSettings.MaxAlarmEnabled)
            {
                MaxAlarmActive = false;
            }
            else if (AlarmSettings.MaxAlarmActiveWhenEngineRunning && (StartupPhase || !_device.DeviceData.EngineIsRunning))
            {
                MaxAlarmActive = false;
            }
            else
            {
                // With Max 110 and a band of 5: a value of 112 sets the alarm; 107 keeps its
                // state, because it is above 105; only 105 or below clears it.
                if (CurrentValue > AlarmSettings.MaxAlarmSetpoint)
                {
                    MaxAlarmActive = true;
                }
                else
                {
                    if (CurrentValue <= AlarmSettings.MaxAlarmSetpoint - hysteresisValue)
                        MaxAlarmActive = false;
                }
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Adds a timeout alarm for a converter lockup that does not engage while driving, evaluated by
    /// polling rather than by channel events.
    /// </summary>
    public class LockupAlarm : Alarm
    {
        public event AlarmStateChangedEvent? TimeoutAlarmStateChanged;

        private bool _timeoutAlarmActive;

        public bool TimeoutAlarmActive
        {
            get
            {
                return _timeoutAlarmActive;
            }

            set
            {
                if (_timeoutAlarmActive == value)
                {
                    return;
                }

                _timeoutAlarmActive = value;
                TimeoutAlarmStateChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// A separate copy, because the base class keeps its device reference private.
        /// </summary>
        private readonly Device _device;
        private System.Timers.Timer lockupAlarmTimer;
        public string TimeoutAlarmCode { get; set; }

        private int TimeoutAlarmActiveCounter = 100;    // * 100 ms = 10 Sek

        /// <summary>
        /// The base constructor gets no channel, so it neither evaluates nor subscribes; the timer
        /// starts at once and drives this alarm from then on.
        /// </summary>
        public LockupAlarm(Device device, AlarmSettings alarmSettings) : base(device, alarmSettings, null)
        {
            _device = device;
            this.AlarmSettings = alarmSettings;
            this.TimeoutAlarmCode = alarmSettings.TimeoutAlarmErrorCode;

            lockupAlarmTimer = new System.Timers.Timer(100);
            lockupAlarmTimer.Elapsed += this.OnLockupAlarmTimer;
            lockupAlarmTimer.Start();
        }

        const int lockupTimerIntervalms = 100;

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so TimeoutAlarmStateChanged and
        /// the trouble-code call also run there. The condition requires engine speed above 1000, a
        /// gear above zero and lockup not engaged.
        /// </summary>
        private void OnLockupAlarmTimer(object? sender, System.Timers.ElapsedEventArgs e)
        {
            if (_device.DeviceData.EngineSpeed.Value > 1000 && _device.DeviceData.TransmissionCurrentGearFeedbackActual > 0 && !_device.DeviceData.TransmissionLockupEngaged)
            { 
                // The counter stops at zero rather than going negative, so the alarm stays set for
                // as long as the condition holds.
                if (TimeoutAlarmActiveCounter > 0)
                    TimeoutAlarmActiveCounter--;
                // Reaching zero takes 100 consecutive qualifying ticks. If the condition holds
                // from the first tick, the alarm sets on the 100th tick, about 10 s later.
                if (TimeoutAlarmActiveCounter == 0)
                    TimeoutAlarmActive = true;
                else
                    TimeoutAlarmActive = false;
            }
            else
            {
                // Any tick that fails the condition resets the full count and clears the alarm, so
                // the condition must hold without a break.
                TimeoutAlarmActiveCounter = 100;
                TimeoutAlarmActive = false;
            }

        }
    }

    /// <summary>
    /// Owns every Alarm instance and maps each state event to a trouble code.
    /// </summary>
    public class Alarms
    {
        MPCDiagnosticMessages mpcDiagnosticMessages;
        List<Alarm> _alarms = new List<Alarm>();

        public Alarms(AlarmsSettings settings, Device device, MPCDiagnosticMessages mpcDiagnosticMessages)
        {
            this.mpcDiagnosticMessages = mpcDiagnosticMessages;

            _alarms.Add(CreateAlarm(device, settings.EngineOilPressure, device.DeviceData.EngineOilPressure));
            // This flag is set after the alarm is built, so the first evaluation in the Alarm
            // constructor runs without this gating; later evaluations use it.
            settings.EngineOilPressure.MinAlarmActiveWhenEngineRunning = true;
            _alarms.Add(CreateAlarm(device, settings.EngineCoolantTemperature, device.DeviceData.EngineCoolantTemperature));
            _alarms.Add(CreateAlarm(device, settings.TransmissionOilTemperature, device.DeviceData.TransmissionOilTemperature));
            _alarms.Add(CreateAlarm(device, settings.PEOilPressure, device.DeviceData.PumpPELubeOilPressure));
            settings.PEOilPressure.MinAlarmActiveWhenEngineRunning = true;
            _alarms.Add(CreateAlarm(device, settings.PEOilTemperature, device.DeviceData.PumpPELubeOilTemperature));
            _alarms.Add(CreateAlarm(device, settings.HydraulicOilTemperature, device.DeviceData.HydraulicOilTemperature));
            _alarms.Add(CreateAlarm(device, settings.BatteryVoltage, device.DeviceData.EngineBatteryVoltage));
            _alarms.Add(CreateAlarm(device, settings.LockupTimeout));
        }

        /// <summary>
        /// Overload without a channel: it always creates a LockupAlarm and hooks only its timeout
        /// event.
        /// </summary>
        private Alarm CreateAlarm(Device device, AlarmSettings alarmSettings)
        {
            LockupAlarm alarm = new LockupAlarm(device, alarmSettings);
            alarm.TimeoutAlarmStateChanged += this.OnStateChanged;

            return alarm;
        }

        private void OnStateChanged(object sender)
        {
            var alarm = (LockupAlarm)sender;
            // Timeout transitions are reported as Warning, while limit alarms are reported as
            // Error; the active flag tells the message list whether the code is being set or
            // cleared.
            this.mpcDiagnosticMessages.AddDiagnosticTroubleCode(alarm.TimeoutAlarmCode, DiagMessageModel.MessageSources.System, DiagMessageModel.MessageType.Warning, alarm.TimeoutAlarmActive, Tags.AlarmEvent);
        }

        /// <summary>
        /// Overload for channel-backed limits, which hooks both the low and the high event.
        /// </summary>
        private Alarm CreateAlarm(Device device, AlarmSettings alarmSettings, ChannelModel value)
        {
            Alarm alarm = new Alarm(device, alarmSettings, value);
            alarm.MinAlarmStateChanged += this.OnMinStateChanged;
            alarm.MaxAlarmStateChanged += this.OnMaxStateChanged;

            return alarm;
        }

        private void OnMinStateChanged(object sender)
        {
            var alarm = (Alarm)sender;
            this.mpcDiagnosticMessages.AddDiagnosticTroubleCode(alarm.MinAlarmDiagCode, DiagMessageModel.MessageSources.System, DiagMessageModel.MessageType.Error, alarm.MinAlarmActive, Tags.AlarmEvent);
        }

        private void OnMaxStateChanged(object sender)
        {
            var alarm = (Alarm)sender;
            this.mpcDiagnosticMessages.AddDiagnosticTroubleCode(alarm.MaxAlarmDiagCode, DiagMessageModel.MessageSources.System, DiagMessageModel.MessageType.Error, alarm.MaxAlarmActive, Tags.AlarmEvent);
        }
    }
}
