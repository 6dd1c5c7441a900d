/*
 * Base view model that resolves the pump interface and settings from the Splat locator and mirrors
 * pump status and position as UI properties on the main thread. The pump commands are static and
 * built lazily once, so every view model instance shares the same command objects and their
 * execution state. GradientExecuting comes from the shared gradient command's results, so it
 * reflects gradient moves started from any view model.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using ReactiveUI.Fody.Helpers;
using static System.Math;

namespace PumpControl;
public class ViewModelBase : ReactiveObject, IActivatableViewModel
{
    [ObservableAsProperty]
    public PumpStatus Status { get; } = default(PumpStatus);
    
    [ObservableAsProperty]
    public int Position { get; }  = 0;

    public ViewModelBase()
    {
        Activator = new ViewModelActivator();
        Interface = (IPumpInterface) Locator.Current.GetService(typeof(IPumpInterface)!)!;
        Settings = (IPumpSettings)Locator.Current.GetService(typeof(IPumpSettings)!)!;

        Interface.Status
            .ToPropertyEx(this, x => x.Status, scheduler: RxApp.MainThreadScheduler);
        // Position is reduced modulo 10000 before it is shown, so a reported 12345 shows as 2345.
        Interface.Position
            .Select(position => position % 10000)
            .ToPropertyEx(this, x => x.Position, scheduler: RxApp.MainThreadScheduler);
        // Each gradient execution yields a mover. Every value it emits maps to true and its
        // completion adds false, so with DistinctUntilChanged the flag turns true on the mover's
        // first value and false when it ends. It starts at false.
        MoveGradientCommand
            .Select(state => state.Mover)
            .SelectMany(mover => mover.Select(_ => true!).Concat(Observable.Return(false!)))
            .DistinctUntilChanged()
            .StartWith(false!)
            .ToPropertyEx(this, vm => vm.GradientExecuting, scheduler: RxApp.MainThreadScheduler);
    }

    public ViewModelActivator Activator { get; }

    public static ReactiveCommand<int, double> MoveCommand => Commands.Value.InnerMoveCommand;
    public static ReactiveCommand<int, (int, double)> MoveLiquidCommand => Commands.Value.InnerMoveLiquidCommand;
    protected static ReactiveCommand<PumpFlowRates, PumpFlowRates> SetFlowRatesCommand => Commands.Value.InnerSetFlowRatesCommand;
    public static ReactiveCommand<Unit, double> CalibrateCommand => Commands.Value.InnerCalibrateCommand;
    public static ReactiveCommand<PumpGradient, (int? Target, IObservable<double> Mover)> MoveGradientCommand => Commands.Value.InnerMoveGradientCommand;
    [ObservableAsProperty] public bool GradientExecuting { get; }= false;

    /// <summary>
    /// The commands are built on first access of any command property, so the pump interface must
    /// be in the locator by then.
    /// </summary>
    private static readonly Lazy<InnerCommands> Commands = new(() => new InnerCommands());

    private class InnerCommands
    {
        public ReactiveCommand<int, double> InnerMoveCommand { get; }
        public ReactiveCommand<int, (int, double)> InnerMoveLiquidCommand { get; }
        public ReactiveCommand<Unit, double> InnerCalibrateCommand { get; }
        public ReactiveCommand<PumpFlowRates, PumpFlowRates> InnerSetFlowRatesCommand { get; }
        public ReactiveCommand<PumpGradient, (int? Target, IObservable<double> Mover)> InnerMoveGradientCommand { get; }

        public InnerCommands()
        {
            var pumpInterface =
                (IPumpInterface) Locator.Current.GetService(typeof(IPumpInterface)!)!;
            var _ = ReactiveCommand.Create<PumpGradient, PumpGradient>(newGradient => newGradient);
                
            InnerMoveCommand = ReactiveCommand.CreateFromObservable<int, double>(position => pumpInterface.MovePump(position));
            // The assignment expression is also the command's result, so it returns the rates just
            // set.
            InnerSetFlowRatesCommand = ReactiveCommand.Create<PumpFlowRates, PumpFlowRates>(newFlowRates => pumpInterface.FlowRates = newFlowRates);
            InnerMoveLiquidCommand = ReactiveCommand.CreateFromObservable<int, (int, double)>(amount => pumpInterface.MoveLiquid(amount));
            InnerCalibrateCommand = ReactiveCommand.CreateFromObservable<Unit, double>(_ => pumpInterface.Calibrate());
#pragma warning disable REACTIVEUI006
            // The task result is passed on as it is, and the mover stream inside it is not
            // subscribed here. GradientExecuting subscribes to it through SelectMany.
            InnerMoveGradientCommand = ReactiveCommand.CreateFromTask<PumpGradient, (int? Target, IObservable<double> Mover)>(pumpInterface.MoveGradient);
#pragma warning restore REACTIVEUI006
        }
    }

    protected readonly IPumpInterface Interface;
    protected readonly IPumpSettings Settings;
}
