/*
 * Main content of a window. It builds one field for each enabled device assigned to this window, a
 * device detail box, optional group control bars and the acid boost pump field. It also routes
 * button and menu clicks to the settings, data logger and diagnostic windows. The MultiPumpControl
 * comes lazily from the DataContext through the MultiPumpControl property, which subscribes to
 * popup messages on its first successful access. ReloadView rebuilds the child controls from the
 * device list, while RefreshView only asks the existing children to update. Popup messages and
 * deferred detail-box updates go through the SynchronizationContext captured when the control is
 * constructed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PumpControl;
using PumpControl_UI.Views;


namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for MainWindowsContent.xaml
    /// </summary>
    public partial class UCMainWindowsContent : UserControl
    {
        public MultiPumpControl? multiPumpControl;
        private PopupMessages popupMessages;

        /// <summary>
        /// Captured while the field initializer runs, so the control must be built on the UI thread
        /// for later Post calls to land there.
        /// </summary>
        readonly SynchronizationContext syncContext = SynchronizationContext.Current;


        public UCMainWindowsContent()
        {
            InitializeComponent();
           

       
            popupMessages = new PopupMessages(ICPopupMessages, syncContext);

        }
      

        private void MultiPumpControl_PopupMessage(string message)
        {
          
            popupMessages.AddPopupMessage(message);
        }

     

        /// <summary>
        /// While the cached field is null, each access retries the cast. The first non-null result
        /// is cached and gets the PopupMessage handler, so a later DataContext change is not picked
        /// up here.
        /// </summary>
        private MultiPumpControl? MultiPumpControl
        {
            get
            {
                if (multiPumpControl == null)
                {
                    multiPumpControl = DataContext as MultiPumpControl;
                    if (multiPumpControl != null)
                        multiPumpControl.PopupMessage += MultiPumpControl_PopupMessage;
                }
                return multiPumpControl;
            }
        }

        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            
            // When the bottom panel is visible, windows narrower than 1520 show BrDiagnostics1 and
            // wider windows show BrDiagnostics2.
            if (spBottomPanel.Visibility == Visibility.Visible)
            {
                if (ActualWidth < 1520)
                {
                    BrDiagnostics1.Visibility = Visibility.Visible;
                    BrDiagnostics2.Visibility = Visibility.Hidden;
                }
                else
                {
                    BrDiagnostics1.Visibility = Visibility.Hidden;
                    BrDiagnostics2.Visibility = Visibility.Visible;
                }
            }

            SetTopBarMargin();
        }

        private void SetTopBarMargin()
        {

            // Free width for the top bar is the control width minus twice the SpButtons width and
            // a 30-unit allowance.
            double spWidth = ActualWidth - (SpButtons.ActualWidth * 2) - 30;
            // The bar width is scaled by ItemsSize, and the 54 margin is divided by it. Example:
            // ItemsSize 2 with a 700-wide bar gives 1400 and a margin of 27.
            double generalDataBarWidth = MultiPumpControl == null ? UCTopBar.ActualWidth : UCTopBar.ActualWidth * MultiPumpControl.Settings.ItemsSize;

            double originalMargin = 54;
         
            double usedMargin = MultiPumpControl == null ? originalMargin : originalMargin / MultiPumpControl.Settings.ItemsSize;

            // A top margin is applied only when the scaled bar is wider than the free space, which
            // pushes the placeholder below the buttons; otherwise the margin is zero.
            GeneralDataBarPlaceholder.Margin = generalDataBarWidth > spWidth ? new Thickness(0, usedMargin, 0, 0) : new Thickness(0);
        }


        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

         
            // Only the window with index 0 keeps the button panel and menu; every other window
            // hides both.
            if (Helper.GetWindowIndex(this) != 0)
            {
                SpButtons.Visibility = Visibility.Hidden;
                CmMenu.Visibility = Visibility.Hidden;
            }

            HideOrShowAcidBoostPump();
            SetTopBarMargin();           

        }

        public void HideOrShowAcidBoostPump()
        {

            // Visible only when the acid boost pump is enabled and the device at AcidPumpIndex
            // belongs to this window. This requires a bound MultiPumpControl and an AcidPumpIndex
            // inside the Devices array.
            if ((MultiPumpControl!.MultiMissileValveControl.Settings.AcidBoostPumpIsEnabled) && (Helper.GetWindowIndex(this)) == MultiPumpControl.Devices[MultiPumpControl.MultiMissileValveControl.Settings.AcidPumpIndex].DeviceSettings.WindowIndex)
                    UCAcidBoostPumpField.Visibility = Visibility.Visible;
            else
                    UCAcidBoostPumpField.Visibility = Visibility.Hidden;
        }

        public void RefreshView()
        {
            if (MultiPumpControl == null) return;
            // Updates only the pump fields and group bars that ReloadView created; no children are
            // added or removed.
            foreach (var item in wpPumpControlFields.Children)
            {
                if (item is UCPumpControlField2)
                {
                    (item as UCPumpControlField2)!.RefreshView(-1);
                }

            }

            foreach (var item in SpGroupControlBars.Children)
            {
                if (item is UCMultiPumpControlBar2)
                {
                    (item as UCMultiPumpControlBar2)!.RefreshView();
                }

            }

            HideOrShowAcidBoostPump();

        }

        public void ReloadView()
        {
            if (MultiPumpControl == null) return;

            // Stop is called on each existing pump field before the panel is cleared. Boost pump
            // fields are cleared without such a call.
            foreach (var outerItem in wpPumpControlFields.Children)
            {
                if (outerItem is UCPumpControlField2)
                {
                    (outerItem as UCPumpControlField2)!.Stop();
                }
            }


            wpPumpControlFields.Children.Clear();
            spBoostPumpsFields.Children.Clear();
            // The first regular (non-boost) device placed in this window goes to the detail box,
            // and the flag switches off after that device.
            bool showInDetailBox = true;
            int i;
            for (i = 0; i < MultiPumpControl.Devices.Length; i++)
            {
                Device device = MultiPumpControl.Devices[i];
                int windowIndex = Helper.GetWindowIndex(this);
                if ((device.DeviceSettings.Enabled) && (device.DeviceSettings.WindowIndex == windowIndex))
                {
                    if (device.DeviceSettings.IsBoostPump == false)
                    {
                        UCPumpControlField2 devField = new UCPumpControlField2(MultiPumpControl, i, MultiPumpControl.Settings.DeviceBoxStyle,false);
                        devField.ShowInDetailBox += Dev_ShowInDetailBox;
                        wpPumpControlFields.Children.Add(devField);

                        if (showInDetailBox)
                        {
                            // If that device's settings are not loaded yet, the detail update
                            // waits for DeviceSettingsLoaded. Removing the handler before adding
                            // it keeps repeated reloads from attaching it twice.
                            if (device.DeviceData.DeviceSettingsLoaded)
                                UcDeviceDetails.ChangeDevice(device);
                            else
                            {
                                device.DeviceSettingsLoaded -= Device_DeviceSettingsLoaded;
                                device.DeviceSettingsLoaded += Device_DeviceSettingsLoaded;
                            }
                            showInDetailBox = false;
                        }

                    }
                    else
                    {
                        UCBoostPumpField devField = new UCBoostPumpField(MultiPumpControl, i,0, false);
                        devField.ShowInDetailBox += Dev_ShowInDetailBox;
                        spBoostPumpsFields.Children.Add(devField);
                    }

                }
                
            }

            // The group control bars are recreated on each reload from the two visibility
            // settings, with IDs 1 and 2.
            SpGroupControlBars.Children.Clear();
            if (MultiPumpControl.Settings.MultiControlBar1Visible)
                SpGroupControlBars.Children.Add(new UCMultiPumpControlBar2 { ControlBarID = 1 });
            if (MultiPumpControl.Settings.MultiControlBar2Visible)
                SpGroupControlBars.Children.Add(new UCMultiPumpControlBar2 { ControlBarID = 2 });
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself, then posts the detail change to the captured
        /// context so it runs on the thread that built this control rather than the one raising the
        /// event.
        /// </summary>
        private void Device_DeviceSettingsLoaded(object sender)
        {
            ((Device)sender).DeviceSettingsLoaded -= Device_DeviceSettingsLoaded;
            syncContext.Post(
                        new SendOrPostCallback(
                            (state) =>
                            {
                                UcDeviceDetails.ChangeDevice((Device)sender);
                            }
                        ),
                        null
                    );
        }

        private void Dev_ShowInDetailBox(Device device)
            {
            UcDeviceDetails.ChangeDevice(device);

        }

        private void BtnSettings_Click1(object sender, RoutedEventArgs e)
        {
            GoToSettings((Button)sender);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            GoToSettings(sender);
        }


        /// <summary>
        /// The sender must be a DependencyObject inside a window to own the dialog. Settings are
        /// saved after the modal dialog closes, however it was closed.
        /// </summary>
        private void GoToSettings(object sender)
        {
            Settings settings = new Settings(MultiPumpControl!);
            var win = Window.GetWindow((DependencyObject)sender);
            settings.Owner = win;
            settings.ShowDialog();
            Helper.SaveSettings(MultiPumpControl);
        }

        private void BtnDataLogger_Click(object sender, RoutedEventArgs e)
        {
            ShowDataLoggerWindow();
        }

        private void BtnFile_Click(object sender, RoutedEventArgs e)
        {
            ShowDataLoggerWindow();
        }

        private void BtnDB_Click(object sender, RoutedEventArgs e)
        {
            ShowDataLoggerWindow();
        }


        private void BtnCloud_Click(object sender, RoutedEventArgs e)
        {
            ShowDataLoggerWindow();
        }



        private void BtnDiagnostic_Click(object sender, RoutedEventArgs e)
        {
            ShowDiagnosticWindow(sender);
        }

        /// <summary>
        /// Diagnostic messages are confirmed on every call, even when no window opens because
        /// DiagnosticBoxVisible is set.
        /// </summary>
        private void ShowDiagnosticWindow(object sender)
        {
            MultiPumpControl!.ConfirmDiagMessages();

            if (MultiPumpControl.Settings.DiagnosticBoxVisible)
                return;

            string windowName = "DiagnosticWindow";
            // The window is found by its name, so only one exists at a time. A repeat request
            // restores a minimized window instead of opening another.
            if (!Helper.IsWindowOpen<DiagnosticWindow>(windowName))
            {
                var dWin = new DiagnosticWindow(MultiPumpControl);
                dWin.Name = windowName;

                var win = Window.GetWindow((DependencyObject)sender);
                dWin.Owner = win;
                dWin.Show();
            }
            else
            {
                var w = Application.Current.Windows.OfType<DiagnosticWindow>().Where(w => w.Name.Equals(windowName)).FirstOrDefault();

                if (w.WindowState == WindowState.Minimized) w.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// The data logger, file, database, cloud and menu entries all open this same modal window,
        /// owned by the window that hosts this control.
        /// </summary>
        void ShowDataLoggerWindow()
        {
            var msgWin = new DataLoggerWindow(MultiPumpControl!);
            msgWin.Owner = Window.GetWindow(this);
            msgWin.ShowDialog();
        }

        private void MiDataLogger_Click(object sender, RoutedEventArgs e)
        {
            ShowDataLoggerWindow();
        }

        private void MiDiagnosticMessages_Click(object sender, RoutedEventArgs e)
        {
            ShowDiagnosticWindow(sender);
        }

        private void MiSettings_Click(object sender, RoutedEventArgs e)
        {
            GoToSettings(sender);
        }

        private void MiCloseProgram_Click(object sender, RoutedEventArgs e)
        {
            // Closes the application's main window, not necessarily the window that hosts this
            // control.
            Application.Current.MainWindow.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }
        #endregion
    }
}
