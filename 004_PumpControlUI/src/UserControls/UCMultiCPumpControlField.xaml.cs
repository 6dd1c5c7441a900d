/*
 * Sends the same speed command to a group of devices from one set of buttons. The fixed speed
 * buttons send 0, 50, 75 or 100, and the up and down buttons send steps of 1 or 5. Each command
 * goes only to devices that are enabled in their settings.
 */
using PumpControl;
using static PumpControl.Commands.DeviceCommands;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCMultiCPumpControlField.xaml
    /// </summary>
    public partial class UCMultiCPumpControlField : UserControl
    {
        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        readonly Device[] devices;

        public UCMultiCPumpControlField(Device[] devices)
        {
            this.devices = devices;
            InitializeComponent();
        }

        /// <summary>
        /// Disabled devices are skipped silently. With an empty array, or with no device enabled,
        /// nothing is sent.
        /// </summary>
        private void SendToAll(CommandModel command)
        {
            foreach (Device device in devices)
                if (device.DeviceSettings.Enabled) device.DeviceCommands.SendCommand(command);
        }

        private void BtnSpeed0_Click(object sender, RoutedEventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeed, 0f)); }
        private void BtnSpeed1_Click(object sender, RoutedEventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeed, 50f)); }
        private void BtnSpeed2_Click(object sender, RoutedEventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeed, 75f)); }
        private void BtnSpeed3_Click(object sender, RoutedEventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeed, 100f)); }
        private void BtnUp_Pressed(object sender, EventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeedUp, 1f)); }
        private void BtnUp2_Pressed(object sender, EventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeedUp, 5f)); }
        private void BtnDown_Pressed(object sender, EventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeedDown, 1f)); }
        private void BtnDown2_Pressed(object sender, EventArgs e) { SendToAll(new CommandModel(Commands.CPumpSpeedDown, 5f)); }
    }
}
