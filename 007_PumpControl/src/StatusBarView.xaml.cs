/*
 * Drives the pump status bar by wiring static commands shared through ViewModelBase (move, move
 * liquid, move gradient, calibrate) and the view model's Status, Position and sensor properties
 * into text blocks, panels and a progress bar. All wiring happens inside WhenActivated, and every
 * subscription is tied to the activation disposer, so it ends when the control deactivates. Some
 * texts are read from the main window's Continuous and Manual views at the moment an operation
 * starts. The Calibrate and Stop buttons both run the same calibrate command.
 */
namespace PumpControl
{
	using ReactiveUI;
	using System;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Windows;
	using System.Windows.Controls;
	/// <summary>
	/// Interaction logic for StatusBarView.xaml
	/// </summary>
	public partial class StatusBarView : ReactiveUserControl<StatusBarViewModel>
	{
		public StatusBarView()
		{
			this.InitializeComponent();
			// The view creates its own view model, so the bindings below never wait for an outside
			// assignment.
			this.ViewModel = new StatusBarViewModel();
			this.WhenActivated(disposer =>
			{
				// The main window must be an AppView, or this cast throws when the control
				// activates.
				AppView app = (AppView)Application.Current.MainWindow;
				// DistinctUntilChanged makes this react only when execution starts or stops. The
				// volume text is read from the amount box once, when the move begins.
				ViewModelBase
					.MoveLiquidCommand
					.IsExecuting
					.DistinctUntilChanged()
					.Subscribe(isMoving =>
					{
						if (isMoving)
						{
							MotionBlock.Text = "Volume: " + app.Continuous.AmountBox.ContentText + " μL";
						}
					}).DisposeWith(disposer);
				// Null totals are dropped, so the last non-null total stays on screen.
				ViewModelBase
					.MoveGradientCommand
					.Select(state => state.Item1)
					.WhereNotNull()
					.Subscribe(total => MotionBlock.Text = String.Format("Volume: {0} μL", total))
					.DisposeWith(disposer);
				ViewModelBase
					.MoveCommand
					.IsExecuting
					.DistinctUntilChanged()
					.Subscribe(isMoving =>
					{
						if (isMoving)
						{
							MotionBlock.Text = "Moving To: " + app.Manual.PositionBox.ContentText + " μL";
						}
					}).DisposeWith(disposer);
				// The gradient label shows only while Moving with a gradient running. Every other
				// status collapses it.
				this.ViewModel
					.WhenAnyValue(x => x.Status)
					.Subscribe(status =>
					{
						if (status == PumpStatus.Ready)
						{
							MotionBlock.Text = "";
						}
						if (status == PumpStatus.Moving && this.ViewModel.GradientExecuting)
						{
							GradientBlock.Visibility = Visibility.Visible;
							GradientBlock.Text = "Gradient: Enabled";
						}
						else
						{
							GradientBlock.Visibility = Visibility.Collapsed;
						}
					})
					.DisposeWith(disposer);
				this.ViewModel
					.WhenAnyValue(x => x.Status)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(status =>
					{
						// Any status not listed here, including faults, falls to the default
						// branch and shows "Fault". Only Busy disables the calibrate button.
						switch (status)
						{
							case PumpStatus.Ready:
								CalibrateButton.ToolTip = "Calibrate the pump.";
								CalibrateButton.IsEnabled = true;
								MovementPanel.Visibility = Visibility.Collapsed;
								ProgressPanel.Visibility = Visibility.Collapsed;
								CalibrateButton.Visibility = Visibility.Visible;
								PositionBlock.Visibility = Visibility.Visible;
								StatusBlock.Text = "Ready";
								break;
							case PumpStatus.Moving:
								StopButton.Visibility = Visibility.Visible;
								CalibrateButton.Visibility = Visibility.Collapsed;
								CalibrateButton.IsEnabled = true;
								MovementPanel.Visibility = Visibility.Visible;
								ProgressPanel.Visibility = Visibility.Visible;
								PositionBlock.Visibility = Visibility.Visible;
								StatusBlock.Text = "Moving";
								break;
							case PumpStatus.Calibrating:
								StopButton.Visibility = Visibility.Collapsed;
								CalibrateButton.Visibility = Visibility.Collapsed;
								CalibrateButton.IsEnabled = true;
								ProgressPanel.Visibility = Visibility.Visible;
								MovementPanel.Visibility = Visibility.Visible;
								PositionBlock.Visibility = Visibility.Collapsed;
								StatusBlock.Text = "Calibrating";
								break;
							case PumpStatus.Busy:
								StopButton.Visibility = Visibility.Collapsed;
								CalibrateButton.Visibility = Visibility.Visible;
								CalibrateButton.IsEnabled = false;
								ProgressPanel.Visibility = Visibility.Collapsed;
								MovementPanel.Visibility = Visibility.Collapsed;
								PositionBlock.Visibility = Visibility.Collapsed;
								StatusBlock.Text = "Busy";
								break;
							default:
								CalibrateButton.ToolTip = "Calibrate the pump to get it out of the faulted state.";
								ProgressPanel.Visibility = Visibility.Collapsed;
								MovementPanel.Visibility = Visibility.Collapsed;
								CalibrateButton.Visibility = Visibility.Visible;
								CalibrateButton.IsEnabled = true;
								PositionBlock.Visibility = Visibility.Collapsed;
								StatusBlock.Text = "Fault";
								break;
						}
					})
					.DisposeWith(disposer);
				// The StartWith seeds let CombineLatest emit before any command has run. After the
				// second CombineLatest, Item1 holds (position, liquid result, liquid executing),
				// Item2 the gradient total, Item3 the gradient progress and Item4
				// GradientExecuting.
				this.ViewModel
					.WhenAnyValue(x => x.Position)
					.CombineLatest(
						ViewModelBase.MoveLiquidCommand.StartWith((0, 0.0)),
						ViewModelBase.MoveLiquidCommand.IsExecuting.StartWith(false))
					.CombineLatest(
						ViewModelBase.MoveGradientCommand.Select(b => b.Item1).WhereNotNull().StartWith(0),
						ViewModelBase.MoveGradientCommand.SelectMany(state => state.Item2).StartWith(0.0),
						this.ViewModel.WhenAnyValue(vm => vm.GradientExecuting))
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(state =>
					{
						// The order gives priority to a running gradient, then a running liquid
						// move, then the plain plunger position.
						if (state.Item4)
						{
							// The pumped volume is the total times the progress, truncated. For
							// example, a total of 200 at progress 0.256 gives 51.2, which shows as
							// "Pumped: 51 μL".
							PositionBlock.Text = String.Format("Pumped: {0} μL", (int)(state.Item2 * state.Item3).Value);
							PositionBlock.ToolTip = "The volume of liquid that has been pumped in the current operation.";
						}
						else if (state.Item1.Item3)
						{
							// Shows the integer part of the latest move-liquid result tuple.
							PositionBlock.Text = String.Format("Pumped: {0} μL", state.Item1.Item2.Item1);
							PositionBlock.ToolTip = "The volume of liquid that has been pumped in the current operation.";
						}
						else
						{
							PositionBlock.Text = String.Format("Position: {0} μL", state.Item1.Item1);
							PositionBlock.ToolTip = "The position of the plunger in the pump, with 1 μL indicating that the pump is empty and 5800 μL indicating that the pump is full.";
						}
					})
					.DisposeWith(disposer);
				this.OneWayBind(this.ViewModel,
				                model => model.Pressure,
				                view => view.PressureBlock.Text,
				                pressure => String.Format("Pressure: {0} PSI", pressure))
					.DisposeWith(disposer);
				this.OneWayBind(this.ViewModel,
				                model => model.FanSpeed,
				                view => view.FanSpeedBlock.Text,
				                fanSpeed => String.Format("Fan Speed: {0}%", fanSpeed))
					.DisposeWith(disposer);
				// F1 rounds to one decimal, so 36.64 shows as "Temperature: 36.6 °C".
				this.OneWayBind(this.ViewModel,
				                model => model.Temperature,
				                view => view.TemperatureBlock.Text,
				                temperature => String.Format("Temperature: {0:F1} °C", temperature))
					.DisposeWith(disposer);
				// The rate labels are filled only when Status becomes Moving. They keep those
				// values until the next move starts, even if the rates change meanwhile.
				this.ViewModel
					.WhenAnyValue(vm => vm.Status)
					.Where(status => status == PumpStatus.Moving)
					.Subscribe(_ =>
					{
						if (this.ViewModel.GradientExecuting)
						{
							FirstBlock.Text = String.Format("Start: {0} μL/min", app.Manual.GradientView.ViewModel.Start);
							SecondBlock.Text = String.Format("End: {0} μL/min", app.Manual.GradientView.ViewModel.End);
							FirstBlock.ToolTip = "The starting flow rate of the gradient.";
							SecondBlock.ToolTip = "The ending flow rate of the gradient.";
						}
						else
						{
							FirstBlock.Text = String.Format("Drain Rate: {0} μL/min", this.ViewModel.DrainFlowRate);
							SecondBlock.Text = String.Format("Fill Rate: {0} μL/min", this.ViewModel.FillFlowRate);
							FirstBlock.ToolTip = "The current drain flow rate of the pump.";
							SecondBlock.ToolTip = "The current fill flow rate of the pump.";
						}
					})
					.DisposeWith(disposer);
				// Results from all three movement commands are merged into one progress stream.
				// While Calibrating, the calibrate command's progress is shown instead.
				Observable
					.Merge(
						ViewModelBase.MoveCommand,
						ViewModelBase.MoveLiquidCommand.Select(b => b.Item2))
					.Merge(ViewModelBase.MoveGradientCommand.SelectMany(b => b.Item2))
					.StartWith(0.0)
					.CombineLatest(
						ViewModelBase.CalibrateCommand.StartWith(0.0),
						this.ViewModel.WhenAnyValue(x => x.Status))
					.Select(state => state.Item3 == PumpStatus.Calibrating ? state.Item2 : state.Item1)
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(progress =>
					{
						// The integer cast truncates, so a progress of 0.456 shows "45%".
						PercentBlock.Text = String.Format("{0}%", (int)(progress * 100));
						ProgressBar.Value = progress;
					})
					.DisposeWith(disposer);
				// One handler is attached to both buttons, so a click on either one yields an
				// event. SelectMany then runs CalibrateCommand once per click.
				Observable
					.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(handler =>
					{
						CalibrateButton.Click += handler;
						StopButton.Click += handler;
					}, handler =>
					{
						CalibrateButton.Click -= handler;
						StopButton.Click -= handler;
					})
					.SelectMany(_ => ViewModelBase.CalibrateCommand.Execute())
					.Subscribe()
					.DisposeWith(disposer);
			});
		}
	}
}
