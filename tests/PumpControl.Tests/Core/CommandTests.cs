/*
 * Exercises the per-unit command path. SendCommand queues a command after the unit's validator has
 * checked it against the pump's current DeviceData, and GetCommandToWrite hands accepted commands
 * out one per call in send order, as the link takes them. A refused command never reaches the
 * queue and raises a PopupMessage, which Start collects into popups so tests can count refusals.
 * Further tests call the validators directly for the gear, keypad, brake, hold, valve and
 * acid-pump rules. The last tests check that automatic valve mode adds OpenValve/CloseValve
 * commands on the valve control.
 */
using PumpControl;
using PumpControl.Models;
using Xunit;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl.Tests.Core
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    [Collection("Core")]
    public class CommandTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();
        private readonly List<string> popups = new List<string>();

        public void Dispose() => setup.Dispose();

        /// <summary>
        /// Start enables two pumps, both in group A, and adds one valve control. The valve
        /// control's work mode is Automatic either way, but the control is enabled only when
        /// automaticValves is true. Every popup the control raises is appended to popups.
        /// </summary>
        private MultiPumpControl Start(bool automaticValves = false)
        {
            var mpc = setup.Start(s =>
            {
                s.MultiMissileValveControlSettings.IsEnabled = automaticValves;
                s.MultiMissileValveControlSettings.WorkMode = MultiMissileValveControlSettings.WorkModes.Automatic;
                s.MultiMissileValveControlSettings.MissileValveControlsSettings.Add(new MissileValveControlSettings());
            }, "A", "A");
            mpc.PopupMessage += popups.Add;
            return mpc;
        }

        /// <summary>
        /// Makes up to 20 calls and keeps only those that return true. The result is the whole
        /// queue at that moment, since no test here queues more than a few commands. An empty list
        /// means nothing was queued.
        /// </summary>
        private static List<CommandModel> Drain(PumpControl.Commands.DeviceCommands commands)
        {
            var written = new List<CommandModel>();
            for (int i = 0; i < 20; i++)
            {
                if (commands.GetCommandToWrite(out var command))
                    written.Add(command);
            }
            return written;
        }

        [Fact]
        public void SendCommand_QueuedValidatedAndHandedToTheLinkInOrder()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);
            // Marked running, the state in which the validator tests accept gear and keypad
            // commands.
            pump.DeviceData.EngineIsRunning = true;

            pump.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (short)2));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.EngineSpeed, 1500f));

            Assert.True(pump.DeviceCommands.GetCommandToWrite(out var first));
            Assert.Equal(Commands.StartEngine, first.Command);
            Assert.True(pump.DeviceCommands.GetCommandToWrite(out var second));
            Assert.Equal(Commands.SetGear, second.Command);
            Assert.True(pump.DeviceCommands.GetCommandToWrite(out var third));
            // The float value given to the EngineSpeed command comes out of the queue unchanged.
            Assert.Equal(1500f, third.Value);
            // The three accepted commands were everything queued, and no popup was raised for
            // them.
            Assert.False(pump.DeviceCommands.GetCommandToWrite(out _));
            Assert.Empty(popups);
        }

        [Fact]
        public void Refusal_IsDroppedAndShownAsPopup()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);
            // Gear feedback 2 means the unit is in gear. The brake is only allowed out of gear, so
            // this send is refused.
            pump.DeviceData.TransmissionCurrentGearFeedback = 2;

            pump.DeviceCommands.SendCommand(new CommandModel(Commands.BrakeControl, CommandModes.Set));

            Assert.False(pump.DeviceCommands.GetCommandToWrite(out var command));
            // When GetCommandToWrite returns false, its out command is null.
            Assert.Null(command);
            Assert.Single(popups);
            // The popup text begins with the unit's LogPrefix, which identifies the pump that
            // refused.
            Assert.StartsWith(pump.LogPrefix, popups[0]);
        }

        [Fact]
        public void Queue_KeepsOnlyWhatTheUnitMayTake()
        {
            var mpc = Start();
            // Not taken through CoreSetup.Connected, so CanControl stays unset and the unit's
            // settings are not loaded.
            var pump = mpc.Devices[0];
            pump.DeviceData.Connected = true;

            // Without control only TakeControl and the valve commands pass.
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.TakeControl, CommandModes.Set));
            Assert.Equal(new[] { Commands.TakeControl }, Drain(pump.DeviceCommands).Select(c => c.Command));

            // A disconnected unit takes nothing.
            pump.DeviceData.CanControl = true;
            pump.DeviceData.Connected = false;
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            Assert.Empty(Drain(pump.DeviceCommands));

            // A unit without a link has no target.
            var unconfigured = mpc.Devices[5];
            unconfigured.DeviceData.Connected = true;
            unconfigured.DeviceData.CanControl = true;
            unconfigured.DeviceCommands.SendCommand(new CommandModel(Commands.StartEngine, CommandModes.Set));
            Assert.Empty(Drain(unconfigured.DeviceCommands));
        }

        [Fact]
        public void Queue_HoldsAtMostThreeOfTheSameKeypadPress()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);
            pump.DeviceData.EngineIsRunning = true;

            // Five identical ButtonUp presses go in, and only three of them are kept. ButtonDown
            // is a different key, so it is still queued after them and comes out last.
            for (int i = 0; i < 5; i++)
                pump.DeviceCommands.SendCommand(new CommandModel(Commands.ButtonUp, CommandModes.Set));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.ButtonDown, CommandModes.Set));

            var written = Drain(pump.DeviceCommands).Select(c => c.Command).ToList();
            Assert.Equal(3, written.Count(c => c == Commands.ButtonUp));
            Assert.Equal(Commands.ButtonDown, written.Last());
        }

        [Fact]
        public async Task SetAndRelease_SetsThenClearsAfterTheDelay()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);

            // With SetAndRelease, the test expects a Set first and later a Clear for the same
            // command, with the delay given as the last argument.
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.ResetTotalizer, CommandModes.SetAndRelease, 50));

            var written = new List<CommandModel>();
            // Polls every 20 ms for up to 100 rounds, about two seconds, until both commands have
            // appeared. A single Drain right away would return only the Set.
            for (int i = 0; i < 100 && written.Count < 2; i++)
            {
                await Task.Delay(20);
                written.AddRange(Drain(pump.DeviceCommands));
            }
            Assert.Equal(new[] { CommandModes.Set, CommandModes.Clear }, written.Select(c => c.Mode));
        }

        [Fact]
        public void Validator_GearAndKeypadNeedARunningEngine()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);
            var validator = pump.DeviceCommands.CommandValidator;

            // With the engine stopped, GearUp and ButtonUp are refused, each with a popup. SetGear
            // 0 and GearDown pass without one, so the count is 2.
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.GearUp, CommandModes.Set)));
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.ButtonUp, CommandModes.Set)));
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.SetGear, (object)(short)0)));
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.GearDown, CommandModes.Set)));
            Assert.Equal(2, popups.Count);

            // Once the engine runs, the same two commands pass.
            pump.DeviceData.EngineIsRunning = true;
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.GearUp, CommandModes.Set)));
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.ButtonUp, CommandModes.Set)));
        }

        [Fact]
        public void Validator_WithAutomaticValves_GearNeedsTheOpenValve()
        {
            var mpc = Start(automaticValves: true);
            var pump = CoreSetup.Connected(mpc, 0);
            pump.DeviceData.EngineIsRunning = true;
            var validator = pump.DeviceCommands.CommandValidator;

            // With automatic valves on and the engine running, SetGear 1 and ButtonUp are still
            // refused while the pump's own valve is not open.
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.SetGear, (short)1)));
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.ButtonUp, CommandModes.Set)));

            // The same commands pass once the valve reports POSITION_OPEN.
            pump.DeviceData.ValveData.Position = ValveData.POSITION_OPEN;
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.SetGear, (short)1)));
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.ButtonUp, CommandModes.Set)));
        }

        [Fact]
        public void Validator_BrakeAndHold()
        {
            var mpc = Start();
            var pump = CoreSetup.Connected(mpc, 0);
            var validator = pump.DeviceCommands.CommandValidator;

            // Brake (and gear -2) only out of gear.
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.SetGear, (short)-2)));
            pump.DeviceData.TransmissionCurrentGearFeedback = 2;
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.SetGear, (short)-2)));

            // Hold is always allowed; releasing it needs keypad and gear 1 to be allowed.
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.HoldAutorate, true)));
            // With the engine stopped, the keypad rule refuses the release. It passes only after
            // EngineIsRunning is set.
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.HoldAutorate, false)));
            pump.DeviceData.EngineIsRunning = true;
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.HoldAutorate, false)));
        }

        [Fact]
        public void Validator_ValveClosesOnlyOutOfGearAndOpensOnlyWithRunningEngine()
        {
            var mpc = Start(automaticValves: true);
            var pump = CoreSetup.Connected(mpc, 0);
            // Valve rules live on the valve control's own validator. The command value is a valve
            // index: unit 0 has ValveIndex 0 from WriteSettings.
            var validator = mpc.MultiMissileValveControl.DeviceCommands.CommandValidator;

            // Opening is refused while the pump on that valve has its engine stopped.
            Assert.False(validator.CanOpenValve(new CommandModel(Commands.OpenValve, (object)0)));
            pump.DeviceData.EngineIsRunning = true;
            Assert.True(validator.CanOpenValve(new CommandModel(Commands.OpenValve, (object)0)));

            // Closing is refused while the pump is in gear 2 and allowed again at gear 0.
            pump.DeviceData.TransmissionCurrentGearFeedback = 2;
            Assert.False(validator.CanCloseValve(new CommandModel(Commands.CloseValve, (object)0)));
            pump.DeviceData.TransmissionCurrentGearFeedback = 0;
            Assert.True(validator.CanCloseValve(new CommandModel(Commands.CloseValve, (object)0)));

            pump.DeviceData.Connected = false;
            Assert.False(validator.CanOpenValve(new CommandModel(Commands.OpenValve, (object)0)));
            // Three refusals so far: opening with a stopped engine, closing in gear, and opening
            // for a disconnected pump.
            Assert.Equal(3, popups.Count);

            // A valve with no pump attached closes, and is not opened.
            Assert.True(validator.CanCloseValve(new CommandModel(Commands.CloseValve, (object)5)));
            Assert.False(validator.CanOpenValve(new CommandModel(Commands.OpenValve, (object)5)));
        }

        [Fact]
        public void Validator_AcidPump_NeedsTheAcidValveOpenAndStopsOnlyInNeutral()
        {
            var mpc = Start(automaticValves: true);
            // The acid settings are changed on the live control after construction, and unit 1
            // becomes the acid pump.
            mpc.MultiMissileValveControl.Settings.AcidBoostPumpIsEnabled = true;
            mpc.MultiMissileValveControl.Settings.AcidPumpIndex = 1;
            var acidPump = CoreSetup.Connected(mpc, 1);
            var validator = mpc.MultiMissileValveControl.DeviceCommands.CommandValidator;
            var acidValve = mpc.MultiMissileValveControl.AcidPumpData.AcidValve;

            // StartAcidPump is refused while the acid valve is closed. It is accepted once that
            // valve is open, even though the acid pump's own valve is closed.
            acidValve.Position = ValveData.POSITION_CLOSE;
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.StartAcidPump, CommandModes.Set)));
            acidValve.Position = ValveData.POSITION_OPEN;
            acidPump.DeviceData.ValveData.Position = ValveData.POSITION_CLOSE;
            Assert.True(validator.ValidateCommand(new CommandModel(Commands.StartAcidPump, CommandModes.Set)));

            // With the acid pump in gear 2, stopping it (Clear) and closing the acid valve are
            // both refused, for three popups in all.
            acidPump.DeviceData.TransmissionCurrentGearFeedback = 2;
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.StartAcidPump, CommandModes.Clear)));
            Assert.False(validator.ValidateCommand(new CommandModel(Commands.CloseAcidValve, CommandModes.Set)));
            Assert.Equal(3, popups.Count);
        }

        [Fact]
        public void Automation_OpensTheValveOnNeutralAndClosesItOnBrake()
        {
            var mpc = Start(automaticValves: true);
            var pump = CoreSetup.Connected(mpc, 0);
            pump.DeviceData.EngineIsRunning = true;

            // In automatic valve mode, SetGear 0 makes valve control 0 queue OpenValve and
            // BrakeControl makes it queue CloseValve. Both commands carry this pump's ValveIndex,
            // and the pump's own queue still receives its two commands.
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)0));
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.BrakeControl, CommandModes.Set));
            Assert.Equal(2, Drain(pump.DeviceCommands).Count);

            var valveCommands = Drain(mpc.MultiMissileValveControl.MissileValveControls[0].DeviceCommands);
            Assert.Equal(new[] { Commands.OpenValve, Commands.CloseValve }, valveCommands.Select(c => c.Command));
            Assert.All(valveCommands, c => Assert.Equal(pump.DeviceSettings.ValveIndex, c.Value));
        }

        [Fact]
        public void Automation_LeavesTheValvesAloneInManualValveMode()
        {
            var mpc = Start(automaticValves: false);
            var pump = CoreSetup.Connected(mpc, 0);
            pump.DeviceData.EngineIsRunning = true;

            // With the valve control disabled, the gear command reaches the pump but no valve
            // command is queued.
            pump.DeviceCommands.SendCommand(new CommandModel(Commands.SetGear, (object)(short)0));
            Assert.Single(Drain(pump.DeviceCommands));
            Assert.Empty(Drain(mpc.MultiMissileValveControl.MissileValveControls[0].DeviceCommands));
        }
    }
}
