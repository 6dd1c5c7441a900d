/*
 * A window that only loads its markup, a list view named LvData; no code here fills it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DataTestWindow.xaml
    /// </summary>
    public partial class DataTestWindow : Window
    {
        public DataTestWindow()
        {
            InitializeComponent();
        }
    }
}
