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
            // Settings laden
            var result=ApplicationSettings.Read();
            // Language einstellen
            if (result != null)
                Localization.SetLanguage(result.Language);

            base.OnStartup(e);
        }
    }
}
