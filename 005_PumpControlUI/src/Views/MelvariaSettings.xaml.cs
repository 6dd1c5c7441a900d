/*
 * Provides a settings window for a MELVARIA pump. On load it asks the pump to read its settings
 * and, on success, binds the window to the pump. It then fills the source-channel list from the
 * pump's sensor samples and selects the first analog sensor config. A 300 ms dispatcher timer
 * keeps showing raw and calculated values for the selected sensor config through GetValues. Each
 * save button asks for the UI password, pushes the visible tab's bindings into the settings
 * objects with ApplyTab, sends a PUT command through the pump's HTTP client and reports the
 * outcome with ShowResultMessage. Extended sensor configs are computed and saved locally, and the
 * calibration buttons skip the password prompt for them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using telnorel;
using telnorel.dto;
using telnorel.dto.commands;
using NLog;
using PumpControl_UI;
using System.Linq;
using System.Windows.Markup;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MelvariaSettings.xaml
    /// </summary>
    public partial class MelvariaSettings : Window
    {
        public Settings Settings { get; }
        /// <summary>
        /// Created with the window, started in the Loaded handler and stopped when the window
        /// closes.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private MelvariaPump pump;
        public MelvariaSettings(MelvariaPump pump)
        {
            this.pump = pump;
          
            InitializeComponent();
            Loaded += MelvariaSettings_Loaded;
            // Stopping on close keeps Timer_Tick from reading controls and pump values after the
            // window is gone.
            Closed += (s, args) => timer.Stop();
        }

        private async void MelvariaSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Read the settings from the MELVARIA
            if (await pump.ReadSettings())
            {
                // Read success
                DataContext = pump;
            }
            // The list starts with a "-" entry, followed by the sensor name of each sample that
            // has one. It is built whether or not ReadSettings succeeded.
            CBSourceChannels.ItemsSource = new string[] { "-" }.Concat(this.pump.Readings.Samples
                .Where(s=>s.Sensor != null)
                .Select(s => $"{s.Sensor}")).ToList();

            // Comparing with true treats a null Settings or a null config list like an empty one,
            // so nothing gets selected.
            if (this.pump.Settings?.AnalogSensorConfig?.Any() == true)
            {
                CBSensorConfig.SelectedItem = pump.Settings.AnalogSensorConfig.FirstOrDefault();
            }

            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Runs every 300 ms. Values are rounded to three decimals, so 4.12345 shows as 4.123. When
        /// nothing is selected or GetValues fails, both boxes show "-".
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (CBSensorConfig.SelectedItem != null)
            {
                double raw = 0, calculated = 0;
                if (GetValues(out raw, out calculated))
                {
                    TbRawValue.Text = Math.Round(raw, 3).ToString();
                    TbCalcValue.Text = Math.Round(calculated, 3).ToString();
                    return;
                }
            }

            TbRawValue.Text = "-";
            TbCalcValue.Text = "-";
        
        }

        /// <summary>
        /// For an extended config, raw is the pump's value of its source channel and calculated is
        /// the config's CalculateValue of that value. For a plain config, the pump's filtered and
        /// unfiltered values for its IpcId are returned as raw and calculated. Returns false with
        /// both outputs at zero when the pump has no value. Every caller checks SelectedItem for
        /// null first.
        /// </summary>
        private bool GetValues(out double raw, out double calculated)
        {
            raw = 0;
            calculated = 0;
            if (CBSensorConfig.SelectedItem is SensorConfigExtended)
            {
                var extended = (SensorConfigExtended)CBSensorConfig.SelectedItem;
                if (pump.GetSensorValue(extended.SourceChannel, out double sensorValue))
                {
                    raw = sensorValue;
                    calculated = extended.CalculateValue(sensorValue);
                    return true;
                }
            } else
            {
                var config = CBSensorConfig.SelectedItem as SensorConfig;
                if (pump.GetSensorValues(config.IpcId, out double filtered, out double unfiltered))
                {
                    raw = filtered;
                    calculated = unfiltered;
                    return true;
                }
            }

            return false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Calls UpdateSource on each binding that GetSourceUpdatingBindings returns for the
        /// selected tab's content. This way the settings objects hold the edited values before a
        /// command is built from them.
        /// </summary>
        private void ApplyTab()
        {
            // Update bindings of the TabItem which is currently visible
            DependencyObject d = this.tcMenu.SelectedContent as DependencyObject;
            foreach (var x in BindingOperations.GetSourceUpdatingBindings(d))
            {
                x.UpdateSource();
            }
        }

        private async void BtnAlarmsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                return;
            
            // The button's DataContext is the alarm constraint it belongs to; any other data
            // context sends nothing.
            if (sender is Button btn && btn.DataContext is AlarmConstraint)
            {
                ApplyTab();
                var alc = (AlarmConstraint)btn.DataContext;
                var r = await this.pump?.HttpClient.PutCommand<SetAlarmConstraint, CommandResponse>(new MelvariaCommand<SetAlarmConstraint>(new SetAlarmConstraint(alc), true));
                // Item1 of the returned tuple is the success flag shown to the user.
                ShowResultMessage(r.Item1);
            }
        }

        private async void BtnFanSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                return;

            // Both fan configs must exist, because the handler sends one command for each.
            if (pump?.Settings?.PwmFanControl == null || pump?.Settings?.VoltageFanControl == null)
                return;

            ApplyTab();
            var melvariaCmd = new MelvariaCommand<SetFanSettings>(new SetFanSettings(pump.Settings.PwmFanControl), true);
            var r = await this.pump?.HttpClient.PutCommand<SetFanSettings, CommandResponse>(melvariaCmd);
            // The voltage fan settings are sent after the PWM ones even if the first command
            // failed. Success is reported only when both succeed.
            var r2 = await this.pump?.HttpClient.PutCommand<SetFanSettings, CommandResponse>(new MelvariaCommand<SetFanSettings>(new SetFanSettings(pump.Settings.VoltageFanControl), true));
            ShowResultMessage(r.Item1 && r2.Item1);
        }

        private async void BtnGreaserSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                return;

            if (pump?.Settings?.LubeSystem == null)
                return;

            ApplyTab();
            var r = await this.pump?.HttpClient.PutCommand<SetGreaserSettings, CommandResponse>(new MelvariaCommand<SetGreaserSettings>(new SetGreaserSettings(pump.Settings.LubeSystem), true));
            ShowResultMessage(r.Item1);
        }

        private async void BtnPumpSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                return;

            if (pump?.Settings?.PumpParameters == null)
                return;

            ApplyTab();
            var r = await this.pump?.HttpClient.PutCommand<SetPumpParameters, CommandResponse>(new MelvariaCommand<SetPumpParameters>(new SetPumpParameters(pump.Settings.PumpParameters), true));
            ShowResultMessage(r.Item1);
        }

        /// <summary>
        /// The calibration panel binds directly to the selected config, so its text boxes edit that
        /// object.
        /// </summary>
        private void CBSensorConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SPSensorCalibration.DataContext = CBSensorConfig.SelectedItem;
        }

        private void BtnSetSensorSpan_Click(object sender, RoutedEventArgs e)
        {
            // The password is asked only for configs that are saved on the pump. Extended configs
            // are saved to a local file without a prompt.
            if (!(CBSensorConfig.SelectedItem is SensorConfigExtended))
                if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                    return;

            if (CBSensorConfig.SelectedItem == null)
                return;
            var config = CBSensorConfig.SelectedItem as SensorConfig;
            if (GetValues(out double raw, out double calc))
            {
                // The offset is the current raw reading minus SigMin. For example, raw 4.25 and
                // SigMin 4 give 0.25, which is written into both offset boxes. SetCurrentValue
                // keeps the boxes' bindings in place. Nothing is saved here.
                var diff = Math.Round(raw - (double)config.SigMin.Value, 3);
                this.TbSigMinOffset.SetCurrentValue(TextBox.TextProperty, diff.ToString());
                this.TbSigMaxOffset.SetCurrentValue(TextBox.TextProperty, diff.ToString());
            }
        }

        private void BtnSetSensorZero_Click(object sender, RoutedEventArgs e)
        {
            if (!(CBSensorConfig.SelectedItem is SensorConfigExtended))
                if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                    return;

            if (CBSensorConfig.SelectedItem == null)
                return;
            var config = CBSensorConfig.SelectedItem as SensorConfig;
            if (GetValues(out double raw, out double calc))
            {
                // Sig max stays as is, only change the sig min.
                var diff = Math.Round(raw - (double)config.SigMin.Value, 3);
                // Unlike the span button, the max offset is set to "0" and the calibration is
                // saved at once.
                this.TbSigMinOffset.SetCurrentValue(TextBox.TextProperty, diff.ToString());
                this.TbSigMaxOffset.SetCurrentValue(TextBox.TextProperty, "0");
                this.SaveSensorCalibration();
            }
        }

        private async void BtnSensorCalibrationSave_Click(object sender, RoutedEventArgs e)
        {
            if (!(CBSensorConfig.SelectedItem is SensorConfigExtended))
                if (!Helper.CheckUIPassword(Window.GetWindow(this)))
                    return;

            // SaveSensorCalibration is async void, so this handler does not wait for the command
            // to finish.
            SaveSensorCalibration();
        }

        private async void SaveSensorCalibration()
        {
            if (CBSensorConfig.SelectedItem == null)
                return;

            ApplyTab();


            // Extended configs are written to file by the pump with no result message. All others
            // are sent as a SetSensorConfig command.
            if (CBSensorConfig.SelectedItem is SensorConfigExtended)
            {
                this.pump.SaveSettingsToFile();
            } else
            {
                var sensorConfig = CBSensorConfig.SelectedItem as SensorConfig;
                var r = await this.pump?.HttpClient.PutCommand<SetSensorConfig, CommandResponse>(new MelvariaCommand<SetSensorConfig>(new SetSensorConfig(sensorConfig), true));
                ShowResultMessage(r.Item1);
            }

            
        }

        /// <summary>
        /// Shows the translated success or failure text with a matching icon. Off the UI thread it
        /// goes through Dispatcher.Invoke, which blocks the caller until the modal box is closed.
        /// </summary>
        private void ShowResultMessage(bool success)
        {
            // Check if accessed from UI thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                string message = success ? Helper.TryFindTranslation("CommandExecutedSuccessfully") : Helper.TryFindTranslation("CommandExecutionFailed");
                MessageBox.Show(message,
                Helper.TryFindTranslation("Result"),
                MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
            }
            else
            {
                // Otherwise invoke method
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string message = !success ? Helper.TryFindTranslation("CommandExecutionFailed") : Helper.TryFindTranslation("CommandExecutedSuccessfully");
                    MessageBox.Show(message,
                    Helper.TryFindTranslation("Result"),
                    MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Mouse handler that only prompts for the password and ignores the result.
        /// </summary>
        private void CheckUIPassword(object sender, MouseButtonEventArgs e)
        {
            Helper.CheckUIPassword(Window.GetWindow(this));
        }
    }
}
