/*
 * Shows a shared multi-pump field and one control field for each enabled pump, and sizes itself
 * from the device count. The devices come either from MultiPumpControl's active pumps or from the
 * caller. On Loaded they go to RefreshView, and then SetWindowSize picks a size from fixed
 * component dimensions.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for CPumpControlWindow.xaml
    /// </summary>
    public partial class CPumpControlWindow : Window
    {
        readonly Device[] devices;
        public CPumpControlWindow(MultiPumpControl mpc)
        {
            this.devices = mpc.ActiveDevicesOnlyPumps;
            InitializeComponent();
        }
        public CPumpControlWindow(Device[] devices)
        {
            this.devices = devices;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshView(this.devices);
            SetWindowSize();
        }

        public void RefreshView(Device[] devices)
        {
            // Each call rebuilds both areas from scratch. The shared field gets the whole array,
            // while the wrap panel gets only enabled devices. The panel's visibility is only ever
            // set to visible here, never reset.
            gdMPC.Children.Clear();
            gdMPC.Children.Add(new UCMultiCPumpControlField(devices));

            wpCPumpControlFields.Children.Clear();
            foreach (Device d in devices)
            {
                if (d.DeviceSettings.Enabled) wpCPumpControlFields.Children.Add(new UCCPumpControlField(d));
            }

            //set visible if 2 or more pumps enabled.
            if (wpCPumpControlFields.Children.Count > 1) gdMultiPumpControlPanel.Visibility = Visibility.Visible;
        }

        private void SetWindowSize()
        {
            // Every device in the array is counted, including disabled ones. For example, 1 device
            // gives 360 by 320, 5 give 432 by 710 (5*130+60), 8 give 722 (2*290+70+72) by 840, and
            // more than 12 give 722 by 1620. An empty array keeps the markup's size.
            if (devices.Length == 0) return;

            const int mpcHeight = 290;
            const int ucCpcW = 130;
            const double bottomPanelH = 70;
            const double mpcComponentH = 60;
            const double cpcComponentH = 72;

            if (devices.Length == 1)
            {
                this.Height = mpcHeight + bottomPanelH;
                this.Width = 2 * ucCpcW + mpcComponentH;
            }
            else if (devices.Length <= 4)
            {
                this.Height = mpcHeight + bottomPanelH + cpcComponentH;
                this.Width = 4 * ucCpcW + mpcComponentH;
            }
            else if (devices.Length <= 6)
            {
                this.Height = mpcHeight + bottomPanelH + cpcComponentH;
                this.Width = devices.Length * ucCpcW + mpcComponentH;
            }
            else if (devices.Length <= 12)
            {
                this.Height = 2 * mpcHeight + bottomPanelH + cpcComponentH;
                this.Width = 6 * ucCpcW + mpcComponentH;
            }
            else
            {
                this.Height = 2 * mpcHeight + bottomPanelH + cpcComponentH;
                this.Width = 12 * ucCpcW + mpcComponentH;
            }
        }

    }
}
