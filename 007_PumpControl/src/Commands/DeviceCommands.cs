/*
 * Queues operator commands for one pump device, or for an owner with no device, and hands them out
 * one at a time to whatever writes them. SendCommand filters each command by whether the device
 * exists, may be controlled and is connected. AddCommandToQueue then appends it to a list that all
 * callers share, locking on that list. A SetAndRelease command is expanded on a background task
 * into a Set, a delay and a Clear. GetCommandToWrite removes the head, logs it, runs the optional
 * CommandValidator and hands accepted commands to Automation. ValidationHelper turns device and
 * valve-control state into flags that return false rather than throw when the device is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PumpControl.Commands
{
    public class DeviceCommands
    {
        #region props
        public Device Device => device;

        /// <summary>
        /// Null when no device is attached.
        /// </summary>
        public string Target => Device?.Target;

        /// <summary>
        /// Stays null unless the constructor was asked to validate; GetCommandToWrite then accepts
        /// every command.
        /// </summary>
        public CommandValidator CommandValidator { get; set; } = null;
        /// <summary>
        /// Built in the constructor and given every command that GetCommandToWrite accepts.
        /// </summary>
        private Automation automation = null;

        /// <summary>
        /// Raised by AddCommandToQueue after the target check passes. It fires even when the
        /// duplicate limit kept the command out, and before a SetAndRelease command's Set has
        /// reached the queue.
        /// </summary>
        public delegate void     NewCommandEvent(); public event NewCommandEvent NewCommand;

        public enum Commands
        {
            StartEngine,
            StopEngine,
            InstandNeutral,
            LockupInhibit,
            CalHighPressure,
            ResetTotalizer,
            ITRToggle,
            EStop,
            ManualLockup,
            OverpressureShutdownMPC,
            OverpressureShutdownOPTA,
            TakeControl,
            EngineSpeed,
            ButtonUp,
            ButtonDown,
            GearUp,
            GearDown,
            SetGear,
            OverpressureSetPoint,
            CPumpSpeed,
            CPumpSpeedUp,
            CPumpSpeedDown,
            DualFuelOnOff,
            TriggerDm11,
            ConfirmDiagnosticMessages,
            ConfirmDM1Messages,
            BJShowRemote,
            BJHideRemote,
            BJSendKey,
            SAndSShowSettings,
            SAndSHideSettings,
            SAndSSaveTransOilOvertemperatureTrip,
            SAndSSaveTransOilUnderspressureTrip,
            SAndSSaveLubeOilUnderpressureTrip,
            SAndSSaveSuctionUnderpressureTrip,
            TransmissionResetShutdown,
            BrakeControl,
            NeutralControl,
            OpenValve,
            CloseValve,
            OpenAllValves,
            CloseAllValves,
            OpenAcidValve,
            CloseAcidValve,
            ResetCounter,
            StartAcidPump,
            WorkMode,
            AutorateMode,
            ShiftingSchedule,
            SetRate,
            HoldAutorate,
            ZeroSetpoint,
            ResetManualGearControlMax,
            IncreaseManualGearControlMax,
            DecreaseManualGearControlMax,
            LimeTestIgnition,
            LimeTestIgnition2,
            LimeTestStart,
            LimeTestStart2,
            PressureTestStart,
            // Requests of the screens that no link acts on
            RequestPGN,
            RequestDM1,
            RmCommand,
            DiagnosticMessages,
            DM1Messages,
            DM2Messages,
            DiagnosticsCC,
            DialogModeOnOff,
            OverideBraking
        }

        public enum CommandModes
        {// how to send the command
            Clear,
            Set,
            Toggle,
            SetAndRelease,
            On,
            Off,
            ON,
            OFF
        }

        /// <summary>
        /// Value carries either a payload or, for SetAndRelease, the release delay in milliseconds.
        /// No constructor sets Target.
        /// </summary>
        public class CommandModel
        {// model of the command

            #region props
            public string Target { get; set; }

            public Commands Command { get; set; }

            public CommandModes Mode { get; set; }

            public object Value { get; set; }
            #endregion

            #region constructors

            /// <summary>
            /// The delay goes into Value, where OnNewCommand reads it back with an int cast.
            /// </summary>
            public CommandModel(Commands command, CommandModes mode, int releaseDelayMs)
            {
                Command = command;
                Value = releaseDelayMs;
                Mode = mode;
            }
            public CommandModel(Commands command, CommandModes mode)
            {
                Command = command;
                Value = null;
                Mode = mode;
            }
            /// <summary>
            /// This form always uses Set mode, so any value passed is a payload, not a delay.
            /// </summary>
            public CommandModel(Commands command, object value = null)
            {
                Command = command;
                Value = value;
                Mode = CommandModes.Set;
            }
            #endregion
        }

        #endregion

        #region private properties
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Device device;
        private readonly MultiPumpControl multiPumpControl;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<CommandModel> CommandsQueue { get; set; } = new List<CommandModel>();
        #endregion

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        object owner = null;
        /// <summary>
        /// owner is kept only to build log prefixes when device is null.
        /// </summary>
        public DeviceCommands(object owner, Device device, MultiPumpControl multiPumpControl, bool validateCommands)
        {
            this.owner = owner;
            this.device = device;
            this.multiPumpControl = multiPumpControl;
            if (validateCommands)  CommandValidator = new CommandValidator(owner, multiPumpControl, device); 
            automation = new Automation(multiPumpControl, device);
        }

        #region public methods
        public void SendCommand(CommandModel newCommand)
        {
            if (Device == null) // коммандные сообщения для отключённых устройств
            {
                // во всех случаях - добавляем в очередь команд
                AddCommandToQueue(newCommand);
            }
            else
            {
                if (Device.DeviceData.CanControl == false)
                { // отменяем все команады кроме этих трёх
                    // With control not granted, only TakeControl, CloseValve and OpenValve go on;
                    // every other command is dropped silently.
                    if (newCommand.Command != Commands.TakeControl && newCommand.Command != Commands.CloseValve && newCommand.Command != Commands.OpenValve) return;
                }
                if (Device.DeviceData.Connected) // команды для подключённых устройств
                {
                    // Monitor locks are reentrant, so AddCommandToQueue can take the same lock
                    // again inside this one.
                    lock (CommandsQueue) AddCommandToQueue(newCommand); 
                }
                else
                {  // команды для отключённых устройств
                    // Any other command for a disconnected device is dropped; the two valve
                    // commands go to validation instead of the queue.
                    if (newCommand.Command == Commands.CloseValve || newCommand.Command == Commands.OpenValve)
                    {
                        SendCommandToWriteInUnconnectedDevice(newCommand);
                    }
                }
            }
        }
        public void AddCommandToQueue(CommandModel newCommand)
        {
            try
            {
                // A command is queued when there is no device or the device's Target is not empty;
                // otherwise it is ignored. An exception here, including one thrown while reading
                // Target, is caught below and logged.
                if (Device == null || Device.Target.Equals("")==false)
                {
                    lock (CommandsQueue)
                    {
                        if (newCommand.Mode == CommandModes.SetAndRelease)
                        {
                            // The Set and the later Clear reach the queue through SendCommand from
                            // the task, so they pass the same control and connection filters
                            // again.
                            Task.Run(()=>OnNewCommand(newCommand));// вложенно отложенную команду  ставит в очередь
                        }
                        else
                        { // Добавляем основную команду
                            // Checked under the same lock as the Add, so the count cannot change
                            // between the check and the append.
                            if(ToManySameCommandsInBuffer(newCommand)==false) CommandsQueue.Add(newCommand);
                        }
                    }
                    NewCommand?.Invoke();
                }
            }
            catch (Exception ex) { logger.Error(ex, $"command={newCommand?.Command} mode={newCommand?.Mode} was not queued"); }
        }
        /// <summary>
        /// Puts a TakeControl Set ahead of everything already queued, skipping SendCommand's
        /// filters, the duplicate limit and the NewCommand event. After the delay, a Clear follows
        /// through SendCommand and lands at the tail of the queue.
        /// </summary>
        public void InsertTakeControlCommand()
        {
            // Built only to carry the 1000 ms delay in Value; only a plain Set copy is queued.
            CommandModel command = new CommandModel(DeviceCommands.Commands.TakeControl, DeviceCommands.CommandModes.SetAndRelease, 1000);
            var commandTakeControl = new CommandModel(command.Command, CommandModes.Set);
            lock (CommandsQueue)
            {
                // Insert(0) on an empty list gives the same result as Add, so both branches put
                // the command at the head.
                if (CommandsQueue.Count == 0) CommandsQueue.Add(commandTakeControl); else CommandsQueue.Insert(0, commandTakeControl);
            }
            Task.Run(() =>
            {
                int releaseDelayMs = (int)command.Value;
                // A zero or negative delay falls back to 1000 ms.
                if (releaseDelayMs <= 0) releaseDelayMs = 1000;
                Task.Delay(releaseDelayMs).Wait();
                lock (CommandsQueue)
                {
                    var commandClear = new CommandModel(command.Command, DeviceCommands.CommandModes.Clear);
                    SendCommand(commandClear);
                }
            });
        }
        /// <summary>
        /// Runs on a pool thread and blocks it for the whole delay. For example, a Value of 500
        /// queues a Set, waits 0.5 s, then queues a Clear. A Value of 0 waits 1000 ms instead.
        /// </summary>
        private void OnNewCommand(CommandModel command)
        {
            var commandSet = new CommandModel(command.Command, DeviceCommands.CommandModes.Set);
            SendCommand(commandSet);
            int releaseDelayMs = (int)command.Value;
            if (releaseDelayMs <= 0) releaseDelayMs = 1000;
            Task.Delay(releaseDelayMs).Wait();
            var commandClear = new CommandModel(command.Command, DeviceCommands.CommandModes.Clear);
            SendCommand(commandClear);
        }
        private void SendCommandToWriteInUnconnectedDevice(DeviceCommands.CommandModel command)
        {
            // Validation runs only when the device has an index and a validator exists; nothing is
            // queued for this device.
            if (Device?.DeviceSettings?.DeviceIndex != null)
            {
                CommandValidator?.ValidateCommand(command);
            }
        }
        /// <summary>
        /// Applies only to the four step commands ButtonUp, ButtonDown, GearUp and GearDown. For
        /// example, with two GearUp already queued the count is 2, not above 2, so a third is
        /// added; a fourth finds 3 and is refused. Other commands are never limited. Callers
        /// outside AddCommandToQueue must hold the queue lock themselves.
        /// </summary>
        public bool ToManySameCommandsInBuffer(DeviceCommands.CommandModel command)
        {
            if (command.Command == Commands.ButtonUp || command.Command == Commands.ButtonDown || command.Command == Commands.GearUp || command.Command == Commands.GearDown)
            {
                var foundCOmmands = CommandsQueue.FindAll(b => b.Command == command.Command);
                return foundCOmmands.Count> maxSameCommnds;
            }
            return false;
        }
        static int maxSameCommnds = 2;

        /// <summary>
        /// Removes and returns the oldest command. It returns false both when the queue is empty
        /// and when the validator rejects the head, which is then discarded, not put back.
        /// Automation runs while the queue lock is still held.
        /// </summary>
        public bool GetCommandToWrite(out CommandModel command)
        {
            lock (CommandsQueue)
            {
                if (CommandsQueue.Count > 0)
                {
                    command = CommandsQueue[0];
                    CommandsQueue.RemoveAt(0);
                    LogProcessedCommand(command);
                    if(CommandValidator?.ValidateCommand(command) ?? true)
                    {
                        automation.Automate(command);
                        return true;
                    }
                }
            }
            command = null;
            return false;
        }
        public void ClearCommandsQueue()
        {
            lock (CommandsQueue)
            {
                CommandsQueue.Clear();
            }
        }
        private protected void LogProcessedCommand(CommandModel command, string additionalInfo = "")
        {
            // With no device, the log prefix comes from the owner's type. Switch arms are tried in
            // order, so a MissileValveControl matches its own arm, with IP, type name and missile
            // id, before the ExtensionDeviceControlBase arm.
            if (Device == null)
            {
                var commandOwner = owner;
                string arg = commandOwner switch
                {
                    MissileValveControl missileValveControl => $"{missileValveControl.Settings.IP}:port{owner.GetType().Name}:{((PumpControl.Models.MissileValveControlSettings)missileValveControl.Settings).MissileId}", 
                    ExtensionDeviceControlBase extensionDevice => $"{extensionDevice.Settings.IP}:port{owner.GetType().Name}", 
                    _ => owner.GetType().Name, 
                };
                logger.Info($"{arg} \ncommand={command.Command} mode={command.Mode} value={command.Value}");
            }
            else
            {
                // Step commands also log the control value being stepped: gear control for gear
                // commands, engine speed for the buttons, and CPump speed for the CPump steps.
                if (command.Command == Commands.GearDown || command.Command == Commands.GearUp)
                {
                    logger.Info($"{Device.LogPrefix} \ncommand={command.Command} mode={command.Mode} value={command.Value} {additionalInfo} \nSet gear control={Device.DeviceData.GearControl}");
                }
                else if(command.Command == Commands.ButtonDown || command.Command == Commands.ButtonUp)
                {
                    logger.Info($"{Device.LogPrefix} \ncommand={command.Command} mode={command.Mode} value={command.Value} {additionalInfo} \nSet speed={Device.DeviceData.EngineSpeedControl.Value} rpm");
                }
                else if(command.Command == Commands.CPumpSpeedDown || command.Command == Commands.CPumpSpeedUp)
                {
                    logger.Info($"{Device.LogPrefix} \ncommand={command.Command} mode={command.Mode} value={command.Value} {additionalInfo} \nSet speed={Device.DeviceData.CPumpSpeedControl.Value} rpm");
                }
                else
                {
                    logger.Info($"{Device.LogPrefix} \ncommand={command.Command} mode={command.Mode} value={command.Value} {additionalInfo}");
                }

            }
        }
        #endregion
    }
    /// <summary>
    /// Gathers the device and valve-control state that validation reads. Most members fall back to
    /// false when the device or a control object is missing.
    /// </summary>
    public class ValidationHelper
    {
        #region props
        public Device Device
        {           
            // Init-only, so the device is fixed once a constructor has set it.
            get => deviceValue; init => deviceValue = value;
        } Device deviceValue = null;
       
        public bool IsAutorateMode => Device?.DeviceData.WorkMode == PumpControl.Models.DeviceData.WorkModes.Autorate;
        public bool IsBrake => Device?.DeviceData.TransmissionInBrake == true;

        public bool DeviceConnected => Device?.DeviceData.Connected == true;
        public bool EngineIsRunning => Device?.DeviceData.EngineIsRunning == true;
        public bool TransmsissionInGear => Device?.DeviceData.TransmissionInGear == true;
        public bool TransmsissionInNeutral => Device?.DeviceData.TransmissionIsGearNeutral == true;

        /// <summary>
        /// Reads the valve-control settings of the whole MultiPumpControl, not of this device.
        /// </summary>
        public bool MissileValveControlIsEnabled => mpc.MultiMissileValveControl?.Settings?.IsEnabled == true;
        public bool AcidBoostPumpIsEnabled => mpc.MultiMissileValveControl?.Settings?.AcidBoostPumpIsEnabled == true;
        public bool MissileWorkModeIsAutomatic => MissileValveControlIsEnabled && (mpc?.MultiMissileValveControl?.Settings?.WorkMode == PumpControl.Models.MultiMissileValveControlSettings.WorkModes.Automatic);

        #region private props
        #region internal parameters
        private int? AcidPumpIndex => mpc?.MultiMissileValveControl?.Settings?.AcidPumpIndex;
        #endregion
        #region validations
        /// <summary>
        /// True when acid boost is enabled and the configured acid pump index matches this device's
        /// index.
        /// </summary>
        public bool IsAcidBoostPump => AcidBoostPumpIsEnabled && AcidPumpIndex == Device?.DeviceSettings?.DeviceIndex;
        /// <summary>
        /// Checks the acid pump's own device, not this one. A null index or -1 gives false; any
        /// other value is used directly as an index into mpc.Devices.
        /// </summary>
        public bool AcidBoostPumpTransmissionInGear => (AcidPumpIndex == null || AcidPumpIndex == -1) ? false : mpc.Devices[(int)AcidPumpIndex!].DeviceData.TransmissionInGear;
        public bool IsSupplementaryAcidPump => Device?.DeviceSettings.IsSupplementaryAcidPump == true;
        public bool ValveIsOpened => Device?.DeviceData.ValveData?.IsOpened == true;
        

        public bool ValveIsClosed => Device?.DeviceData.ValveData?.IsClosed == true;

        /// <summary>
        /// The two ?? false fallbacks make a missing valve control read as neither all opened nor
        /// all closed.
        /// </summary>
        public bool AllValvesOpened => mpc?.MultiMissileValveControl?.AllValvesOpened ?? false;

        public bool AllValvesClosed => mpc?.MultiMissileValveControl?.AllValvesClosed ?? false;

        public bool AcidValveIsOpened => mpc?.MultiMissileValveControl?.AcidPumpData?.AcidValve?.IsOpened == true;
        public bool AcidValveIsClosed => mpc?.MultiMissileValveControl?.AcidPumpData?.AcidValve?.IsClosed == true;

        public bool AcidSkidPumpIsRunning => mpc?.MultiMissileValveControl?.AcidPumpData?.PumpIsRunning == true;
        #endregion
        #endregion
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly MultiPumpControl mpc;
        #endregion
        #region constructors

        public ValidationHelper(MultiPumpControl multiPumpControl, Device device)
        {
            mpc = multiPumpControl;
            Device = device;
        }
        /// <summary>
        /// Leaves Device null, so every device-based flag reads false.
        /// </summary>
        public ValidationHelper(MultiPumpControl multiPumpControl)
        {
            mpc = multiPumpControl;
        }
        /// <summary>
        /// Treats the command's Value as a valve index. For example, with 4 valves an int 2 selects
        /// the device attached to valve 2, while 4, -1 or a non-int value leaves Device null.
        /// </summary>
        public ValidationHelper(MultiPumpControl multiPumpControl, DeviceCommands.CommandModel command)
        {
            mpc = multiPumpControl;
            var valveIndex = command.Value;
            if (valveIndex is int && (int)valveIndex >= 0 && (int)valveIndex < multiPumpControl?.MultiMissileValveControl?.Valves.Length)
                Device = multiPumpControl?.MultiMissileValveControl?.Valves?[(int)command?.Value]?.DeviceAttached;
        }
        #endregion
    }

}
