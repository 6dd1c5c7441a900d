/*
 * The constructor only loads the data logger window's XAML layout.
 */
using Microsoft.Win32;
using PumpControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DataLoggerWindow.xaml
    /// </summary>
    public partial class DataLoggerWindow
    {
        public DataLoggerWindow()
        {
            InitializeComponent();
        }
    }
}
