/*
 * Details panel that lets the user pick one device from a combo box, shows that device in a tab
 * control and sends dialog-mode and DM1 commands to it. The device list comes from a
 * MultiPumpControl taken from DataContext. A docked panel reads ActiveDevicesWindow at its own
 * window index, while a panel switched to external mode reads the full ActiveDevices list. Picking
 * a device sets SelectedDevice and rebinds the tabs, and a docked panel also reports the choice
 * back to the controller.
 */
using PumpControl;
using static PumpControl.Commands.DeviceCommands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PumpControl.Models.DeviceSettings;
using Commands = PumpControl.Commands.DeviceCommands.Commands;
using PumpControl_UI.Views;
using static PumpControl_UI.Constants;

namespace PumpControl_UI.UserControls
{
    public partial class UCDeviceDetails : UserControl
    {
        private static readonly DependencyProperty SelectedDeviceProperty =
            DependencyProperty.Register(nameof(SelectedDevice), typeof(Device), typeof(UCDeviceDetails));
        private Device SelectedDevice
        {
            get { return (Device)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }
        private bool externalWindow = false;

        private MultiPumpControl _mpc = null;
        /// <summary>
        /// Caches the DataContext cast on first non-null read, so a later DataContext change is not
        /// picked up; while the result is null, the cast is retried on each access.
        /// </summary>
        private MultiPumpControl MPC
        {
            get
            {
                if (_mpc == null)
                    _mpc = DataContext as MultiPumpControl;

                return _mpc;
            }
        }

        private Device[] ActiveDevices
        {
            get
            {
                if (MPC == null) return null;

                // Helper.GetWindowIndex selects this panel's slot in ActiveDevicesWindow; returns
                // null when no controller is found.
                return externalWindow ? this.MPC.ActiveDevices : this.MPC.ActiveDevicesWindow[Helper.GetWindowIndex(this)];
            }
        }

        public UCDeviceDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// After this call the panel reads the full device list and shows the extended view border;
        /// the flag is set before the check runs.
        /// </summary>
        public void SetAsExternalWindow()
        {
            this.externalWindow = true;

            if (!externalWindow)
                this.BdExtendedView.Visibility = Visibility.Collapsed;
            else
                this.BdExtendedView.Visibility = Visibility.Visible;
        }

        public void ChangeDevice(Device device)
        {
            // The source is reloaded first so the list is current before the device is selected.
            this.CbDevice.ItemsSource = ActiveDevices;
            this.CbDevice.SelectedItem = device;
        }

        #region "Event Handlers"

        private void CbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex becomes -1 when the list is replaced or cleared; returning keeps the
            // current device and tabs instead of nulling them.
            if (this.CbDevice.SelectedIndex == -1)
                return;

            this.SelectedDevice = this.CbDevice.SelectedItem as Device;

            TCTabControl.DataContext = this.SelectedDevice;

            this.CbDevice.Items.Refresh();

            // Only docked panels report back, keyed by their window index; an external window
            // keeps its choice to itself.
            if (!externalWindow)
                this.MPC?.DeviceDetailsDeviceSelectedChanged(Helper.GetWindowIndex(this), this.SelectedDevice);
        }

        private void CbDevice_DropDownOpened(object sender, EventArgs e)
        {
            // Reloads the source on each open so devices activated since the last open appear.
            this.CbDevice.ItemsSource = ActiveDevices;
        }

        /// <summary>
        /// Pressed sends Set and Released sends Clear, so the mode stays set only while the button
        /// is held; the DM1 pair below follows the same pattern.
        /// </summary>
        private void BtnDGBOnOff_Pressed(object sender, EventArgs e)
        {
            this.SelectedDevice?.DeviceCommands.SendCommand(new CommandModel(Commands.DialogModeOnOff, CommandModes.Set));
        }

        private void BtnDGBOnOff_Released(object sender, EventArgs e)
        {
            this.SelectedDevice?.DeviceCommands.SendCommand(new CommandModel(Commands.DialogModeOnOff, CommandModes.Clear));
        }

        private void BtnResetDM1_Pressed(object sender, EventArgs e)
        {
            this.SelectedDevice?.DeviceCommands.SendCommand(new CommandModel(Commands.TriggerDm11, CommandModes.Set));
        }

        private void BtnResetDM1_Released(object sender, EventArgs e)
        {
            this.SelectedDevice?.DeviceCommands.SendCommand(new CommandModel(Commands.TriggerDm11, CommandModes.Clear));
        }
        #endregion "Event Handlers"
    }
}
