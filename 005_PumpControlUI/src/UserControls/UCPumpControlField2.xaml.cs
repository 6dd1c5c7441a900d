/*
 * Displays and controls one pump device taken from a MultiPumpControl, either as a narrow 148-wide
 * panel or a 436-wide panel with a second tab, and turns button presses into CommandModel objects
 * sent through that device. The field device and the DataContext always point at the same device,
 * because DeviceIndex and the device combo box both go through SetDataContext. The constructor
 * picks the device and layout, and UserControl_Loaded then fills the combo boxes and starts
 * listening for selection changes. Every command goes through SendCommand, which holds commands
 * back while the device is in the "Init" state and shows any exception in a message box.
 * Press/release pairs send Set on press and Clear on release, so the device sees the button held
 * only as long as the user holds it.
 */
using PumpControl;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using PumpControl_UI.Views;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PumpControl_UI.UserControls;

/// <summary>
/// Interaction logic for UCPumpControlField2.xaml
/// </summary>
public partial class UCPumpControlField2 : UserControl
{
    #region Constructors

    /// <summary>
    /// Handler type for ShowInDetailBox, which gets the device whose details should be shown
    /// elsewhere.
    /// </summary>
    public delegate void ShowInDetailBoxEvent(Device device);
    /// <summary>
    /// Raised by the details button and by every non-empty combo box selection. It is null-checked
    /// before each call, so having no subscriber is allowed.
    /// </summary>
    public event ShowInDetailBoxEvent? ShowInDetailBox;

    /// <summary>
    /// Position in mpc.Devices of the shown device. It defaults to 0 until the constructor assigns
    /// DeviceIndex.
    /// </summary>
    private int _deviceIndex = 0;
    /// <summary>
    /// Layout mode: 1 selects the wide layout, and any other value selects the narrow one.
    /// </summary>
    private int _viewMode = 0;

    /// <summary>
    /// The device that commands go to and windows are opened for. SetDataContext replaces it when
    /// the index or the selection changes.
    /// </summary>
    private Device device;

    private readonly bool _externalWindow;
    private readonly PumpControl.MultiPumpControl mpc;

    SynchronizationContext? syncContext = SynchronizationContext.Current;

    /// <summary>
    /// Setting this rebinds the whole control to mpc.Devices[value]. An index outside the array
    /// throws here.
    /// </summary>
    public int DeviceIndex
    {
        get
        {
            return _deviceIndex;
        }
        set
        {

            _deviceIndex             = value;
            SetDataContext(mpc.Devices[_deviceIndex]);

        }
    }

    /// <summary>
    /// Setting this both stores the mode and applies the matching width and tab at once.
    /// </summary>
    public int ViewMode
    {
        get
        {
            return _viewMode;
        }
        set
        {

            _viewMode = value;
            RefreshView(_viewMode);
        }
    }

    /// <summary>
    /// Construction order matters: device is first read with DeviceIndex still 0, and the
    /// DeviceIndex setter then replaces it with the requested device before the subscription below
    /// uses it.
    /// </summary>
    public UCPumpControlField2(PumpControl.MultiPumpControl multiPumpControl, int deviceIndex, int viewMode, bool externalWindow)
    {
        mpc = multiPumpControl;

        device = mpc.Devices[DeviceIndex];
        InitializeComponent();

        DeviceIndex = deviceIndex;
        ViewMode = viewMode;
        _externalWindow = externalWindow;


        // Only an embedded panel listens for diagnostic/DM1 changes, and only for CAN or serial
        // devices. Stop removes the handler from whatever device is current at that time.
        if (!externalWindow)
        {
            if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.Can || device.DeviceSettings.CommType == DeviceSettings.CommTypes.Serial)
                device.DeviceData.diagnosticOrDM1MessagesNewOrChanged += DeviceData_diagnosticOrDM1MessagesChanged;
        }
        else
        {
            // In an external window, the details button is hidden and the device selector is
            // shown, so the user switches devices from inside the panel.
            BtnShowDetails2.Visibility = Visibility.Hidden;
            CbDevice.Visibility        = Visibility.Visible;
        }
    }

    #endregion



    #region Methods

    private void DeviceData_diagnosticOrDM1MessagesChanged()
    {

    }

    public void Stop()
    {
        device.DeviceData.diagnosticOrDM1MessagesNewOrChanged -= DeviceData_diagnosticOrDM1MessagesChanged;
    }

    #region General

    /// <summary>
    /// Choices for both group combo boxes: four group letters plus "-".
    /// </summary>
    private static readonly string[] GROUPS = ["A", "B", "C", "D", "-"];

    /// <summary>
    /// Loaded can run again when the control re-enters the visual tree, so the selection handler is
    /// removed before it is added to keep one subscription. It is attached only after SelectedItem
    /// is set, so the first selection made here does not raise ShowInDetailBox.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (mpc != null)
        {
            cbGroup.ItemsSource = GROUPS;
            cbGroup2.ItemsSource = GROUPS;

            CbDevice.ItemsSource = mpc.ActiveDevicesOnlyPumps;

            CbDevice.SelectedItem = mpc.Devices[DeviceIndex];


            SetDataContext(mpc.Devices[DeviceIndex]);

            RefreshView(ViewMode);
            CbDevice.SelectionChanged -= CbDevice_SelectionChanged;
            CbDevice.SelectionChanged += CbDevice_SelectionChanged;
        }
    }

    /// <summary>
    /// The parameter shadows the field, so this.device is needed to update the field. Nothing
    /// changes when mpc is null.
    /// </summary>
    private void SetDataContext(Device device)
    {
        if (mpc != null)
        {
            this.device         = device;
            DataContext         = device;
        }
    }

    /// <summary>
    /// Passing -1 keeps the current mode. For example, RefreshView() with ViewMode 1 gives Width
    /// 436 and tab 1, while mode 0 or 2 gives Width 148 and tab 0. Height comes from Helper and
    /// depends on whether the panel sits in an external window.
    /// </summary>
    public void RefreshView(int newViewMode = -1)
    {
        if (newViewMode == -1)
            newViewMode = ViewMode;

        if (newViewMode == 1)
        {
            Width = 436d;
            TCTabControl.SelectedIndex = 1;
        }
        else
        {
            Width = 148d;
            TCTabControl.SelectedIndex = 0;
        }

        _viewMode = newViewMode;

        Height = Helper.GetItemHeight(mpc, _externalWindow);

        // Both valve grids follow the valve-control setting. Collapsed removes them from layout
        // instead of only hiding them.
        if(mpc.MultiMissileValveControl.Settings.IsEnabled)
        {
            GdValveControl.Visibility = Visibility.Visible;
            GdValveControl2.Visibility = Visibility.Visible;
        }
        else
        {
            GdValveControl.Visibility = Visibility.Collapsed;
            GdValveControl2.Visibility = Visibility.Collapsed;
        }

        // Runs on every refresh, including the one made from the constructor.
        mpc.HighlightAcidPumpAndSupplementaryPumps();
    }

    #endregion

    #region Common

    /// <summary>
    /// Calls Start on the current device and nothing else.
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
    /// The data test window, and for LimeMqtt devices also a Lime test window, open only when the
    /// ShowDataTestWindow setting is on. A single-pump window opens only when Helper finds no
    /// extended view already showing this device. Otherwise the existing window is restored if it
    /// is minimized.
    /// </summary>
    private void ShowInNewWindow()
    {
        if (mpc.Settings.ShowDataTestWindow)
        {
            DataTestWindow dataTestWindow = new DataTestWindow();
            dataTestWindow.Owner = Window.GetWindow(this);
            dataTestWindow.Show();

            dataTestWindow.LvData.ItemsSource = device.DeviceData.Readings;

            if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.LimeMqtt)
            {
                LimeTestWindow limeTestWindow = new(device);
                limeTestWindow.Owner = Window.GetWindow(this);
                limeTestWindow.Show();
            }
        }


        if (!Helper.CheckIfDeviceOpenedInExtendedView(device, out Window extendedViewOpenedWindow))
        {
            SinglePumpControlWindow singlePumpControlWindow = new SinglePumpControlWindow(mpc, DeviceIndex);
            singlePumpControlWindow.Owner = Window.GetWindow(this);
            singlePumpControlWindow.Show();
        }
        else
        {
            if (extendedViewOpenedWindow != null)
            {
                if(extendedViewOpenedWindow.WindowState == WindowState.Minimized)
                    extendedViewOpenedWindow.WindowState = WindowState.Normal;
            }
        }
    }

    private void BtnShowDetails_Click(object sender, RoutedEventArgs e)
    {
        ShowInDetailBox?.Invoke(device);
    }

    /// <summary>
    /// Index -1 is skipped, which happens during the deselect step in BtnPower_Pressed. The linear
    /// search has no break, so the last matching entry sets DeviceIndex. If the device is not
    /// found, the index stays unchanged but the event still fires.
    /// </summary>
    private void CbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CbDevice.SelectedIndex != -1)
        {
            Device device = CbDevice.SelectedItem as Device;
            for (int i = 0; i < mpc.Devices.Length; i++)
            {
                if (device == mpc.Devices[i])
                {
                    DeviceIndex = i;
                }
            }

            ShowInDetailBox?.Invoke(device);
        }

    }

    #endregion

    #region Common (1)

    /// <summary>
    /// Setting the index to -1 and then back forces a real SelectionChanged, so the device is
    /// re-bound and ShowInDetailBox fires again after taking control. Items.Refresh then redraws
    /// the list entries.
    /// </summary>
    private void BtnPower_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.TakeControl, CommandModes.Set));

        int prevSelectedIndex = CbDevice.SelectedIndex;
        CbDevice.SelectedIndex = -1;
        CbDevice.SelectedIndex = prevSelectedIndex;


        CbDevice.Items.Refresh();
    }

    private void BtnPower_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.TakeControl, CommandModes.Clear));
    }

    private void BtnEKill_Click(object sender, RoutedEventArgs e)
    {
        // The device is read from the button's DataContext only to decide whether to ask: when
        // EStop is already active, the command is sent without confirmation. SendCommand still
        // targets the field device.
        Device device = (sender as Button).DataContext as Device;
        if (device.DeviceData.EStop || MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("E_KILL")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
        SendCommand(new(Commands.EStop, CommandModes.SetAndRelease, 1000));
    }

    private void BtnITREnable_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ITRToggle, CommandModes.Set));
    }

    private void BtnITREnable_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ITRToggle, CommandModes.Clear));
    }

    private void BtnManualLockup_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ManualLockup, CommandModes.Set));
    }

    private void BtnManualLockup_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ManualLockup, CommandModes.Clear));
    }

    /// <summary>
    /// Gear buttons 1 through 10 each send SetGear with their number as a short.
    /// </summary>
    private void BtnGear1_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)1));
    }

    private void BtnGear2_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)2));
    }

    private void BtnGear3_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)3));
    }

    private void BtnGear4_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)4));

    }

    private void BtnGear5_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)5));

    }

    private void BtnGear6_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)6));

    }

    private void BtnGear7_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)7));

    }

    private void BtnGear8_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)8));

    }

    private void BtnGear9_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)9));

    }

    private void BtnGear10_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)10));

    }

    private void BtnGearDown_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.GearDown));

    }

    private void BtnGearUp_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.GearUp));

    }

    /// <summary>
    /// Brake is sent as gear -2, and the local ZeroSetpoint flag is cleared right away without
    /// waiting for the device.
    /// </summary>
    private void BtnGearBrake_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SetGear, (short)-2));
        device.DeviceData.ZeroSetpoint = false;
    }

    /// <summary>
    /// Neutral is sent as gear 0.
    /// </summary>
    private void BtnGearNeutral_Click(object sender, RoutedEventArgs e)
    {
        short newValue = 0;

        SendCommand(new(Commands.SetGear, newValue));
    }

    private void BtnInstantNeutral_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.InstandNeutral, CommandModes.Set));
    }

    private void BtnInstantNeutral_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.InstandNeutral, CommandModes.Clear));
    }

    /// <summary>
    /// A single click toggles the lockup inhibit, instead of a Set/Clear pair.
    /// </summary>
    private void BtnLockupInhibit_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.LockupInhibit, CommandModes.Toggle));
    }

    private void BtnShiftingScheduleDrive_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.ShiftingSchedule, DeviceData.ShiftingSchedules.Drive));
    }

    private void BtnShiftingScheduleSport_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.ShiftingSchedule, DeviceData.ShiftingSchedules.Sport));
    }

    private void BtnCalibration_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("CalibratePressureSensorRange")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            SendCommand(new(Commands.CalHighPressure, CommandModes.SetAndRelease, 1000));
    }

    /// <summary>
    /// The dialog limits input with the global OverpressureSetpointLimit. The value is then clamped
    /// again to the device's own limit when it has one. For example, entering 900 with a device
    /// limit of 800 sends 800. Cancelling the dialog sends nothing.
    /// </summary>
    private void BtnOverpressure_Click(object sender, RoutedEventArgs e)
    {
        InputValueWindow inputValueWindow = new();

        if (inputValueWindow.ShowWindow(InputValueWindow.Mode.OverpressureSetpoint, device.DeviceData.OverpressureSetPoint.Value, out float newSetpoint, mpc.Settings.OverpressureSetpointLimit))
        {
            if (device.MultiPumpSettings != null)
            {
                if (newSetpoint > device.MultiPumpSettings.OverpressureSetpointLimit)
                    newSetpoint = device.MultiPumpSettings.OverpressureSetpointLimit;
            }
            SendCommand(new(Commands.OverpressureSetPoint, newSetpoint));
        }
    }

    private void BtnResetTotal_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show($"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("ResetTotal")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            SendCommand(new(Commands.ResetTotalizer, CommandModes.SetAndRelease,1000));
    }

    #endregion

    #region Common (2)

    /// <summary>
    /// Up/Down buttons send a step of 1, and the "2" variants send a step of 5.
    /// </summary>
    private void BtnDown_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ButtonDown, 1f));
    }

    private void BtnDown2_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ButtonDown, 5f));
    }

    private void BtnUp_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ButtonUp, 1f));
    }

    private void BtnUp2_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.ButtonUp, 5f));
    }

    private void BtnStart_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.StartEngine, CommandModes.Set));
    }

    private void BtnStart_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.StartEngine, CommandModes.Clear));
    }

    private void BtnStop_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.StopEngine, CommandModes.Set));
    }

    private void BtnStop_Released(object sender, EventArgs e)
    {
        SendCommand(new(Commands.StopEngine, CommandModes.Clear));
    }

    /// <summary>
    /// PGN and DM1 requests go to every device type. CAN/serial devices also get RmCommand, and Kom
    /// devices or their simulator also get BJShowRemote. Other types get only the first two
    /// commands.
    /// </summary>
    private void BtnDiagnostic_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.RequestPGN));
        SendCommand(new(Commands.RequestDM1));

        if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.Can || device.DeviceSettings.CommType == DeviceSettings.CommTypes.Serial)
        {
            SendCommand(new(Commands.RmCommand));
        }

        if (device.DeviceSettings.CommType == DeviceSettings.CommTypes.Kom || device.DeviceSettings.CommType == DeviceSettings.CommTypes.KomSimulator)
        {
            SendCommand(new(Commands.BJShowRemote));
        }
    }

    /// <summary>
    /// The four data buttons all open the same details window.
    /// </summary>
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
    /// Works only in view mode 0. One shared window named MPCDetailsWindow is used: the first call
    /// creates it with a tag built from the IP, with dots turned into underscores ("a.b.c.d" gives
    /// "DetailsWindow_a_b_c_d"). Later calls only switch its DataContext to this device and restore
    /// it, so the tag keeps the first device's value.
    /// </summary>
    private void OpenDetailsWindow()
    {
        if (ViewMode != 0) return;

        string tag = "DetailsWindow_" + device.DeviceSettings.IP.Replace(".", "_");
        string windowName = "MPCDetailsWindow";
        if (!Helper.IsWindowOpen<DetailsWindow>(windowName))
        {
            DetailsWindow detailsWindow = new(device)
            {
                Name = windowName,
                Title = Helper.TryFindTranslation("DetailsWindow"),
                Tag = tag, 
                Owner = Window.GetWindow(this)
            };
            detailsWindow.Show();
        }
        else
        {
            Window window = Helper.GetWindowByName(windowName);
            window.DataContext = device;
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
        }
    }

    /// <summary>
    /// TCMiddleDisplay pages used here: 0 is the main page, 1 is the pressure test and 2 is the
    /// CPump page.
    /// </summary>
    private void BtnPressureTest_Click(object sender, RoutedEventArgs e)
    {
        TCMiddleDisplay.SelectedIndex = 1;
    }

    private void BtnCPumpBack_Click(object sender, RoutedEventArgs e)
    {
        TCMiddleDisplay.SelectedIndex = 0;
    }

    /// <summary>
    /// Keeps one window named CPumpControlWindow. An open window is refreshed with this device
    /// instead of a second window being opened.
    /// </summary>
    private void BtnCPumpControl_Click(object sender, RoutedEventArgs e)
    {
        string name = "CPumpControlWindow";

        if (!Helper.IsWindowOpen<CPumpControlWindow>(name))
        {
            CPumpControlWindow cPumpControlWindow = new(new[] { device })
            {
                Name = name,
                Owner = Window.GetWindow(this)
            };

            cPumpControlWindow.Show();
        }
        else
        {
            Window window = Helper.GetWindowByName(name);
            CPumpControlWindow? cPumpControlWindow = window as CPumpControlWindow;
            cPumpControlWindow!.RefreshView(new[] { device });

            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
        }
    }

    private void BtnCPump_Click(object sender, RoutedEventArgs e)
    {
        TCMiddleDisplay.SelectedIndex = 2;
    }

    /// <summary>
    /// Leaving the pressure test page clears the lockup inhibit if the device reports it as active,
    /// then returns to page 0.
    /// </summary>
    private void BtnPressureTestBack_Click(object sender, RoutedEventArgs e)
    {
        Device device = (sender as Button).DataContext as Device;
        if (device.DeviceData.LockupInhibit)
            SendCommand(new(Commands.LockupInhibit, CommandModes.Clear));

        TCMiddleDisplay.SelectedIndex = 0;
    }

    /// <summary>
    /// The fixed speed buttons send 100, 75, 50 and 0.
    /// </summary>
    private void BtnCPumpSpeed3_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeed, 100f));

    }

    private void BtnCPumpSpeed2_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeed, 75f));
    }

    private void BtnCPumpSpeed1_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeed, 50f));
    }

    private void BtnCPumpSpeed0_Click(object sender, RoutedEventArgs e)
    {
        float newValue = 0f;

        SendCommand(new(Commands.CPumpSpeed, newValue));
    }

    /// <summary>
    /// Speed Up/Down buttons send a step of 1, and the "2" variants send a step of 5.
    /// </summary>
    private void BtnCPumpUp2_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeedUp, 5f));
    }
    private void BtnCPumpUp_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeedUp, 1f));
    }

    private void BtnCPumpDown_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeedDown, 1f));
    }

    private void BtnCPumpDown2_Pressed(object sender, EventArgs e)
    {
        SendCommand(new(Commands.CPumpSpeedDown, 5f));
    }

    /// <summary>
    /// Forwards the raw key byte from the remote control to the device unchanged.
    /// </summary>
    private void UCBJRemote_KeyPressed(object sender, byte key)
    {
        SendCommand(new(Commands.BJSendKey, key));
    }

    private void UCBJRemote_CloseButtonClick(object sender)
    {
        SendCommand(new(Commands.BJHideRemote));
    }

    private void BtnSAndSSettingsClose_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SAndSHideSettings));
    }

    private void SAndSSaveTransOilOvertemperatureTrip_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SAndSSaveTransOilOvertemperatureTrip));
    }

    private void SAndSSaveTransOilUnderpressureTrip_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SAndSSaveTransOilUnderspressureTrip));
    }

    private void SAndSSaveLubeOilUnderpressureTrip_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SAndSSaveLubeOilUnderpressureTrip));
    }

    private void SAndSSaveSuctionUnderpressureTrip_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.SAndSSaveSuctionUnderpressureTrip));
    }

    /// <summary>
    /// Which way the valve moves depends on the valve's current setpoint: open sends close, and
    /// close sends open. When neither flag is set, nothing is sent.
    /// </summary>
    private void BtnValve_Click(object sender, RoutedEventArgs e)
    {

        if (mpc.MultiMissileValveControl.Valves[device.DeviceSettings.ValveIndex].SetpointOpen)
            SendCommand(new(Commands.CloseValve, device?.DeviceSettings.ValveIndex));
        else if (mpc.MultiMissileValveControl.Valves[device.DeviceSettings.ValveIndex].SetpointClose)
            SendCommand(new(Commands.OpenValve, device?.DeviceSettings.ValveIndex));
    }

    private void BtnResetManualMaxRate_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.ResetManualGearControlMax));
    }

    private void BtnManumaGearControlMaxUp_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.IncreaseManualGearControlMax));
    }

    private void BtnManumaGearControlMaxDown_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.DecreaseManualGearControlMax));
    }

    private void BtnZeroSetpoint_Click(object sender, RoutedEventArgs e)
    {
        SendCommand(new(Commands.ZeroSetpoint));
    }

    /// <summary>
    /// All three fields must parse, or only an error box is shown. The double uses the current
    /// culture. The values travel as a JSON string made by System.Text.Json.
    /// </summary>
    private void BtnPressureTestStart_Click(object sender, RoutedEventArgs e)
    {
        string rpmText      = TbPressureTestRpm.Text;
        string durationText = TbPressureTestDuration.Text;
        string gearText     = TbPressureTestGear.Text;

        if (int.TryParse(rpmText, out int rpm) && double.TryParse(durationText, out double durationSec) && int.TryParse(gearText, out int gear))
        {
            PressureTestParameters param = new()
            {
                Rpm = rpm,
                DurationSec = durationSec,
                Gear = gear,
            };

            string json = System.Text.Json.JsonSerializer.Serialize(param);

            SendCommand(new(Commands.PressureTestStart, json));
        }
        else
        {
            MessageBox.Show(Helper.TryFindTranslation("InvalidInput"), Helper.TryFindTranslation("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// When device is null, the ?. chain yields null and null == false is false, so nothing is
    /// sent. The Target is stamped from the device just before sending. Exceptions are shown to the
    /// user and not rethrown, so callers go on normally.
    /// </summary>
    private void SendCommand(CommandModel command)
    {
        try
        {
            if(device?.DeviceData.State.Equals("Init") == false)
            {
                command.Target = device?.Target;
                device?.DeviceCommands.SendCommand(command);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Helper.TryFindTranslation("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Runs on keyboard focus changes and hands the owning window to Helper for the password check.
    /// </summary>
    private void CheckUIPassword(object sender, KeyboardFocusChangedEventArgs e)
    {
        Helper.CheckUIPassword(Window.GetWindow(this));
    }

    #endregion

    #endregion //Methods

}
