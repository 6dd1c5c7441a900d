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

            // Mono Modus beim 1. Start
            if (!File.Exists(ApplicationSettings.DataFolder + "SPC2000_GUI_CL_settings.json"))
                Settings.MonoMode = true;


            base.OnStartup(e);
        }
    }
}
