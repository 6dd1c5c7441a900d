/*
 * Shows control fields for a set of devices and closes itself once the set is empty.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for CPumpControlWindow.xaml
    /// </summary>
    public partial class CPumpControlWindow
    {
        /// <summary>
        /// An empty array closes the window instead of refreshing it, so the fields are never shown
        /// without a device.
        /// </summary>
        public void RefreshView(Device[] devices)
        {   
            if (devices.Length == 0)
                Close();
            else
                pumpATEXView.ucDevicesControlFields.RefreshView(devices);      
        }
    }
}
