/*
 * Drives a device's lime test outputs from buttons and remembers which variant of each test the
 * operator last chose. Each button sends a Set or Clear CommandModel for the first or the V2
 * ignition/start command through the device's DeviceCommands. The buttons also tick the matching
 * radio button. Save copies the two V2 radio states into DeviceSettings after every click and when
 * the window closes. The constructor restores those radio states from the same settings.
 */
using PumpControl;
using static PumpControl.Commands.DeviceCommands;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for LimeTestWindow.xaml
    /// </summary>
    public partial class LimeTestWindow : Window
    {
        /// <summary>
        /// The device passed in; later commands go to it and its DeviceSettings store the radio
        /// choices.
        /// </summary>
        private Device device;

        public LimeTestWindow(Device device)
        {
            this.device = device;

            InitializeComponent();

            // Only the V2 radios are restored; when a flag is false, the non-V2 radio keeps
            // whatever state the XAML gives it.
            if (device.DeviceSettings.LimeIgnitionV2)
            {
                RbIgnitionV2.IsChecked = true;
            }
            if (device.DeviceSettings.LimeStartV2)
            {
                RbStartV2.IsChecked = true;
            }
        }

        private void IgnitionOn_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestIgnition, CommandModes.Set));
            RbIgnition.IsChecked = true;
            Save();
        }

        private void IgnitionOnV2_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestIgnition2, CommandModes.Set));
            RbIgnitionV2.IsChecked = true;
            Save();
        }

        /// <summary>
        /// Off always clears the first ignition command, whichever variant was switched on, and
        /// leaves the radios unchanged.
        /// </summary>
        private void IgnitionOff_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestIgnition, CommandModes.Clear));
            Save();
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestStart, CommandModes.Set));
            RbStart.IsChecked = true;
            Save();
        }

        private void StartV2_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestStart2, CommandModes.Set));
            RbStartV2.IsChecked = true;
            Save();
        }

        /// <summary>
        /// Stop clears only the first start command, and the radios stay as they are.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.LimeTestStart, CommandModes.Clear));
            Save();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Save();
        }

        private void Rb_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Saves the V2 choice for ignition and start; an unset (null) radio state is stored as
        /// false.
        /// </summary>
        private void Save()
        {
            device.DeviceSettings.LimeIgnitionV2 = RbIgnitionV2.IsChecked.GetValueOrDefault();
            device.DeviceSettings.LimeStartV2 = RbStartV2.IsChecked.GetValueOrDefault();
        }
    }
}
