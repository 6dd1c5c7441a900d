/*
 * Shows one pump device: the device becomes the DataContext after InitializeComponent, so the
 * markup's bindings read from it.
 */
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DetailsWindow.xaml
    /// </summary>
    public partial class DetailsWindow : Window
    {
        public DetailsWindow(PumpControl.Device device)
        {
            InitializeComponent();
            this.DataContext = device;
        }
    }
}
