using System.Windows;
using Splat;

namespace PumpControl;

/// <summary>
/// The syringe-pump views' program: the settings and the pump on its serial interface are registered
/// where the view models look for them, then AppView opens.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var settings = new PumpSettings();
        Locator.CurrentMutable.RegisterConstant<IPumpSettings>(settings);
        Locator.CurrentMutable.RegisterConstant<IPumpInterface>(new PumpInterface(settings.ManualDrainFlowRate, settings.ManualFillFlowRate));
        MainWindow = new AppView();
        MainWindow.Show();
    }
}
