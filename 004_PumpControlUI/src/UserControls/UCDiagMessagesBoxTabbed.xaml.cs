/*
 * Forwards external-window mode and device changes to the message box it contains, so callers need
 * not reach the inner control.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCDiagMessagesBoxTabbed.xaml
    /// </summary>
    public partial class UCDiagMessagesBoxTabbed
    {
        public void SetAsExternalWindow()
        {
            ucDiagMessagesBox.SetAsExternalWindow();
        }

        public void ChangeDevice(Device device)
        {

            ucDiagMessagesBox.ChangeDevice(device);
        }
    }
}
