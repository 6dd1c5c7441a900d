/*
 * Main window that creates its own AppViewModel and runs the shared calibrate command every time
 * the window is activated.
 */
using System.Windows;
using ReactiveUI;

namespace PumpControl;
public partial class AppView : ReactiveWindow<AppViewModel>
{
    public AppView()
    {
        InitializeComponent();
        ViewModel = new AppViewModel();
        this.WhenActivated(disposer =>
        {
            ViewModelBase.CalibrateCommand.Execute()
                .Subscribe();
        });
    }
}

public class AppViewModel : ViewModelBase
{
    public AppViewModel()
    {
        
    }
}
