/*
 * Exposes the selection of the command-variable combo box as an index, and declares a ResetTotal
 * event for listeners to attach to.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCChannelValueComboBox.xaml
    /// </summary>
    public partial class UCChannelValueComboBox
    {
        public delegate void ResetTotalEvent(object sender, RoutedEventArgs e);
        public event ResetTotalEvent ResetTotal;


        /// <summary>
        /// Setting this passes straight to the combo box, so -1 clears the selection.
        /// </summary>
        public int SelectedIndex
        {
            get 
            {
                return cbCommandVariable.SelectedIndex;
            }
            set
            {
                cbCommandVariable.SelectedIndex = value;
            }
        }
    }
}
