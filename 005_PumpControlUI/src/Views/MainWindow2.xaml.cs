/*
 * Shows one secondary window of the main window, identified by WindowIndex, and relays refresh and
 * reload calls to its content control. MainWindow creates it, sets its DataContext to the shared
 * MultiPumpControl and assigns its index. On load it restores the stored size and position for its
 * index.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow2.xaml
    /// </summary>
    public partial class MainWindow2 : Window
    {
        public PumpControl.MultiPumpControl multiPumpControl;
        /// <summary>
        /// Filled lazily from DataContext on first access, so it stays null until the creator has
        /// set the DataContext.
        /// </summary>
        public PumpControl.MultiPumpControl MultiPumpControl
        {
            get
            {
                if (multiPumpControl == null)
                    multiPumpControl = this.DataContext as PumpControl.MultiPumpControl;
                return multiPumpControl;
            }
        }

        public int WindowIndex { get; set; } = 0;

        /// <summary>
        /// The index is stored before InitializeComponent so that anything XAML builds can already
        /// see it.
        /// </summary>
        public MainWindow2(int windowIndex)
        {
            WindowIndex = windowIndex;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeWindow();
        }

        public void ResizeWindow()
        {
            // The property access fills the field, so the direct field use in the next call is not
            // null.
            if (MultiPumpControl.Settings.GetWindowSizeAndPosition(Helper.GetWindowIndex(this), out PumpControl.Models.WindowSettings windowSettings))
            {
                Helper.SetWindowSizeAndPosition(this, windowSettings, multiPumpControl.Settings.FullScreenMode);
            }
        }

        public void RefreshView()
        {
            UCContent.RefreshView();
        }

        public void ReloadView()
        {
            UCContent.ReloadView();
        }
    }
}
