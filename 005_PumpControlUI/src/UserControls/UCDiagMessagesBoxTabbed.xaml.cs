/*
 * Lets the user pick one of the active devices in a combo box and shows that device's data in a
 * tab control by making the device the tab control's DataContext. The device list comes from a
 * MultiPumpControl taken from this control's own DataContext, and it is reassigned each time the
 * drop-down opens. Unless the control has been marked as an external window, every selection is
 * reported back to that MultiPumpControl together with the index of the hosting window.
 */
using PumpControl;
using System;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCDiagMessagesBoxTabbed : UserControl
    {
        #region Properties 

        bool externalWindow = false;

        Device SelectedDevice { get; set; }

        MultiPumpControl _mpc = null;
        MultiPumpControl MPC
        {
            // Caches the first non-null result of casting the DataContext; if the DataContext is
            // later replaced, the cached object is still returned.
            get { if (_mpc is null) _mpc = this.DataContext as MultiPumpControl; return _mpc; }
        }

        public void SetAsExternalWindow()
        {
            externalWindow = true;
            if (!externalWindow) BdExtendedView.Visibility = System.Windows.Visibility.Collapsed;
            else BdExtendedView.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        #region Constructor

        public UCDiagMessagesBoxTabbed()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void ChangeDevice(Device device)
        {
            // selection of _cb_devices->ActiveDevices[deviceTabIndex]
            CbDevice.ItemsSource = MPC.ActiveDevices;
            // Setting SelectedItem raises CbDevice_SelectionChanged, which rebinds the tabs and,
            // when not external, notifies MPC.
            CbDevice.SelectedItem = device;
        }

        #endregion

        #region Event Handlers

        private void CbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CbDevice.SelectedIndex == -1) return; // during rendering of item
            SelectedDevice = CbDevice.SelectedItem as Device;
            TCTabControl.DataContext = SelectedDevice;
            CbDevice.Items.Refresh(); // set content in...
                                      // selection changed in main tab view
            if (!externalWindow) MPC?.DeviceDetailsDeviceSelectedChanged(Helper.GetWindowIndex(this), SelectedDevice);
        }

        private void CbDevice_DropDownOpened(object sender, EventArgs e)
        {
            CbDevice.ItemsSource = MPC.ActiveDevices;
        }

        #endregion

    }
}
