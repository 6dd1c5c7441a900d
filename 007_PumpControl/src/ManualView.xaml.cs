// AppView's manual view: moves the plunger to PositionBox, or runs the gradient of
// GradientView when Gradient is checked, through ManualViewModel.GoCommand.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using PumpControl.ControlExtensions.PumpControl.ControlExtensions;
using ReactiveUI;

namespace PumpControl;
public partial class ManualView : ReactiveUserControl<ManualViewModel>
{
    public ManualView()
    {
        InitializeComponent();
        // The subject starts at false to match an unchecked box, and it is handed to the view
        // model before activation so the model has a gradient state from the start. The click
        // handler below also reads its Value directly.
        var gradientEnabled = new BehaviorSubject<bool>(false);
        ViewModel = new ManualViewModel(gradientEnabled);
        this.WhenActivated(disposer =>
        {
            // Checked and Unchecked both map to the box's current state; a null IsChecked
            // (indeterminate) counts as false.
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => { GradientBox.Checked += handler; GradientBox.Unchecked += handler; },
                    handler => { GradientBox.Checked -= handler; GradientBox.Unchecked -= handler; })
                .Select(_ => GradientBox.IsChecked == true)
                .Subscribe(gradientEnabled.OnNext)
                .DisposeWith(disposer);
            PositionBox.TextChanged(false, true)
                .Subscribe(position => ViewModel.MovePosition = (int)position)
                .DisposeWith(disposer);
            // CanExecute can emit off the UI thread, so it is moved to the main scheduler before
            // IsEnabled is touched.
            ViewModel.GoCommand.CanExecute
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(canGo => GoButton.IsEnabled = canGo)
                .DisposeWith(disposer);
            // Each click runs GoCommand once. The parameter is GradientView's view model only
            // while the gradient box is checked; otherwise it is null.
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(handler => GoButton.Click += handler, handler => GoButton.Click -= handler)
                .SelectMany(_ => ViewModel.GoCommand.Execute(gradientEnabled.Value ? GradientView.ViewModel : null))
                .Subscribe()
                .DisposeWith(disposer);
        });
    }
}
