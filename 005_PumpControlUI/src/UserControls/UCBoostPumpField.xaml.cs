/*
 * Shows one pump unit as a compact tile and turns button input into device commands, each built as
 * a CommandModel and passed to the bound device's DeviceCommands.SendCommand. The device comes
 * from the shared MultiPumpControl by index, and setting DeviceIndex both stores that device and
 * makes it the DataContext, so XAML bindings and handlers always act on the same unit.
 * Press-and-release buttons send a matching pair of modes (Engage/Release, On/Off), so a command
 * lasts only while the button is held. One-shot buttons send a single command, and risky ones ask
 * for a Yes first. Other handlers open or reuse shared detail and control windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PumpControl;
using PumpControl.Commands;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using PumpControl_UI.Views;

namespace PumpControl_UI.UserControls
{
    public partial class UCBoostPumpField : UserControl
    {
        /// <summary>
        /// Index into mpc.Devices; it is changed only through DeviceIndex so that the bound device
        /// stays in step with it.
        /// </summary>
        private int _deviceIndex = 0;
        private int _viewMode = 0;
        /// <summary>
        /// Fixed choices for the group combo box, assigned as its ItemsSource when the control
        /// loads.
        /// </summary>
        private static readonly string[] GROUPS = new string[] { "A", "B", "C", "D", "-" };
        /// <summary>
        /// Raised by the details button with this tile's device, so a host can show that unit in
        /// its own detail box.
        /// </summary>
        public delegate void ShowInDetailBoxEvent(Device device);
        public event ShowInDetailBoxEvent ShowInDetailBox;

        /// <summary>
        /// The unit this tile drives; it is set only by SetDataContext, and every command handler
        /// reads it.
        /// </summary>
        private Device device;
        private readonly MultiPumpControl mpc = null;

        public int DeviceIndex
        {
            get
            {
                return _deviceIndex;
            }
            set
            {
                // The index is stored before the device is resolved, so the getter already returns
                // the new value; mpc.Devices is indexed directly, so the value must lie within the
                // device list.
                _deviceIndex = value;
                SetDataContext(mpc.Devices[_deviceIndex]);
            }
        }

        public int ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                // The mode is stored before it is applied, so OpenDetailsWindow, which checks
                // ViewMode, sees the new value.
                _viewMode = value;
                SetViewMode(_viewMode);
            }
        }

        /// <summary>
        /// Captured when the field is initialised, so it holds the context of the thread that
        /// constructs the control.
        /// </summary>
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;


        /// <summary>
        /// Order matters here: mpc must be assigned before DeviceIndex, because its setter reads
        /// mpc.Devices and SetDataContext does nothing while mpc is null. DeviceIndex must also run
        /// before the subscription below, because it is what sets device.
        /// </summary>
        public UCBoostPumpField(MultiPumpControl multiPumpControl, int deviceIndex, int viewMode, bool externalWindow)
        {
            mpc = multiPumpControl;
            InitializeComponent();
            DeviceIndex = deviceIndex;
            ViewMode = viewMode;

            // Only tiles hosted outside an external window listen for diagnostic changes, and only
            // for CPumpFullFast and CPumpTab2 units, the same types that get DM2 requests in
            // BtnDiagnostic_Click.
            if (!externalWindow)
            {
                if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.CPumpFullFast || device.DeviceSettings.CommType == DeviceSettings.CommTypes.CPumpTab2) 
                    device.DeviceData.diagnosticOrDM1MessagesNewOrChanged += DeviceData_diagnosticOrDM1MessagesChanged;
            }
        }

        private void DeviceData_diagnosticOrDM1MessagesChanged()
        {
        }

        /// <summary>
        /// Detaches the diagnostic handler so the device no longer refers to this tile; call it
        /// when the tile is discarded. Removing a handler that was never added, as for external
        /// windows or other comm types, has no effect.
        /// </summary>
        public void Stop()
        {
            device.DeviceData.diagnosticOrDM1MessagesNewOrChanged -= DeviceData_diagnosticOrDM1MessagesChanged;

        }


        /// <summary>
        /// Runs after the constructor and re-applies the device and view mode from the stored index
        /// and mode, then fills the group list; with no mpc the tile is left unbound.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mpc != null)
            {
                cbGroup.ItemsSource = GROUPS;
                SetDataContext(mpc.Devices[DeviceIndex]);
                SetViewMode(ViewMode);
            }
        }

        /// <summary>
        /// The parameter shadows the field; the field and DataContext are always updated together,
        /// so bindings and handlers point at the same unit.
        /// </summary>
        private void SetDataContext(Device device)
        {
            if (mpc != null)
            {
                this.device = device;
                DataContext = device;
            }
        }

        /// <summary>
        /// The requested mode is kept by ViewMode, but every mode gets the same fixed width of 124
        /// here.
        /// </summary>
        private void SetViewMode(int newViewMode)
        {

            Width = 124;
        }

        /// <summary>
        /// Calls Start on the bound device.
        /// </summary>
        private void BtnResetConnectionFailsCounter_Click(object sender, RoutedEventArgs e)
        {
            device.Start();
        }

        private void BtnShowInNewWindow_Click(object sender, RoutedEventArgs e)
        {
            ShowInNewWindow();
        }

        /// <summary>
        /// If Helper reports no extended window for this device, a new SinglePumpControlWindow for
        /// the same index is opened, owned by this tile's window. Otherwise a found window is only
        /// brought back from minimized; a normal or maximized one is left as it is.
        /// </summary>
        private void ShowInNewWindow()
        {
            Window selectedWindow = null;
            if (!Helper.CheckIfDeviceOpenedInExtendedView(device, out selectedWindow))
            {
                SinglePumpControlWindow SinglePumpControlWindow = new SinglePumpControlWindow(mpc, DeviceIndex)
                {
                    Owner = Window.GetWindow(this)
                };

                SinglePumpControlWindow.Show();
            }
            else
            {
                if (selectedWindow != null)
                    if (selectedWindow.WindowState == WindowState.Minimized)
                        selectedWindow.WindowState = WindowState.Normal;
            }
        }

        private void BtnShowDetails_Click(object sender, RoutedEventArgs e)
        {
            ShowInDetailBox?.Invoke(device);
        }

        #region Box0 Commands

        /// <summary>
        /// Power-on is held: On is sent on press and Off on release.
        /// </summary>
        private void BtnPower_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.TakeControl, CommandModes.Set));
        }

        private void BtnPower_Released(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.TakeControl, CommandModes.Clear));

        }

        /// <summary>
        /// Takes the device from the button's DataContext instead of the field. When the unit
        /// already reports EStop, the || short-circuits and the command goes out with no prompt;
        /// otherwise it is sent only if the operator answers Yes.
        /// </summary>
        private void BtnEKill_Click(object sender, RoutedEventArgs e)
        {
            Device device = ((Button)sender).DataContext as Device;

            if (device.DeviceData.EStop || MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("E_KILL")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.EStop, CommandModes.SetAndRelease, 1000));
        }

        /// <summary>
        /// ITR enable is held: On is sent while pressed and Off on release.
        /// </summary>
        private void BtnITREnable_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ITRToggle, CommandModes.Set));
        }

        private void BtnITREnable_Released(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ITRToggle, CommandModes.Clear));

        }

        /// <summary>
        /// Direct gear selection: each of these buttons sends its gear number, 1 to 10, as a short
        /// value.
        /// </summary>
        private void BtnGear1_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)1));
        }
        private void BtnGear2_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)2));
        }
        private void BtnGear3_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)3));
        }
        private void BtnGear4_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)4));
        }
        private void BtnGear5_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)5));
        }
        private void BtnGear6_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)6));
        }
        private void BtnGear7_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)7));
        }
        private void BtnGear8_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)8));
        }
        private void BtnGear9_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)9));
        }
        private void BtnGear10_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)10));
        }

        /// <summary>
        /// Relative gear steps carry no value, only the GearUp or GearDown command.
        /// </summary>
        private void BtnGearDown_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.GearDown, null));
        }

        private void BtnGearUp_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.GearUp, null));
        }

        /// <summary>
        /// Brake uses the same Direct_Gear command as the numbered gears, with the value -2.
        /// </summary>
        private void BtnGearBrake_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, (short)-2));
        }

        private void BtnGearNeutral_Click(object sender, RoutedEventArgs e)
        {
            short sh = 0;   // neutral

            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SetGear, sh));
        }



        /// <summary>
        /// Instant neutral is held: Engage is sent on press and Release on release.
        /// BtnGearNeutral_Click instead sends a one-shot Direct_Gear 0.
        /// </summary>
        private void BtnInstantNeutral_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.InstandNeutral, CommandModes.Set));
        }

        private void BtnInstantNeutral_Released(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.InstandNeutral, CommandModes.Clear));
        }







        #endregion Box0 Commands

        #region Box1 Commands
        /// <summary>
        /// Sends LockupInhibit in Reset mode on a single click, with no confirmation.
        /// </summary>
        private void BtnLockupInhibit_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.LockupInhibit, CommandModes.SetAndRelease, 1000));
        }

        /// <summary>
        /// Asks for confirmation, then sends Calibration as HoldKeyDown with 1000 as the extra
        /// argument; any answer other than Yes sends nothing.
        /// </summary>
        private void BtnCalibration_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("CalibratePressureSensorRange")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CalHighPressure, CommandModes.SetAndRelease, 1000));
        }

        /// <summary>
        /// The value dialog is preset with the current setpoint and the station-wide limit, and
        /// cancelling it aborts. The entry is then clamped to the device's own MultiPumpSettings
        /// limit when there is one: with a limit of 300, an entry of 350 sends 300 and 250 passes
        /// unchanged.
        /// </summary>
        private void BtnOverpressure_Click(object sender, RoutedEventArgs e)
        {
            InputValueWindow ivw = new InputValueWindow();

            if (!ivw.ShowWindow(InputValueWindow.Mode.OverpressureSetpoint, device.DeviceData.OverpressureSetPoint.Value, out float output, mpc.Settings.OverpressureSetpointLimit)) return;

            if (device.MultiPumpSettings != null)
            {
                if (output > device.MultiPumpSettings.OverpressureSetpointLimit)
                    output = device.MultiPumpSettings.OverpressureSetpointLimit;
            }

            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.OverpressureSetPoint, output));
        }

        /// <summary>
        /// Resetting the total uses the same confirm-then-HoldKeyDown pattern as calibration, but
        /// with FlowpressResetCmd.
        /// </summary>
        private void BtnResetTotal_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("ResetTotal")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ResetTotalizer, CommandModes.SetAndRelease, 1000));
        }

        #endregion Box1 Commands

        #region Box2 Commands

        /// <summary>
        /// Speed steps: single arrows move by 1 and double arrows by 5. Only Pressed is handled, so
        /// releasing the button sends nothing.
        /// </summary>
        private void BtnDown_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ButtonDown, 1.0f));
        }

        private void BtnDown2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ButtonDown, 5.0f));
        }

        private void BtnUp_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ButtonUp, 1.0f));
        }

        private void BtnUp2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.ButtonUp, 5.0f));
        }

        /// <summary>
        /// Start and Stop are held commands: Engage is sent on press and Release on release.
        /// </summary>
        private void BtnStart_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.StartEngine, CommandModes.Set));
        }

        private void BtnStart_Released(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.StartEngine, CommandModes.Clear));
        }

        private void BtnStop_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.StopEngine, CommandModes.Set));
        }

        private void BtnStop_Released(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.StopEngine, CommandModes.Clear));
        }





        /// <summary>
        /// Diagnostic and DM1 messages are requested from every unit. DM2 is requested only from
        /// CPumpFullFast and CPumpTab2 units, and DiagnosticsCC only from CPumpCC and SAndSCC
        /// units, so a unit gets at most one of these two extra requests.
        /// </summary>
        private void BtnDiagnostic_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.DiagnosticMessages, null));
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.DM1Messages, null));
            
            if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.CPumpFullFast || device.DeviceSettings.CommType == DeviceSettings.CommTypes.CPumpTab2)
            {
                device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.DM2Messages, null));
            }

            if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.CPumpCC || device.DeviceSettings.CommType == DeviceSettings.CommTypes.SAndSCC)
            {
                device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.DiagnosticsCC, null));
            }
        }


        #endregion Box2 Commands

        #region Box3 Commands
        private void BtnShowEngineData_Click(object sender, RoutedEventArgs e)
        {
            OpenDetailsWindow();
        }

        private void BtnShowTransmissionData_Click(object sender, RoutedEventArgs e)
        {
            OpenDetailsWindow();
        }

        private void BtnShowPumpData_Click(object sender, RoutedEventArgs e)
        {
            OpenDetailsWindow();
        }


        private void BtnShowHydraulicData_Click(object sender, RoutedEventArgs e)
        {
            OpenDetailsWindow();
        }

        /// <summary>
        /// All four data buttons open the same window, and only in view mode 0. One DetailsWindow
        /// is shared by name across tiles. If none is open, one is created for this device, tagged
        /// with its IP with dots replaced by underscores. If one is open, it is switched to this
        /// device through DataContext and restored if minimized, and its tag is left unchanged.
        /// </summary>
        private void OpenDetailsWindow()
        {
            if (ViewMode != 0)
                return;

            string window_tag = "DetailsWindow_" + device.DeviceSettings.IP.Replace(".", "_");
            string window_name = "MPCDetailsWindow";
            if (!Helper.IsWindowOpen<DetailsWindow>(window_name))
            {
                DetailsWindow detailsWindow = new DetailsWindow(device)
                {
                    Name = window_name,
                    Title = Helper.TryFindTranslation("DetailsWindow"),
                    Tag = window_tag,
                    Owner = Window.GetWindow(this)
                };

                detailsWindow.Show();
            }
            else
            {
                Window selectedWindow = Helper.GetWindowByName(window_name);
                selectedWindow.DataContext = device;
                if (selectedWindow.WindowState == WindowState.Minimized)
                    selectedWindow.WindowState = WindowState.Normal;
            }


        }
        #endregion Box3 Commands

        #region CPump Commands
        /// <summary>
        /// One CPumpControlWindow is shared by name. A new one gets a single-element list holding
        /// this device; an open one is refreshed to that list and restored if minimized. The cast
        /// expects the window found under that name to be a CPumpControlWindow.
        /// </summary>
        private void BtnCPumpControl_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.IsWindowOpen<CPumpControlWindow>("CPumpControlWindow"))
            {
                CPumpControlWindow cPumpControlWindow = new CPumpControlWindow([device])
                {
                    Name = "CPumpControlWindow",
                    Owner = Window.GetWindow(this)
                };
                cPumpControlWindow.Show();
            }
            else
            {
                Window selectedWindow = Helper.GetWindowByName("CPumpControlWindow");

                CPumpControlWindow cPumpControlWindow = (CPumpControlWindow)selectedWindow;
                cPumpControlWindow.RefreshView([device]);

                if (selectedWindow.WindowState == WindowState.Minimized)
                    selectedWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Fixed speed presets: 100, 75, 50 and 0 are sent as absolute Rpm values.
        /// </summary>
        private void BtnCPumpSpeed3_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeed, 100f));
        }

        private void BtnCPumpSpeed2_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeed, 75f));
        }

        private void BtnCPumpSpeed1_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeed, 50f));
        }

        private void BtnCPumpSpeed0_Click(object sender, RoutedEventArgs e)
        {
            float ff = 0f;
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeed, ff));
        }

        /// <summary>
        /// Rpm steps up and down by 5 or 1, sent on press only.
        /// </summary>
        private void BtnCPumpUp2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeedUp, 5.0f));
        }

        private void BtnCPumpUp_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeedUp, 1.0f));
        }

        private void BtnCPumpDown_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeedDown, 1.0f));
        }

        private void BtnCPumpDown2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.CPumpSpeedDown, 5.0f));
        }

        /// <summary>
        /// Forwards each joystick key byte unchanged as a CPJoystick command; closing the joystick
        /// sends CPJoystickClose.
        /// </summary>
        private void UCBJRemote_KeyPressed(object sender, byte key)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.BJSendKey, key));
        }

        private void UCBJRemote_CloseButtonClick(object sender)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.BJHideRemote, null));
        }

        /// <summary>
        /// The SAndS handlers send value-less commands: one when the settings window closes and one
        /// for each trip setting to save.
        /// </summary>
        private void BtnSAndSSettingsClose_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SAndSHideSettings, null));

        }

        private void SAndSSaveTransOilOvertemperatureTrip_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SAndSSaveTransOilOvertemperatureTrip, null));
        }

        private void SAndSSaveTransOilUnderpressureTrip_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SAndSSaveTransOilUnderspressureTrip, null));
        }

        private void SAndSSaveLubeOilUnderpressureTrip_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SAndSSaveLubeOilUnderpressureTrip, null));
        }

        private void SAndSSaveSuctionUnderpressureTrip_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(DeviceCommands.Commands.SAndSSaveSuctionUnderpressureTrip, null));
        }
        #endregion
    }
}
