/*
 * Runs a settings dialog that edits the shared MultiPumpControl object through WPF bindings and
 * pushes each tab's edits back to it only when Apply is pressed. On load it builds per-device
 * parameter rows, boost pump rows and valve assignment rows from the controller's settings and
 * devices. Apply reads the selected tab's Tag and runs a tab-specific routine. Most routines call
 * ApplyTab to write the pending binding values into the settings, then persist them, restart a
 * subsystem, refresh or reload the main windows, or restart the whole application. Other handlers
 * import, export and describe license files, clamp the overpressure limit text, and keep valve
 * choices unique across pumps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using PumpControl;
using System.Threading.Tasks;
using System.IO;
using PumpControl_UI.UserControls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public MultiPumpControl mpc = null;

        public Settings(MultiPumpControl mpc)
        {
            // The controller is stored before InitializeComponent, and it is made the DataContext
            // afterwards, so every XAML binding resolves against it.
            this.mpc = mpc;
            InitializeComponent();

            DataContext = mpc;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (SoftwareVersion.ReadVersion("MPC", out string version))
            {
                lblVersion.Content = version;
            }

            // The version label is only set when the version lookup succeeds, so on failure it
            // keeps whatever the XAML gave it.
            CbLanguage.ItemsSource = Localization.GetLanguageListFromFiles();

            // Each device setting becomes one row, in either the boost pump list or the device
            // parameter list. ID is the 1-based position in the full DeviceSettings list, not in
            // the row's own list. For example, if entry 0 is a boost pump and entry 1 is not, the
            // device row is labelled "2".
            for (int i = 0; i < mpc.Settings.DeviceSettings.Count; i++)
            {
                PumpControl.Models.DeviceSettings deviceSettings = mpc.Settings.DeviceSettings[i];
                if (deviceSettings.IsBoostPump)
                    LvBoostPumps.Items.Add(new UCBoostPumpParamsField { DataContext = deviceSettings, ID = (i + 1).ToString() });
                else
                    LvDeviceParams.Items.Add(new UCDeviceParamsField { DataContext = deviceSettings, ID = (i + 1).ToString() });
            }

            // One valve assignment row is created per active pump. Its combo box is hooked here so
            // the choice list can be rebuilt each time it opens.
            foreach (Device device in mpc.ActiveDevicesOnlyPumps)
            {
                UCValveAssigmentField valveAssigmentField = new UCValveAssigmentField(device);
                valveAssigmentField.UCSelectedValve.DropDownOpened += UCSelectedValve_DropDownOpened;
                ICValveAssigment.Items.Add(valveAssigmentField);
            }
        }

        /// <summary>
        /// Rebuilds the opening combo box's items so it only offers valves that are allowed for
        /// this pump, not picked in any other row, and connected to a missile. Valve numbers are
        /// 1-based: array slot i is valve i + 1. For example, if the pump allows valves 1, 2 and 3,
        /// another row holds 2, and slot 2 has MissileIndex -1, the list becomes "-", "1", "3"
        /// minus valve 3, which gives "-", "1".
        /// </summary>
        private void UCSelectedValve_DropDownOpened(object? sender, EventArgs e)
        {
            ComboBox? cb = sender as ComboBox;
            List<int> usedValves = new List<int>();
            List<int> notConnectedValves = new List<int>();

            for (int i = 0; i < ICValveAssigment.Items.Count; i++)
            {
                UCValveAssigmentField? field = ICValveAssigment.Items[i] as UCValveAssigmentField;

                // The row that owns the opening combo box is skipped, so its current valve stays
                // selectable.
                if (field.UCSelectedValve != cb)
                {
                    usedValves.Add(field.SelectedValve);
                }
            }

            for (int i = 0; i < mpc.MultiMissileValveControl.Valves.Length; i++)
            {
                if (mpc.MultiMissileValveControl.Valves[i].MissileIndex == -1)
                    notConnectedValves.Add(i + 1);
            }

            if (cb?.DataContext is Device dev)
            {
                var possibleValveIndices = dev.DeviceSettings.ValveIndices
                    .Where(index => !usedValves.Contains(index) && !notConnectedValves.Contains(index))
                    .Select(index => index.ToString())
                    .ToList();
                // The "-" entry at index 0 means "no valve". CheckValveAssigment rejects any row
                // still set to it.
                possibleValveIndices.Insert(0, "-");

                cb.ItemsSource = possibleValveIndices;
            }
        }

        private void ApplyTabConfiguration()
        {
            // Pump configuration edits are only saved when the controller allows it. A saved
            // change then forces a full application restart.
            if (mpc.CanChangePumpConfiguration)
            {
                foreach (object item in LvDeviceParams.Items)
                {
                    UCDeviceParamsField? deviceParamsField = item as UCDeviceParamsField;

                    deviceParamsField.Save();
                }

                RestartApplication();
            }
            else
            {
                MessageBox.Show(Helper.TryFindTranslation("ChangingPumpConfigurationWarning"), Helper.TryFindTranslation("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ApplyTabBoostPumps()
        {
            if (mpc.CanChangePumpConfiguration)
            {
                foreach (object item in LvBoostPumps.Items)
                {
                    UCBoostPumpParamsField? boostPumpParamsField = item as UCBoostPumpParamsField;

                    boostPumpParamsField.Save();
                }

                RestartApplication();
            }
            else
            {
                MessageBox.Show(Helper.TryFindTranslation("ChangingPumpConfigurationWarning"), Helper.TryFindTranslation("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ApplyTabLicense()
        {
            ApplyTab();

            // ApplyTab must run first so that Settings.LicenseID already holds the value typed in
            // the dialog before it is copied into the persisted app settings.
            mpc.AppSettings.LicenseID = mpc.Settings.LicenseID;
            ApplicationSettings.Write(mpc.AppSettings);

            // The license check runs on the thread pool and is not awaited, so the dialog returns
            // at once. ExecuteLicense runs only after CheckLicense completes.
            Task.Run(async () =>
            {
                await mpc.CheckLicense();
                mpc.ExecuteLicense();
            });
        }

        private void ApplyTabLanguage()
        {
            ApplyTab();

            mpc.AppSettings.Language = mpc.Settings.Language;
            // The new language takes effect immediately through Localization and is then written
            // to the app settings file.
            Localization.SetLanguage(mpc.AppSettings.Language);
            ApplicationSettings.Write(mpc.AppSettings);
        }

        private void ApplyTabGeneral()
        {
            // The text is compared with the stored limit before ApplyTab updates it, because
            // afterwards the two would always match.
            bool currentOPTLimit = TbOPTLimit.Text != mpc.Settings.OverpressureSetpointLimit.ToString();

            ApplyTab();

            // When the limit changed, each controllable device whose current overpressure setpoint
            // is above the new limit is sent that limit. For example, if the limit goes from 300
            // to 250, a pump at 280 receives 250 and a pump at 200 is left alone.
            if (currentOPTLimit)
            {
                foreach (Device device in mpc.Devices)
                {
                    if (device.DeviceData.CanControl)
                    { 
                        if (device.DeviceData.PumpOverpressureSetpoint.Value > mpc.Settings.OverpressureSetpointLimit)
                            device.DeviceCommands.SendCommand(
                                new PumpControl.Commands.DeviceCommands.CommandModel(PumpControl.Commands.DeviceCommands.Commands.OverpressureSetPoint, mpc.Settings.OverpressureSetpointLimit));
                    }
                }
            }
        }

        private void ApplyTabAppearance()
        {
            // Both comparisons must be taken before ApplyTab, while the settings still hold the
            // old style index and full-screen flag.
            bool reloadView = mpc.Settings.DeviceBoxStyle != CbDeviceBoxStyle.SelectedIndex;
            bool resizeWindow = mpc.Settings.FullScreenMode != CbFullScreenMode.IsChecked;

            ApplyTab();

            // Windows of both main window types are resized, because either kind may be open.
            if (resizeWindow && Helper.GetWindowsByType(out List<MainWindow> mainWindow))
            {
                foreach (MainWindow? window in mainWindow) window.ResizeWindow();
            }
            if (resizeWindow && Helper.GetWindowsByType(out List<MainWindow2> mainWindow2))
            {
                foreach (MainWindow2? window in mainWindow2) window.ResizeWindow();
            }

            if (reloadView)
                ReloadView();
        }

        private void ApplyTabDBAndCloud()
        {
            ApplyTab();

            // Apply tab, then persist, then copy the two delete-oldest-jobs values onto the live
            // database object so they take effect without a restart.
            ApplicationSettings.Write(mpc.AppSettings);

            mpc.DBLoggerAndCloud.DB.Data.DeleteOldestJobsEnabled = mpc.DBLoggerAndCloud.Settings.DeleteOldestJobsEnabled;
            mpc.DBLoggerAndCloud.DB.Data.DeleteOldestJobThreshold = mpc.DBLoggerAndCloud.Settings.DeleteOldestJobThreshold;
        }

        private void ApplyOptaSystem()
        {
            ApplyTab();
            mpc.OptaSystem.Restart();
        }

        private void ApplyMissileValveControl()
        {
            // The apply is refused while any pump's valve row is still "-", and nothing is written
            // to the settings in that case.
            if (!CheckValveAssigment())
            {
                MessageBox.Show(Helper.TryFindTranslation("InvalidConfiguration"), Helper.TryFindTranslation("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ApplyTab();

            // The acid boost pump cannot stay enabled when missile valve control is disabled.
            if (!mpc.MultiMissileValveControl.Settings.IsEnabled)
                mpc.MultiMissileValveControl.Settings.AcidBoostPumpIsEnabled = false;

            // AcidPumpIndex is used directly as a DeviceSettings index, so it must be within that
            // list's range.
            mpc.Settings.DeviceSettings[mpc.MultiMissileValveControl.Settings.AcidPumpIndex].IsSupplementaryAcidPump = false;

            RefreshView();
            mpc.MultiMissileValveControl.Restart();
        }

        private void ApplyAcidSkidControl()
        {
            // This tab follows the same steps as the missile valve tab, but it is gated on
            // CanChangePumpConfiguration instead of on the valve check.
            if (!mpc.CanChangePumpConfiguration)
            {
                MessageBox.Show(Helper.TryFindTranslation("ChangingPumpConfigurationWarning"), Helper.TryFindTranslation("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ApplyTab();

            if (!mpc.MultiMissileValveControl.Settings.IsEnabled)
                mpc.MultiMissileValveControl.Settings.AcidBoostPumpIsEnabled = false;

            mpc.Settings.DeviceSettings[mpc.MultiMissileValveControl.Settings.AcidPumpIndex].IsSupplementaryAcidPump = false;

            RefreshView();
            mpc.MultiMissileValveControl.Restart();
        }

        /// <summary>
        /// Writes back only the bindings under the selected tab's content that WPF reports as
        /// having values waiting to go to the source. Other tabs keep their unapplied edits.
        /// </summary>
        private void ApplyTab()
        {
            if (tcMenu.SelectedContent is DependencyObject tabContent)
            {
                foreach (var bindingExpr in BindingOperations.GetSourceUpdatingBindings(tabContent))
                {
                    bindingExpr.UpdateSource();
                }
            }
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveAsWindow saveAsWindow = new SaveAsWindow(mpc);
            saveAsWindow.Owner = this;
            saveAsWindow.ShowDialog();
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // The selected tab's Tag chooses the apply routine. A missing or unknown Tag falls
            // through to a plain binding write-back.
            TabItem? selectedItem = tcMenu.SelectedItem as TabItem;
            string? str = selectedItem?.Tag?.ToString();

            switch (str)
            {
                case "configuration":
                    ApplyTabConfiguration();
                    break;

                case "boostPumps":
                    ApplyTabBoostPumps();
                    break;

                case "general":
                    ApplyTabGeneral();
                    break;

                case "license":
                    ApplyTabLicense();
                    break;

                case "language":
                    ApplyTabLanguage();
                    break;

                case "dbLoggerAndCloud":
                    ApplyTabDBAndCloud();
                    break;

                case "appearance":
                    ApplyTabAppearance();
                    break;

                case "opta":
                    ApplyOptaSystem();
                    break;

                case "missileValveControl":
                    ApplyMissileValveControl();
                    break;

                case "acidBoostPump":
                    ApplyAcidSkidControl();
                    break;

                default:
                    ApplyTab();
                    break;
            }
        }

        private void RefreshView()
        {
            if (Helper.GetWindowsByType(out List<MainWindow> mainWindow))
            {
                foreach (var window in mainWindow) window.RefreshView();
            }
            if (Helper.GetWindowsByType(out List<MainWindow2> mainWindow2))
            {
                foreach (var window in mainWindow2) window.RefreshView();
            }
        }

        /// <summary>
        /// A settings window that is not owned by the first main window is closed before that
        /// window reloads its view. The license state is then executed again.
        /// </summary>
        private void ReloadView()
        {
            if (Helper.GetWindowsByType(out List<MainWindow> mainWindow))
            {
                if (Owner != mainWindow[0]) Close();
                mainWindow[0].ReloadView();
            }

            mpc.ExecuteLicense();
        }

        private void RestartApplication()
        {
            // The restart only happens when the first MainWindow is found. The dialog is closed
            // before the main window restarts the application.
            if (mpc.CanChangePumpConfiguration)
            {
                if (Helper.GetWindowsByType(out List<MainWindow> mainWindow))
                {
                    Close();
                    mainWindow[0].RestartApplication();

                }
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Saves a two-line text file of the form "LID: &lt;license id&gt;" and "CID: &lt;hardware
        /// code&gt;". A null license ID leaves the first line as just "LID: ".
        /// </summary>
        private void BtnCIDNumber_Click(object sender, RoutedEventArgs e)
        {
            string hardwareKod = mpc.GetHardwareCode();
            string? licenseID = mpc.Settings.LicenseID;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "MPC CID.txt"; // Default file name
            saveFileDialog.DefaultExt = ".txt"; // Default file extension
            saveFileDialog.Filter = "Text files (.txt)|*.txt"; // Filter files by extension

            if (saveFileDialog.ShowDialog() == true)
            {
                string data = "";

                data = "LID: ";
                data += licenseID;
                data += Environment.NewLine;
                data += "CID: " + hardwareKod;

                File.WriteAllText(saveFileDialog.FileName, data);
            }
        }

        private void BtnImportLicense_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".json";
            openFileDialog.Filter = "License files (.json)|*.json";

            if (openFileDialog.ShowDialog() == true)
            {
                // The chosen file overwrites License.json in the data folder. ApplyTabLicense then
                // persists the license ID and re-runs the license check.
                string licensePath = System.IO.Path.Combine(mpc.MPCDataFolder, "License.json");
                File.Copy(openFileDialog.FileName, licensePath, true);

                ApplyTabLicense();
            }
        }

        private void BtnExportLicense_Click(object sender, RoutedEventArgs e)
        {
            string licensePath = System.IO.Path.Combine(mpc.MPCDataFolder, "License.json");

            // Export is only offered when a License.json file exists. Otherwise a translated "file
            // not found" error is shown.
            if (File.Exists(licensePath))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "MPC license.json"; // Default file name
                saveFileDialog.DefaultExt = ".json"; // Default file extension
                saveFileDialog.Filter = "License files (.json)|*.json"; // Filter files by extension

                if (saveFileDialog.ShowDialog() == true)
                {
                    File.Copy(licensePath, saveFileDialog.FileName, true);
                }
            }
            else
            {
                MessageBox.Show(Helper.TryFindTranslation("FileNotFound") + "!", Helper.TryFindTranslation("Error"));
            }
        }

        /// <summary>
        /// Clamps numeric input to 1..50000, so "0" becomes "1" and "70000" becomes "50000".
        /// Setting Text raises this handler again, but the new value is in range so it stops there.
        /// Non-numeric text is left unchanged.
        /// </summary>
        private void TbOPTLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(TbOPTLimit.Text, out int value))
            {
                if (value < 1) TbOPTLimit.Text = "1";
                if (value > 50000) TbOPTLimit.Text = "50000";
            }
        }

        /// <summary>
        /// Cloud export of unit data forces pump data autostart on. Unticking cloud export restores
        /// autostart to the saved LogPumpDataToDb value.
        /// </summary>
        private void CbCloudExportUnitsData_Click(object sender, RoutedEventArgs e)
        {
            if (CbCloudExportUnitsData.IsChecked == true)
            {
                CbPumpDataAutostart.IsChecked = true;
            }
            else
            {
                CbPumpDataAutostart.IsChecked = mpc.Settings.DBLoggerAndCloudSettings.LogPumpDataToDb;
            }
        }

        /// <summary>
        /// Returns false as soon as any valve assignment row still shows "-". With no rows it
        /// returns true.
        /// </summary>
        private bool CheckValveAssigment()
        {
            for (int i = 0; i < ICValveAssigment.Items.Count; i++)
            {
                UCValveAssigmentField? field = ICValveAssigment.Items[i] as UCValveAssigmentField;

                if (field.UCSelectedValve.SelectedValue.ToString() == "-")
                    return false;
            }

            return true;
        }

        private void BtnShowChannelList_Click(object sender, RoutedEventArgs e)
        {
            // The channel list window is modeless and owned by this dialog. It shows the channels
            // for the value currently chosen in CbChannelList.
            if (mpc?.Devices[0] is not null)
            {
                ChannelList channelList = new ChannelList(mpc.DataStream2.GetUnitsChannelList((string)CbChannelList.SelectedValue));
                channelList.Owner = this;
                channelList.Show();
            }
        }

        private void CbAccelerationNoLockup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is done until device data has been loaded from the settings.
            if (mpc.MultiPumpData.FirstLoadedSettingsDeviceData == null) return;

            string dataUnit = mpc.MultiPumpData.FirstLoadedSettingsDeviceData.PumpRate.DisplayUnit;
            int decimalPlaces = mpc.MultiPumpData.FirstLoadedSettingsDeviceData.PumpRate.DecimalPlaces + 1;
            double baseStep = mpc.MultiPumpData.FirstLoadedSettingsDeviceData.RateBaseStepInSelectedUnit;
        }
    }
}
