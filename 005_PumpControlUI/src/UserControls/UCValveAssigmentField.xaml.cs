/*
 * Code-behind for a valve assignment control bound to one Device, which reads the chosen valve
 * number from its selector.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCValveAssigmentField.xaml
    /// </summary>
    public partial class UCValveAssigmentField : UserControl
    {
        private Device device;

        public UCValveAssigmentField(Device device)
        {
            this.device = device;
            InitializeComponent();
            this.DataContext = device;
        }

        public int SelectedValve
        {
            // Yields -1 when nothing or the "-" entry is selected; otherwise it parses the item
            // text, so "3" gives 3.
            get => (UCSelectedValve.SelectedItem != null && UCSelectedValve.SelectedItem.ToString() != "-") ? int.Parse(UCSelectedValve.SelectedItem.ToString()) : -1;
        }
    }
}
