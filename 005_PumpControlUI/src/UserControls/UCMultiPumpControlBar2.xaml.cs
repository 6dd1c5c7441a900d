/*
 * Drives a group of pumps from one control bar, where the chosen group and work mode decide which
 * devices each button's command reaches. Most button handlers build a CommandModel and pass it to
 * SendToAllSelected, which picks running pumps in the current mode and skips disabled,
 * uncontrollable and boost pumps. It then sends the command only to the pumps that this bar and
 * window may control. In AUTORATE mode the up and down buttons change a combined rate setpoint,
 * which AutorateControl recalculates, instead of sending RPM steps. Valve PropertyChanged events
 * keep one summary valve symbol for the selected group up to date.
 */
using PumpControl.Autorate;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using PumpControl_UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCMultiPumpControlBar2.xaml
    /// </summary>
    public partial class UCMultiPumpControlBar2 : UserControl
    {
        /// <summary>
        /// Group names shown in CBGroup; the selected string is passed as is to
        /// ActiveDevicesInGroup and to the window settings.
        /// </summary>
        private static readonly string[] GROUPS = { "ABCD", "A", "B", "C", "D", "-" };

        public PumpControl.MultiPumpControl MPC
        {
            // Casts DataContext on first use and caches the result. Later DataContext changes are
            // ignored, but a null result is not cached, so the cast is retried until it succeeds.
            get
            {
                if (mpc == null) mpc = this.DataContext as PumpControl.MultiPumpControl;
                return mpc;
            }
        }
        private PumpControl.MultiPumpControl mpc;
        public string SelectedGroup { get; set; }
        public int ControlBarID { get; set; }
        /// <summary>
        /// One summary valve shared by both valve symbols; RefreshValveState writes its Position
        /// and BtnValve reads its state.
        /// </summary>
        public ValveData Valve { get; set; } = new ValveData();

        /// <summary>
        /// The mode this bar last switched to. It decides whether the speed buttons change RPM or
        /// rate, and which devices SendToAllSelected targets.
        /// </summary>
        PumpControl.Models.DeviceData.WorkModes workMode = PumpControl.Models.DeviceData.WorkModes.Manual;

        System.Threading.SynchronizationContext syncContext = System.Threading.SynchronizationContext.Current;

        public UCMultiPumpControlBar2()
        {
            InitializeComponent();
            CBGroup.ItemsSource = GROUPS;
            CBWorkMode.ItemsSource = Helper.GetDescriptionList<PumpControl.Models.DeviceData.WorkModes>();
            CBWorkMode.SelectedValue = PumpControl.Models.DeviceData.WorkModes.Manual;
            // The mode change is handled on DropDownClosed, so it runs once when the operator
            // closes the list rather than on every selection change.
            CBWorkMode.DropDownClosed += CBWorkMode_DropDownClosed;
            UCValveSymbol.DataContext = Valve;
            UCBtnValveSymbol.DataContext = Valve;
        }

        /// <summary>
        /// Kept so the rate seeding in CBWorkMode_DropDownClosed runs only on a change into
        /// AUTORATE, not on re-selecting it.
        /// </summary>
        private PumpControl.Models.DeviceData.WorkModes previousWorkMode = PumpControl.Models.DeviceData.WorkModes.Manual;

        #region PumpCommand

        private void BtnGo_Click(object sender, RoutedEventArgs e)
        {
            double factor = this.MPC.AutorateControl.TreatmentPressure;
            // A treatment pressure of zero or less counts as unset, and the operator must enter
            // one first; cancelling the dialog aborts the start.
            if (factor <= 0)
            {
                // Let's enter Threatment Pressure Setpoint, because it is not set.
                InputValueWindow wnd = new InputValueWindow();
                float newValue = 50;
                bool result = wnd.ShowWindow(InputValueWindow.Mode.ThreatmentPressureSetpoint, (float)factor, out newValue, -1);
                if (result)
                {
                    this.MPC.AutorateControl.TreatmentPressure = newValue;
                }
                else { return; }
            }
            
            // Hold with false releases the hold that SetRate and the mode change apply.
            SendToAllSelected(new CommandModel(Commands.HoldAutorate, false));
        }

        private void BtnHold_Click(object sender, RoutedEventArgs e)
        {
            HoldAllPumps();
        }

        public void HoldAllPumps()
        {
            SendToAllSelected(new CommandModel(Commands.HoldAutorate, true));
        }

        private void CBWorkMode_DropDownClosed(object sender, System.EventArgs e)
        {
            if ((PumpControl.Models.DeviceData.WorkModes)CBWorkMode.SelectedValue == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                // Without a valid autorate license, or when any controllable pump does not allow
                // autorate, the combo box is reset to MAN and nothing is sent.
                if (!MPC.License.AutorateIsValid)
                {
                    MPC?.ShowPopupMessage($"Autorate mode is not available");
                    CBWorkMode.SelectedValue = PumpControl.Models.DeviceData.WorkModes.Manual; // Switch back to MAN
                    return;
                } else
                {
                    var notCompatibleDevices = GetAutorateNotCompatibleDevices();
                    if (notCompatibleDevices.Count > 0)
                    {
                        foreach (PumpControl.Device device in notCompatibleDevices)
                        {
                            MPC?.ShowPopupMessage($"Pump {device.DeviceData.UnitNameOrDefault} is not compatible with autorate feature");
                        }
                        CBWorkMode.SelectedValue = PumpControl.Models.DeviceData.WorkModes.Manual; // Switch back to MAN
                        return;
                    }
                }                
            }

            // The Hold is sent before workMode is assigned, so SendToAllSelected routes it by the
            // mode the pumps are still in.
            SendToAllSelected(new CommandModel(Commands.HoldAutorate, true));

            workMode = (PumpControl.Models.DeviceData.WorkModes)CBWorkMode.SelectedValue;

            // SendToAllSelected sends WorkMode to all active pumps, not only those already in a
            // given mode.
            SendToAllSelected(new CommandModel(Commands.WorkMode, workMode));

            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                if (workMode != previousWorkMode)
                {
                    // On entering AUTORATE, the current combined rate becomes the setpoint, so the
                    // first setpoint matches the present flow. If the rate is 0, no setpoint is
                    // seeded.
                    double rate = this.MPC.GetCombinedRate_m3min(this.SelectedGroup);
                    if (rate > 0)
                    {
                        this.MPC.SetCombinedRateSetpointData(this.SelectedGroup, rate);
                        SetRate(rate, ComparisonMode.LowerOrEqual);
                    }
                }
            }

            previousWorkMode = workMode;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an MPC or its settings, no valve subscriptions or group restore happen for
            // this load.
            if (MPC == null) return;
            if (MPC.Settings == null) return;
            RefreshView();
            foreach (var item in mpc.MultiMissileValveControl.Valves)
            {
                if (item != null)
                {
                    item.PropertyChanged -= ValveData_PropertyChanged;
                    item.PropertyChanged += ValveData_PropertyChanged;
                }
            }
            this.CBGroup.SelectionChanged -= CBGroup_SelectionChanged;
            // Bar 1 and bar 2 each restore their own saved group from the settings of the window
            // that holds them.
            if (this.ControlBarID == 1)
            {
                this.CBGroup.SelectedItem = MPC.Settings.GetWindowSettings(Helper.GetWindowIndex(this)).SelectedGroup1;
            }
            else if (this.ControlBarID == 2)
            {
                this.CBGroup.SelectedItem = MPC.Settings.GetWindowSettings(Helper.GetWindowIndex(this)).SelectedGroup2;
            }
            this.SelectedGroup = (string)this.CBGroup.SelectedItem;
            // Subscribed after the saved group is set, so restoring it does not call
            // SelectedGroupChanged and write the same value back.
            this.CBGroup.SelectionChanged += CBGroup_SelectionChanged;
            RefreshValveState();
        }

        private void ValveData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ValveData.Position) || e.PropertyName == nameof(ValveData.Setpoint)) RefreshValveState();
        }

        private void Timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (MPC.MultiMissileValveControl.Settings.IsEnabled) RefreshValveState();
        }

        public void RefreshValveState()
        {
            // Valves are indexed by each device's ValveIndex. For example, with 3 devices, 3 open
            // gives 90, 3 closed gives 0, 2 open and 1 closed gives 45, and no devices gives 0. A
            // valve that is neither open nor closed only adds to countAll, so it forces 45.
            if (!MPC.MultiMissileValveControl.Settings.IsEnabled) return;
            int countOpened = 0;
            int countClosed = 0;
            int countAll = 0;
            foreach (var device in MPC.ActiveDevicesInGroup(SelectedGroup))
            {
                if (MPC.MultiMissileValveControl.Valves[device.DeviceSettings.ValveIndex].IsClosed) countClosed++;
                else if (MPC.MultiMissileValveControl.Valves[device.DeviceSettings.ValveIndex].IsOpened) countOpened++;
                countAll++;
            }
            if (countAll == 0) Valve.Position = 0;
            else if (countOpened == countAll) Valve.Position = 90;
            else if (countClosed == countAll) Valve.Position = 0;
            else Valve.Position = 45;
        }

        public void RefreshView()
        {
            // The valve control grid is shown only when valve control is enabled, matching the
            // early return in RefreshValveState.
            this.Height = Helper.GetItemHeight(mpc, false);
            if (mpc.MultiMissileValveControl.Settings.IsEnabled) GdValveControl.Visibility = Visibility.Visible;
            else GdValveControl.Visibility = Visibility.Collapsed;
        }

        private void CBGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedGroup = (string)CBGroup.SelectedItem;
            // The change is reported with this bar's ID and window index so the settings that
            // UserControl_Loaded reads can be updated.
            MPC?.SelectedGroupChanged(this.ControlBarID, Helper.GetWindowIndex(this), (string)CBGroup.SelectedItem);
            RefreshValveState();
        }

        private void BtnCPumpControl_Click(object sender, RoutedEventArgs e)
        {
            // Opens a non-modal window over the devices currently in the selected group, owned by
            // this bar's window.
            CPumpControlWindow wnd = new CPumpControlWindow(MPC.ActiveDevicesInGroup(SelectedGroup).ToArray());
            wnd.Owner = Window.GetWindow(this);
            wnd.Show();
            return;
        }

        /// <summary>
        /// Stop is sent as ON while the button is held and OFF when it is released; the instant
        /// neutral and calibration buttons use the same pair.
        /// </summary>
        private void BtnStop_Pressed(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.StopEngine, CommandModes.Set));
        }

        private void BtnStop_Released(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.StopEngine, CommandModes.Clear));
        }

        private void BtnEKill_Click(object sender, RoutedEventArgs e)
        {
            // Emergency kill needs a Yes in the confirmation box before it is sent; Reset total is
            // guarded the same way.
            if (System.Windows.MessageBox.Show(Helper.TryFindTranslation("AreYouSure?"), Helper.TryFindTranslation("E_KILL"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                SendToAllSelected(new CommandModel(Commands.EStop, CommandModes.Set));
            }
        }

        private void BtnInstantNeutral_Pressed(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.InstandNeutral, CommandModes.Set));
        }

        private void BtnInstantNeutral_Released(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.InstandNeutral, CommandModes.Clear));
        }

        private void BtnResetTotal_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Helper.TryFindTranslation("AreYouSure?"), Helper.TryFindTranslation("ResetTotal"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                SendToAllSelected(new CommandModel(Commands.ResetTotalizer, CommandModes.SetAndRelease, 1000));
            }
        }

        private void BtnCalibration_Pressed(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.OverideBraking, CommandModes.Set));
        }

        private void BtnCalibration_Released(object sender, EventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.OverideBraking, CommandModes.Clear));
        }

        private void BtnOverpressureSetpoint_Click(object sender, RoutedEventArgs e)
        {
            InputValueWindow wnd = new InputValueWindow();
            float newValue = 50;
            bool result = wnd.ShowWindow(InputValueWindow.Mode.OverpressureSetpoint, 0, out newValue, MPC.Settings.OverpressureSetpointLimit);
            if (result)
            {
                // The entered value is clamped to OverpressureSetpointLimit even if the dialog
                // returns more.
                if (newValue > MPC.Settings.OverpressureSetpointLimit) newValue = MPC.Settings.OverpressureSetpointLimit;
                SendToAllSelected(new CommandModel(Commands.OverpressureSetPoint, newValue));
            }

        }

        private void BtnGearDown_Click(object sender, RoutedEventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.GearDown, null));
        }

        private void BtnGearUp_Click(object sender, RoutedEventArgs e)
        {
            SendToAllSelected(new CommandModel(Commands.GearUp, null));
        }

        /// <summary>
        /// In AUTORATE the small buttons move the rate by 10 base steps and the large buttons by
        /// 50. In MAN they send RPM steps of 1 and 5.
        /// </summary>
        private void BtnDown_Pressed(object sender, EventArgs e)
        {
            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                IncrementOrDecrementRate(-10);
            }
            else
            {
                SendToAllSelected(new CommandModel(Commands.ButtonDown, (1 * 1f)));
            }

        }

        private void BtnDown2_Pressed(object sender, EventArgs e)
        {
            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                IncrementOrDecrementRate(-50);
            }
            else
            {
                SendToAllSelected(new CommandModel(Commands.ButtonDown, (1 * 5f)));
            }
        }

        private void BtnUp_Pressed(object sender, EventArgs e)
        {
            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                IncrementOrDecrementRate(10);
            }
            else
            {
                SendToAllSelected(new CommandModel(Commands.ButtonUp, (1 * 1f)));
            }
        }

        private void BtnUp2_Pressed(object sender, EventArgs e)
        {
            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate)
            {
                IncrementOrDecrementRate(50);
            }
            else
            {
                SendToAllSelected(new CommandModel(Commands.ButtonUp, (1 * 5f)));
            }
        }

        /// <summary>
        /// Manual Rate setup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSetRate_Click(object sender, RoutedEventArgs e)
        {
            // The dialog shows the setpoint in the display unit, and the entry is converted to
            // m3/min with the combined rate's unit before SetRate.
            double currentRateSetpointInMPCUnit = MPC.GetCombinedRateSetpoint(SelectedGroup);
            InputValueWindow wnd = new InputValueWindow();
            float newValue = 50;
            bool result = wnd.ShowWindow(InputValueWindow.Mode.RateSetpoint, (float)currentRateSetpointInMPCUnit, out newValue, -1);
            if (result)
            {
                double newValue_m3min = PumpControl.Helper.RateToRate_m3min(newValue, MPC.MultiPumpData.CombinedPumpRate.Unit);
                SetRate(newValue_m3min, ComparisonMode.LowerOrEqual);
            }

        }

        /// <summary>
        /// The step is factor times the unit's base step, added to the m3/min setpoint. For
        /// example, factor 50 and a base step of 0.01 give +0.5. Increases use FASTER, and
        /// decreases use SLOWER.
        /// </summary>
        private void IncrementOrDecrementRate(double factor)
        {
            string unit = MPC.MultiPumpData.CombinedPumpRate.Unit;
            double current_m3min = this.MPC.GetCombinedRateSetpoint_m3min(SelectedGroup);
            double incr = factor * PumpControl.Helper.GetRateBaseStep(unit);
            double newValue_m3min = current_m3min + incr;
            if (factor > 0) SetRate(newValue_m3min, ComparisonMode.GreaterOrEqual);
            else SetRate(newValue_m3min, ComparisonMode.LowerOrEqual);
        }
        /// <summary>
        /// Holds the selected pumps before AutorateControl recalculates setpoints for the group;
        /// BtnGo releases the hold.
        /// </summary>
        private void SetRate(double newSetpoint, ComparisonMode comparisonMode)
        {
            SendToAllSelected(new CommandModel(Commands.HoldAutorate, true));
            MPC.AutorateControl.RecalculateRateSetpoints(SelectedGroup, newSetpoint, comparisonMode, true);
        }

        #endregion


        #region HelperFunctions

        private void BtnBrake_Click(object sender, RoutedEventArgs e)
        {
            // Brake and neutral send the same SetGear command as the tile and differ only in the
            // short value.
            SendToAllSelected(new CommandModel(Commands.SetGear, (short)-2));
        }

        private void BtnNeutral_Click(object sender, RoutedEventArgs e)
        {
            short brakingValue = (short)0;
            SendToAllSelected(new CommandModel(Commands.SetGear, brakingValue));
        }

        private void BtnRpmSync_Click(object sender, RoutedEventArgs e)
        {
            // -1 marks that no speed has been found yet. For example, speeds of 1500, 1200 and 0
            // give 1200, and each pump above 0 is then set to 1200.
            float lowestRpm = -1;
            foreach (PumpControl.Device device in MPC.ActiveDevicesOnlyPumpsOnlyRunning)
            {
                if (device.DeviceData.CanControl == false || device.DeviceData.EngineIsRunning == false) continue;
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    if (lowestRpm == -1 && device.DeviceData.EngineSpeedControl.Value > 0) lowestRpm = device.DeviceData.EngineSpeedControl.Value; //prvo dodant vrednosti da ni -1
                    if (device.DeviceData.EngineSpeedControl.Value > 0 && device.DeviceData.EngineSpeedControl.Value < lowestRpm) lowestRpm = device.DeviceData.EngineSpeedControl.Value;
                }
            }

            if (lowestRpm > 0)
            {
                // Commands go straight to each device, so the enabled, work-mode and boost-pump
                // filters of SendToAllSelected do not apply here.
                foreach (PumpControl.Device device in MPC.ActiveDevicesOnlyPumpsOnlyRunning)
                {
                    if (device.DeviceData.EngineSpeedControl.Value > 0)
                    {
                        if (device.DeviceData.CanControl == false || device.DeviceData.EngineIsRunning == false) continue;
                        CommandModel command = new CommandModel(Commands.EngineSpeed, lowestRpm);
                        if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this))) device.DeviceCommands.SendCommand(command);
                    }
                }
            }
        }
        
        public void SendToAllSelected(CommandModel command)
        {
            IEnumerable<PumpControl.Device> actualDevices;
            // In AUTORATE, ordinary commands reach only pumps already in AUTORATE. Otherwise they
            // reach only pumps in MAN, so a pump in any other mode gets neither.
            if (workMode == PumpControl.Models.DeviceData.WorkModes.Autorate && command.Command != Commands.WorkMode)
            {
                actualDevices = this.GetAutorateDevices();
            }
            else
            {
                actualDevices = this.GetNoAutorateDevices();
            }

            if (command.Command == Commands.WorkMode) actualDevices = MPC.ActiveDevicesOnlyPumps;
                       
            foreach (PumpControl.Device device in actualDevices)
            {
                // IsNotBoostPump being false marks a boost pump, which this bar never commands.
                if (device.DeviceSettings.Enabled == false || device.DeviceData.CanControl == false || device.DeviceSettings.IsNotBoostPump == false) continue;
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    device.DeviceCommands.SendCommand(command);
                }
            }
        }

        /// <summary>
        /// Both lists hold only running pumps that this bar and window may control, split by their
        /// reported work mode.
        /// </summary>
        public List<PumpControl.Device> GetAutorateDevices()
        {
            List<PumpControl.Device> list = new List<PumpControl.Device>();
            foreach (PumpControl.Device device in MPC.ActiveDevicesOnlyPumpsOnlyRunning)
            {
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    if (device.DeviceData.WorkMode == PumpControl.Models.DeviceData.WorkModes.Autorate) list.Add(device);
                }
            }
            return list;
        }

        public List<PumpControl.Device> GetNoAutorateDevices()
        {
            List<PumpControl.Device> list = new List<PumpControl.Device>();
            foreach (PumpControl.Device device in MPC.ActiveDevicesOnlyPumpsOnlyRunning)
            {
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    if (device.DeviceData.WorkMode == PumpControl.Models.DeviceData.WorkModes.Manual)
                        list.Add(device);
                }
            }
            return list;
        }

        /// <summary>
        /// Checks all active pumps, not only running ones, since switching modes affects every pump
        /// that gets the command.
        /// </summary>
        private List<PumpControl.Device> GetAutorateNotCompatibleDevices()
        {
            List<PumpControl.Device> list = new List<PumpControl.Device>();
            foreach (PumpControl.Device device in MPC.ActiveDevicesOnlyPumps)
            {
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    if (device.DeviceData.AllowAutorate == false) list.Add(device);
                }
            }
            return list;
        }

        #endregion

        /// <summary>
        /// Toggles the valves against the summary state. If the summary is open, every valve is
        /// closed; if closed, every valve is opened; a mixed state sends nothing. Each command
        /// carries the device's ValveIndex.
        /// </summary>
        private void BtnValve_Click(object sender, RoutedEventArgs e)
        {
            foreach (var device in MPC.ActiveDevicesInGroup(SelectedGroup))
            {
                if (device.DeviceData.IsOnline == false || device.DeviceData.CanControl == false || device.DeviceData.EngineIsEnabled == false) continue;
                if (device.CanControlFromMPC(this.ControlBarID, Helper.GetWindowIndex(this)))
                {
                    if (this.Valve.IsOpened)
                        device?.DeviceCommands.SendCommand(new CommandModel(Commands.CloseValve, device?.DeviceSettings.ValveIndex));
                    else if (this.Valve.IsClosed)
                        device?.DeviceCommands.SendCommand(new CommandModel(Commands.OpenValve, device?.DeviceSettings.ValveIndex));
                }
            }
        }

    }
}
