/*
 * A channel-value combo box with a reset button, exposing the selection as a bindable
 * SelectedIndex and the button as a ResetTotal event.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCChannelValueComboBox : UserControl
    {
        public delegate void ResetTotalEvent(object sender, RoutedEventArgs e);
        public event ResetTotalEvent ResetTotal;

        public UCChannelValueComboBox()
        {
            InitializeComponent();
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Registered under the name "SelectedIndex" so that bindings can find it; the default
        /// metadata makes its start value 0.
        /// </summary>
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(UCChannelValueComboBox), new PropertyMetadata());

        /// <summary>
        /// Passes the click on with this control as sender, so a host can tell which combo box
        /// asked for the reset.
        /// </summary>
        private void BtnResetTotal_Click(object sender, RoutedEventArgs e)
        {
            ResetTotal?.Invoke(this, e);
        }
    }
}
