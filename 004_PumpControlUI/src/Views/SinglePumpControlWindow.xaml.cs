/*
 * Shows the control field of one device in its own window, and keeps the device index so Helper
 * can save and restore the window for each device.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for SinglePumpControlWindow.xaml
    /// </summary>
    public partial class SinglePumpControlWindow : Window
    {
        public SinglePumpControlWindow(MultiPumpControl mpc, int deviceIndex)
        {
            InitializeComponent();
            Device = mpc.Devices[deviceIndex];
            // The device index is stored in the panel's Tag, and DeviceIndex reads it back from
            // there.
            pumpATEX.Tag = deviceIndex;
            pumpATEX.Children.Add(new UCPumpControlField2(mpc, deviceIndex, 1, true));
        }

        public Device Device { get; set; }

        public int DeviceIndex
        {
            get { return (int)pumpATEX.Tag; }
        }

        /// <summary>
        /// The saved size and position are applied as a normal window, never full screen.
        /// </summary>
        public void LoadWindowSizeAndPosition(PumpControl.Models.WindowSettings windowSettings)
        {
            Helper.SetWindowSizeAndPosition(this, windowSettings, false);
        }
    }
}
