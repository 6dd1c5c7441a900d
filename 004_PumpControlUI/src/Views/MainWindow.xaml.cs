/*
 * Holds the multi-pump control and can restart the application.
 */
using PumpControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MultiPumpControl MultiPumpControl { get; set; }

        /// <summary>
        /// Device communication is stopped first. Shutdown only asks the application to end, so the
        /// following line still runs and launches the same executable again.
        /// </summary>
        public void RestartApplication()
        {
            MultiPumpControl.StopDevicesCommunication();

            Application.Current.Shutdown();
            System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

        }
    }
}
