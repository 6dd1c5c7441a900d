// The gradient of AppView's manual view: start and end drain rates and the duration, from
// the pump settings; its view model is the PumpGradient that ManualViewModel.GoCommand runs.
using System.Reactive.Disposables;
using PumpControl.ControlExtensions.PumpControl.ControlExtensions;
using ReactiveUI;
using Splat;

namespace PumpControl;
public partial class GradientView : ReactiveUserControl<PumpGradient>
{
    public GradientView()
    {
        InitializeComponent();
        var settings = Locator.Current.GetService<IPumpSettings>();
        ViewModel = new PumpGradient { Start = settings.GradientStart, End = settings.GradientEnd, Duration = settings.GradientDuration };
        StartBox.Value = ViewModel.Start;
        EndBox.Value = ViewModel.End;
        DurationBox.Value = ViewModel.Duration;
        this.WhenActivated(disposer =>
        {
            StartBox.TextChanged(false, true).Subscribe(start => ViewModel.Start = (int)start).DisposeWith(disposer);
            EndBox.TextChanged(false, true).Subscribe(end => ViewModel.End = (int)end).DisposeWith(disposer);
            DurationBox.TextChanged(false, true).Subscribe(duration => ViewModel.Duration = (int)duration).DisposeWith(disposer);
        });
    }
}
