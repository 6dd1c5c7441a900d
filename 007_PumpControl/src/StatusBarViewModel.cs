/*
 * Exposes pump pressure, fan speed, temperature and the fill and drain flow rates as read-only
 * reactive properties, all delivered on the main-thread scheduler. The sensor values come from one
 * shared subscription to Interface.Info. The flow rates come from SetFlowRatesCommand results,
 * seeded from Settings. StopCommand runs the calibrate command.
 */
namespace PumpControl
{
	using ReactiveUI;
	using ReactiveUI.Fody.Helpers;
	using System;
	using System.Reactive;
	using System.Reactive.Linq;
	public class StatusBarViewModel : ViewModelBase
	{
		[ObservableAsProperty]
		public Int32 Pressure { get; }
		[ObservableAsProperty]
		public Int32 FanSpeed { get; }
		[ObservableAsProperty]
		public Double Temperature { get; }
		[ObservableAsProperty]
		public Int32 DrainFlowRate { get; }
		[ObservableAsProperty]
		public Int32 FillFlowRate { get; }
		public ReactiveCommand<Unit, Unit> StopCommand { get; }
		public StatusBarViewModel()
		{
			// Publish().RefCount() lets the three sensor properties share one subscription to Info
			// instead of subscribing three times.
			IObservable<PumpInfo> published = Interface
				.Info
				.Publish()
				.RefCount();
			published.Select(info => info.Pressure)
				.ToPropertyEx(this, x => x.Pressure, scheduler: RxApp.MainThreadScheduler);
			published.Select(info => info.FanSpeed)
				.ToPropertyEx(this, x => x.FanSpeed, scheduler: RxApp.MainThreadScheduler);
			published.Select(info => info.Temperature)
				.ToPropertyEx(this, x => x.Temperature, scheduler: RxApp.MainThreadScheduler);
			// The Settings seed gives the flow rates a value before SetFlowRatesCommand has ever
			// run.
			SetFlowRatesCommand.Select(flowRates => flowRates.FillFlowRate)
				.StartWith(Settings.ContinuousFillFlowRate)
				.ToPropertyEx(this, x => x.FillFlowRate, scheduler: RxApp.MainThreadScheduler);
			SetFlowRatesCommand.Select(flowRates => flowRates.DrainFlowRate)
				.StartWith(Settings.ContinuousDrainFlowRate)
				.ToPropertyEx(this, x => x.DrainFlowRate, scheduler: RxApp.MainThreadScheduler);
			// Stopping is done by executing the calibrate command; its output is discarded and
			// replaced with Unit.
			this.StopCommand = ReactiveCommand
				.CreateFromObservable(() => CalibrateCommand.Execute()
				                                            .Select(_ => Unit.Default));
		}
	}
}
