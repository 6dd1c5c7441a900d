/*
 * Backs a manual pump panel with editable fill and drain flow rates, a target position and a Go
 * command. Go either runs a supplied gradient, or saves the flow rates to settings, applies them,
 * then moves to MovePosition. Go is enabled only while Status is Ready and either MovePosition
 * differs from Position or gradientEnabled last emitted true. While activated, status changes
 * overwrite MovePosition.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

#nullable enable
namespace PumpControl
{
    public struct PumpFlowRates
    {
        public int FillFlowRate { get; set; }
        public int DrainFlowRate { get; set; }
    }

    public class PumpGradient
    {
        public int Start { get; set; }
        public int End { get; set; }
        public int Duration { get; set; }
    }

    public class ManualViewModel : ViewModelBase
    {
        [Reactive]
        public int FillFlowRate { get; set; }
        [Reactive]
        public int DrainFlowRate { get; set; }
        [Reactive]
        public int MovePosition { get; set; }


        public ReactiveCommand<PumpGradient, Unit> GoCommand { get; }

        public ManualViewModel(IObservable<bool> gradientEnabled)
        {
            // Restores the rates that the last manual Go stored in Settings.
            FillFlowRate = Settings.ManualFillFlowRate;
            DrainFlowRate = Settings.ManualDrainFlowRate;

            // A non-null gradient bypasses the manual rates and position entirely. Example for
            // enabling: MovePosition 100, Position 100, gradient disabled, Ready gives false;
            // MovePosition 200 gives true.
            GoCommand = ReactiveCommand.CreateFromObservable<PumpGradient, Unit>(gradient => {
                if (gradient != null)
                {
                    return MoveGradientCommand.Execute(gradient).Select(_ => Unit.Default);
                }

                Settings.ManualFillFlowRate = FillFlowRate;
                Settings.ManualDrainFlowRate = DrainFlowRate;

                var flowCommand = SetFlowRatesCommand.Execute(new PumpFlowRates {
                    DrainFlowRate = DrainFlowRate,
                    FillFlowRate = FillFlowRate
                });
                // Concat subscribes to the move only after the flow-rate execution completes, so
                // new rates apply before motion starts.
                return flowCommand.Select(_ => Unit.Default).Concat(
                    MoveCommand.Execute(MovePosition).Select(_ => Unit.Default)
                );
            }, this.WhenAnyValue(x => x.MovePosition, x => x.Status).CombineLatest(gradientEnabled,
                (tuple, b) => (tuple.Item1, tuple.Item2, b)).Select(state => (state.Item1 != Position || state.Item3) && state.Item2 == PumpStatus.Ready));

            this.WhenActivated(disposer => {
                // Becoming Ready resets the target to the current Position, which disables Go
                // until it is edited or gradients are enabled; both subscriptions end on
                // deactivation.
                this.WhenAnyValue(x => x.Status).Where(status => status == PumpStatus.Calibrating).Subscribe(status => MovePosition = 5800).DisposeWith(disposer);
                this.WhenAnyValue(x => x.Status).Where(status => status == PumpStatus.Ready).Subscribe(status => MovePosition = Position).DisposeWith(disposer);
            });
        }
    }
}
