/*
 * Opens a separate window with the details of one device.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DetailsWindow.xaml
    /// </summary>
    public partial class DetailsWindow
    {
        public DetailsWindow(Device device)
        {
            InitializeComponent();

            // The embedded details are switched to external-window mode and are then given the
            // device to show.
            ucDeviceDetails.SetAsExternalWindow();
            ucDeviceDetails.ChangeDevice(device);
        }
    }
}
