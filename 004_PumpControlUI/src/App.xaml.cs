using System.Windows;
using System.IO;
using PumpControl;

namespace PumpControl_UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // A second instance ends here: its main window (StartupUri) is not opened
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show(Helper.TryFindTranslation("CannotStartMoreMPCInstances"), Helper.TryFindTranslation("Error"));
                Navigating += (sender, args) => args.Cancel = true;
                Shutdown();
                return;
            }

            // Settings laden
            var result=ApplicationSettings.Read();
            // Language einstellen
            if (result != null)
                Localization.SetLanguage(result.Language);

            base.OnStartup(e);
        }
    }
}
