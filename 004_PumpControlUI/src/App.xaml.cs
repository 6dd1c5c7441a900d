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
            // A second instance ends here, before its main window is made
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show(Helper.TryFindTranslation("CannotStartMoreMPCInstances"), Helper.TryFindTranslation("Error"));
                StartupUri = null;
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
