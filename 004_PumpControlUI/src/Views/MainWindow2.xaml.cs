/*
 * Fills a secondary main window with one gauge and one setpoint control per opened device, and
 * sizes them so they share the panel width evenly.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow2.xaml
    /// </summary>
    public partial class MainWindow2
    {
        /// <summary>
        /// int.MinValue means no index has been assigned. It is the same value
        /// Helper.GetWindowIndex returns for unknown windows.
        /// </summary>
        public int WindowIndex { get; set; } = int.MinValue;
        public MultiPumpControl multiPumpControl;

        /// <summary>
        /// Refreshed gauges
        /// </summary>
        public void ReloadView()
        {
            // Clear Layout from gauges
            wpGauges.Children.Clear();
            // Both panels are emptied first. Each device's UCGaugeSetpoint is a single existing
            // control, and WPF lets an element sit in only one panel, so it must be removed before
            // it is added again.
            ucSetpointFields.Children.Clear();

            // Add correct number of gauges
            for (int i = 0; i < multiPumpControl.NumberOfDevicesOpened; i++)
            {
                UCGauge4 gauge = new UCGauge4();
                gauge.Height = 330;
                gauge.Width = 330;
                gauge.Margin = new Thickness(5, 5, 5, 0);
                // The gauge scale comes from the device's setpoint bounds, and its unit from the
                // device's pressure unit.
                gauge.Minimum = multiPumpControl.Devices[i].MinSetpoint;
                gauge.Maximum = multiPumpControl.Devices[i].MaxSetpoint;
                gauge.Unit = multiPumpControl.Devices[i].PressureUnit;
                gauge.LabelsFontSize = 15;
                gauge.Factor = 1;
                gauge.ChannelName = "";

                ucSetpointFields.Children.Add(multiPumpControl.Devices[i].UCGaugeSetpoint);
                wpGauges.Children.Add(gauge);
            }


            // Adjust size of gauges
            int margin = 0;

            // With four or more devices, each width loses 10.
            if (multiPumpControl.NumberOfDevicesOpened >= 4)
                margin = 10;

            foreach (UIElement child in wpGauges.Children)
            {
                UCGauge4 gauge = child as UCGauge4;
                // This replaces the initial size of 330. With the panel 1400 wide and 4 devices,
                // each gauge gets 1400 / 4 - 10 = 340; with 2 devices on a width of 1000, each
                // gets 500. With no devices, both loops are empty and no division happens.
                gauge.Width = wpGauges.ActualWidth / multiPumpControl.NumberOfDevicesOpened - margin;
                gauge.Height = wpGauges.ActualHeight;
            }

            foreach (UIElement child in ucSetpointFields.Children)
            {
                UCGaugeSetpoint gauge = child as UCGaugeSetpoint;
                gauge.Width = wpGauges.ActualWidth / multiPumpControl.NumberOfDevicesOpened - margin;
                gauge.Height = 70;
            }
        }
    }
}
