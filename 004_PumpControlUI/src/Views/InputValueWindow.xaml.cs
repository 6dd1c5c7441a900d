/*
 * Asks the user for an overpressure setpoint, or for its limit, in a modal dialog and returns the
 * parsed number.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for InputValueWindow.xaml
    /// </summary>
    public partial class InputValueWindow
    {
        public enum Mode
        {
            OverpressureSetpointLimit,
            OverpressureSetpoint
        }
            
        /// <summary>
        /// newSetpoint stays -1 whenever the result is false, that is on cancel or when the text
        /// does not parse as a float in the current culture. limit defaults to -1 when it is not
        /// given.
        /// </summary>
        public bool ShowWindow(Mode mode, float oldSetpoint, out float newSetpoint, float limit = -1)
        {
            newSetpoint = -1;


            switch (mode)
            {
                // Limit mode edits the limit itself, so the input is prefilled with the limit and
                // the separate limit display is collapsed.
                case Mode.OverpressureSetpointLimit:
                    tbInput.Text = limit.ToString();
                    tbTitle.Text = Helper.TryFindTranslation("/Language/Lang.SCTL_MINMAXOverpressureSetpoint");
                    lbLimit.Visibility = Visibility.Collapsed;
                    tbUnitLimit.Visibility = Visibility.Collapsed;
                    break;
                // Setpoint mode prefills the old setpoint and shows the limit next to it for
                // reference.
                case Mode.OverpressureSetpoint:
                    tbInput.Text = oldSetpoint.ToString();
                    tbTitle.Text = Helper.TryFindTranslation("/Language/Lang.SCTL_SetOverpressureSetpoint");
                    lbLimit.Visibility = Visibility.Visible;
                    tbUnitLimit.Visibility = Visibility.Visible;
                    tbLimit.Text = limit.ToString();
                    break;
            }

            // Topmost keeps the dialog above other windows, and ShowDialog blocks until the dialog
            // is closed.
            Topmost = true;
            ShowDialog();

            if (DialogResult == true)
            {
                float value;
                if(float.TryParse(tbInput.Text, out value))
                {
                    newSetpoint = value;
                    return true;
                }
            }
            return false;
        }
    }
}
