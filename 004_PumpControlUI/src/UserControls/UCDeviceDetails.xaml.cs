/*
 * Passes external-window mode and device changes on to the embedded diagnostics control, which
 * does the work.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCDeviceDetails.xaml
    /// </summary>
    public partial class UCDeviceDetails
    {    
        public void SetAsExternalWindow()
        {
            ucDiagnostics.SetAsExternalWindow();
        }

        /// <summary>
        /// The new device is passed only to the diagnostics part.
        /// </summary>
        public void ChangeDevice(Device device)
        {

            ucDiagnostics.ChangeDevice(device);
        }
    }
}
