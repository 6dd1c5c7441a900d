/*
 * Collects one numeric setpoint from the user in a modal dialog. ShowWindow picks a translated
 * title and prompt from the Mode value, pre-fills the text box from the old value, and blocks in
 * ShowDialog until OK, Enter or Cancel closes the window. The OK and Enter handlers set
 * setSetpoint only when the text parses as a float. ShowWindow reads that flag after the dialog
 * returns and parses the text again into newSetpoint.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for InputValueWindow.xaml
    /// </summary>
    public partial class InputValueWindow : Window
    {
        /// <summary>
        /// Becomes true only when the dialog closes through a successful parse; ShowWindow returns
        /// it as the accept/cancel result.
        /// </summary>
        private bool setSetpoint = false;

        public InputValueWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false with newSetpoint = 0 when the user cancels or closes the window. The limit
        /// is shown only in OverpressureSetpoint mode, and an unspecified limit prints as -1.
        /// </summary>
        public bool ShowWindow(Mode mode, float oldSetpoint, out float newSetpoint, float limit = -1)
        {
            string windowTitle = "";
            string labelText = "";

            if (mode == Mode.OverpressureSetpoint)
            {
                windowTitle = Helper.TryFindTranslation("OverpressureSetpoint");
                labelText = Helper.TryFindTranslation("SetOverpressureSetpoint");
                labelText += " (";
                labelText += Helper.TryFindTranslation("OPTmax");
                labelText += " = ";
                labelText += limit.ToString();
                labelText += ")";

                // A zero old value leaves the box as it is, so the user starts from an empty field
                // instead of "0".
                if (oldSetpoint != 0)
                    TbSetpoint.Text = oldSetpoint.ToString();
            }
            else if (mode == Mode.OverpressureSetpointLimit)
            {
                windowTitle = Helper.TryFindTranslation("OverpressureSetpointLimit").ToString();
                labelText = Helper.TryFindTranslation("SetOverpressureSetpointLimit").ToString();
                // The limit mode always pre-fills, even when the old value is zero.
                TbSetpoint.Text = oldSetpoint.ToString();
            }
            else if (mode == Mode.RateSetpoint)
            {
                windowTitle = Helper.TryFindTranslation("RateSetpoint").ToString();
                labelText = Helper.TryFindTranslation("RateSetpoint").ToString();

                if (oldSetpoint != 0)
                    TbSetpoint.Text = oldSetpoint.ToString();
            }
            else if (mode == Mode.ThreatmentPressureSetpoint) 
            {
                windowTitle = Helper.TryFindTranslation("TreatmentPressureSetpoint").ToString();
                labelText = Helper.TryFindTranslation("TreatmentPressureSetpoint").ToString();

                if (oldSetpoint != 0)
                    TbSetpoint.Text = oldSetpoint.ToString();
            }

            // Focus and selection are set before ShowDialog, so typing replaces the old value at
            // once.
            TbSetpoint.Focus();
            TbSetpoint.SelectAll();
            Title = windowTitle;
            LblText.Content = labelText;
            
            this.ShowDialog();

            // The text already parsed when setSetpoint was set, so this parse succeeds and its
            // bool result is not needed.
            if (setSetpoint)
                CheckData(out newSetpoint);
            else
                newSetpoint = 0;

            return setSetpoint;
        }

        /// <summary>
        /// Parses with the current culture, so the decimal separator follows the system settings;
        /// on failure newSetpoint is 0.
        /// </summary>
        private bool CheckData(out float newSetpoint)
        {
            if (float.TryParse(TbSetpoint.Text, out newSetpoint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Text that does not parse leaves the dialog open, with no message and no change to
        /// setSetpoint.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            float tmpSetpoint;
            if (CheckData(out tmpSetpoint))
            {
                setSetpoint = true;
                this.Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Enter follows the same path as OK; other keys pass through to the text box.
        /// </summary>
        private void TbSetpoint_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                float tmpSetpoint;
                if (CheckData(out tmpSetpoint))
                {
                    setSetpoint = true;
                    this.Close();
                }
            }
        }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            
        }

        public enum Mode
        {
            OverpressureSetpointLimit,
            OverpressureSetpoint,
            RateSetpoint,
            ThreatmentPressureSetpoint
        }
    }
}
