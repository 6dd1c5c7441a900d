/*
 * Drives a syringe pump over a serial link by writing and querying short property codes, and
 * exposes its state as Rx streams. Two pollers run only while something is subscribed: a slow one
 * builds pressure, temperature and fan readings, and a fast one reads plunger position. Status
 * comes from position combined with a calibration flag that Calibrate raises. The move methods
 * write a target and return progress streams computed from Position, and MoveLiquid chains these
 * moves with overall percentages. Each progress stream awaits a first Position value, so the fast
 * poller must get replies before any move starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DetectorControl;
using ReactiveUI;

namespace PumpControl
{
    public class PumpInterface : IPumpInterface
    {
        public IObservable<PumpInfo> Info { get; }
        public IObservable<PumpStatus> Status { get; }
        public IObservable<int> Position { get; }
        /// <summary>
        /// Status throttling below is derived from the slow interval: 500 / 10 * 1.3 = 65 ms.
        /// </summary>
        private const int SlowPollEveryMs = 500;
        private const int QuickPollEveryMs = 25;
        public PumpFlowRates FlowRates
        {
            // Builds a fresh snapshot from the two fields, so callers cannot change the stored
            // rates through it.
            get { return new PumpFlowRates { DrainFlowRate = _drainFlowRate, FillFlowRate = _fillFlowRate }; }
            set
            {
                // The fields are stored as well as written because the drain rate is written again
                // later to restore B2 after a gradient.
                Interlocked.Exchange(ref _fillFlowRate, value.FillFlowRate);
                _interface.WriteProperty("B3", value.FillFlowRate);
                Interlocked.Exchange(ref _drainFlowRate, value.DrainFlowRate);
                _interface.WriteProperty("B2", value.DrainFlowRate);
            }
        }
        private readonly Subject<Unit> _calibrationEvent = new Subject<Unit>();
        private int _drainFlowRate;
        private int _fillFlowRate;
        /// <summary>
        /// The serial link is opened and B4 is written as soon as the object is constructed, before
        /// any subscription.
        /// </summary>
        public PumpInterface(int drainFlowRate, int fillFlowRate)
        {
            _interface = new SerialInterface("Pump_Syringe");
            _drainFlowRate = drainFlowRate;
            _fillFlowRate = fillFlowRate;
            _interface.WriteProperty("B4", 0); // Autopower off
            // Observable.Using ties the poll timer to each subscription, and Info is not shared,
            // so every subscriber starts its own slow poller and stops it on dispose.
            Info = Observable.Using(() => Observable.Interval(TimeSpan.FromMilliseconds(SlowPollEveryMs))
                    .ObserveOn(RxApp.TaskpoolScheduler).Subscribe(_ =>
                    {
                        _interface.QueryProperty("B6"); // Pressure
                        _interface.QueryProperty("C1"); // Temperature
                        _interface.QueryProperty("C2");
                    }),
                    poller => _interface.SerialData.Where(data => data.Property == "B6")
                        .Select(data => (int) data.Data)
                        .Scan((InitialValue: 0, CurrentValue: 0, Count: 0),
                            (state, newValue) =>
                                (state.Count == 0 ? newValue : state.InitialValue,
                                    newValue - (state.Count == 0 ? newValue : state.InitialValue),
                                    state.Count + 1))
                        .Select(state => state.CurrentValue).Zip(
                            _interface.SerialData.Where(data => data.Property == "C1")
                                .Select(data => double.Parse((string) data.Data)),
                            _interface.SerialData.Where(data => data.Property == "C2").Select(data => (int) data.Data),
                            (data, item2, item3) =>
                                new PumpInfo { Pressure = data, FanSpeed = item3, Temperature = item2 }));
            // Replay(1).RefCount shares one 25 ms poller among all users and hands late
            // subscribers the latest position at once, which the FirstAsync calls rely on. The
            // poller stops when the last subscriber leaves.
            Position = Observable.Using(() => Observable.Interval(TimeSpan.FromMilliseconds(QuickPollEveryMs))
                    .ObserveOn(RxApp.TaskpoolScheduler).Subscribe(_ =>
                    {
                        _interface.QueryProperty("B1"); // Plunger Position
                    }),
                    poller => _interface.SerialData.Where(data => data.Property == "B1")
                        .Select(data => (int) data.Data)
                ).Replay(1)
                .RefCount();
            // The calibrating flag turns true on each calibration event. It returns to false once
            // the position, after its first distinct value, reads 5800. The -1 and -2 checks must
            // come before the < 20000 test because both values are below it. For example, 3000
            // maps to Ready and 25800 maps to Moving. A status is emitted only after 65 ms without
            // change.
            Status = Position.CombineLatest(_calibrationEvent.SelectMany<Unit, bool>(_ =>
                Observable.Concat(Observable.Return(true),
                    Observable.IgnoreElements(Observable.TakeWhile(
                        Observable.Select(Observable.Skip(Observable.DistinctUntilChanged(Position), 1),
                            position => position != 5800), isCalibrating => isCalibrating))
                 , Observable.Return(false)
                )).StartWith(false),
                (position, isCalibrating) => isCalibrating ? PumpStatus.Calibrating :
                        position == -1 ? PumpStatus.Invalid :
                        position == -2 ? PumpStatus.Busy :
                        position < 20000 ? PumpStatus.Ready : PumpStatus.Moving
            ).DistinctUntilChanged().Throttle(TimeSpan.FromMilliseconds(SlowPollEveryMs / 10 * 1.3)).Replay(1).RefCount();

            // Deferred so that each subscription reads its own start position and writes B1 = 0.
            // In the first phase, progress waits for a reading of at least 20000 and runs until
            // one is below 30000, weighted by start/(start+5800). For a start of 2900, that gives
            // a third for the first phase and two thirds for the second.
            _cyclePoller = Observable.Defer(async () =>
            {
                double startPosition = await Position.FirstAsync();
                var firstPercent = startPosition / (startPosition + 5800.0);
                var remainPercent = 1.0 - firstPercent;
                _interface.WriteProperty("B1", 0);
                return (Position.SkipWhile(position => position < 20000).TakeUntil(position => position < 30000)
                        .Select(position => ((int) (startPosition - position % 10000),
                            (1.0 - (position % 10000) / startPosition) * firstPercent))
                ).Concat(
                    Position.TakeUntil(position => position < 20000).Select(position =>
                        ((int) startPosition, firstPercent + (1.0 - (5800 - position % 10000) / 5800.0) * remainPercent) ));
            });
        }

        /// <summary>
        /// Progress here is elapsed time over an estimated duration, capped at 1. It ends when
        /// Status becomes Ready, with its current replayed value skipped.
        /// </summary>
        public IObservable<double> Calibrate()
        {
            return Observable.Defer(async () =>
            {
                var startPosition = await Position.FirstAsync();
                var close = startPosition%10000;
                var startTime = DateTimeOffset.Now;
                // For example, a close of 800 and a fill rate of 100 give 5000*1.05/100 = 52.5
                // minutes plus 4 s. A fill rate of zero makes the division infinite, and
                // TimeSpan.FromMinutes then throws.
                var length = TimeSpan.FromMinutes((5800 - close) * 1.05/_fillFlowRate)+TimeSpan.FromMilliseconds(4000);
                _calibrationEvent.OnNext(Unit.Default);
                var status = await Status.FirstAsync();
                var goToStop = status == PumpStatus.Ready ? Observable.Empty<double>() : MovePump(close + 20);
                // Go to where we think full according to pump
                var goAndPull = Observable.Defer(Poll); // Run until full
                // Poll's tick values are discarded and replaced by the elapsed fraction, so they
                // only set the pace.
                var poll = goToStop.Concat(goAndPull).Timestamp()
                    .Select(time => (time.Timestamp - startTime).TotalMilliseconds/length.TotalMilliseconds)
                    .Select(time => time < 1.0 ? time : 1)
                    .StartWith(0.0)
                    .TakeUntil(Status.Skip(1).Where(newStatus => newStatus == PumpStatus.Ready));

                return poll;
            });
        }

        /// <summary>
        /// A negative target throws at call time, not on subscription. Zero runs the cycle poller
        /// instead of a direct move.
        /// </summary>
        public IObservable<double> MovePump(int endPosition)
        {
            if (endPosition > 0)
            {
                return Observable.Defer(async () =>
                {
                    double startPosition = await Position.FirstAsync();
                    _interface.WriteProperty("B1", endPosition);
                    // The progress formula maps start to 0 and end to 1. For a start of 1000, an
                    // end of 3000 and a reading of 22000, it gives 1 - (2000-3000)/(1000-3000) =
                    // 0.5.
                    return Position.SkipWhile(position => position < 20000).TakeUntil(position => position < 20000)
                        .Select(position => 1.0 - (position%10000 - endPosition)/(startPosition - endPosition));
                });
            }
            if (endPosition == 0)
            {
                return _cyclePoller.Select(b=>b.Percent);
            }
            throw new ArgumentOutOfRangeException(nameof(endPosition));
        }

        public IObservable<(int, double)> MoveLiquid(int amount)
        {
            // The deferral means the start position is read when the caller subscribes, not when
            // MoveLiquid is called.
            return Observable.Defer(async () =>
            {
                var startPosition = await Position.FirstAsync();
                return MoveLiquid(amount, startPosition).Position;
            });
        }

        /// <summary>
        /// Returns the total movement used for weighting, the final plunger position, and a stream
        /// of (delivered amount, overall percent).
        /// </summary>
        private (int FinalAmount, int FinalPosition, IObservable<(int Position, double Percent )> Position) MoveLiquid(int amount, int startPosition)
        {
            if (amount < 5800)
            {
                if (startPosition < amount)
                {
                    // Fill pump
                    var totalMovement = 2 * amount - startPosition;
                    // For an amount of 1000 and a start of 400, the total is 1600 and the first
                    // leg covers 600/1600 = 0.375 of the progress.
                    var firstPercent = (amount - startPosition) / (double)totalMovement;
                    return (totalMovement, 1,
                        MovePump(amount).Select(prog => (0, firstPercent * prog)).Concat(
                            MovePump(1).Select(prog => ((int)(amount * prog), firstPercent + prog * (1 - firstPercent)))));
                }
                if (startPosition == amount)
                {
                    // Starting exactly at the amount needs only one move, down to 1.
                    return (amount - 1, 1, MovePump(1).Select(prog => ((int)(amount * prog), prog)));
                }
                // Moves down by the amount and then back to the starting position, with each leg
                // taking half the progress.
                return (amount * 2, startPosition,

                    MovePump(startPosition - amount).Select(prog => ((int)(amount * prog), prog * 0.5))
                        .Concat(MovePump(startPosition).Select(prog => (amount, 0.5 + 0.5 * prog))));
            }
            if ((amount - startPosition) % 5800 == 0)
            {
                var observables = new List<IObservable<(int position, double percent)>>();
                // For a start of 0 and an amount of 11600, the total is 29000. The first cycle
                // takes 0.2, and each of the two further cycles takes a 0.4 slice.
                var totalMovement = startPosition + 5800 + (amount - startPosition) * 2;
                var currentPercent = (startPosition + 5800.0) / totalMovement;
                var initialPercent = currentPercent;
                observables.Add(_cyclePoller.Select(state => (state.Position, initialPercent * state.Percent)));
                var percentSlice = 11600.0 / totalMovement;
                for (var i = 0; i < (amount - startPosition) / 5800; i++)
                {
                    // These locals are needed because a for loop shares one i and currentPercent
                    // is mutated, so the lambdas must capture per-iteration copies.
                    var percent = currentPercent;
                    var fillIndex = i;
                    observables.Add(_cyclePoller.Select(state => (fillIndex * 5800 + startPosition + state.Position, percent + state.Percent * percentSlice)));
                    currentPercent += percentSlice;
                }
                return (totalMovement, 5800, observables.Concat());
            }
            else
            {
                // Fill and drain
                var remainder = (amount - startPosition) % 5800;
                // Splits the work into a whole-multiple part and a remainder. For an amount of
                // 7000 from 0, the remainder of 1200 is drained from 5800 after the full cycles,
                // and each part's progress is weighted by its share of the total movement.
                var fillDrain = MoveLiquid(amount - remainder, startPosition);
                var drainFinal = MoveLiquid(remainder, fillDrain.FinalPosition);
                var totalMovement = fillDrain.FinalAmount + drainFinal.FinalAmount;
                var combinedFirstPercent = fillDrain.FinalAmount / (double)(fillDrain.FinalAmount + drainFinal.FinalAmount);
                return (totalMovement, drainFinal.FinalPosition,
                    fillDrain.Position.Select(state => (state.Position, state.Percent * combinedFirstPercent)).Concat(
                        drainFinal.Position.Select(state => (amount - remainder + state.Position, combinedFirstPercent + state.Percent * (1 - combinedFirstPercent)))));
            }
        }

        public async Task<(int? Target, IObservable<double> Mover)> MoveGradient(PumpGradient gradient)
        {
            var startPosition = await Position.FirstAsync();
            // For a start of 100, an end of 200 and a duration of 60, this gives 300/120*60 = 150.
            // If that exceeds the current position, nothing is written and an empty move is
            // returned.
            var peakPosition = (int)((gradient.Start + gradient.End) / 120.0 * gradient.Duration);
            if (peakPosition > startPosition)
            {
                return (null, Observable.Empty<double>());
            }

            _interface.WriteProperty("B2", gradient.Start);
            _interface.WriteProperty("B8", gradient.End);
            _interface.WriteProperty("B9", gradient.Duration);
            // After the move completes, the deferred tail restores B2 to the stored drain rate and
            // clears B9. Publish().RefCount makes subscribers share one run.
            return (peakPosition, Observable.Concat(MovePump(startPosition - peakPosition), Observable.Defer(() =>
            {
                _interface.WriteProperty("B2", _drainFlowRate);
                _interface.WriteProperty("B9", 0);
                return Observable.Empty<double>();
            })).Publish().RefCount());
        }

        private readonly IObservable<(int Position, double Percent)> _cyclePoller;

        /// <summary>
        /// Writes 10001 to B1 and then ticks every 25 ms without end, so the caller must end the
        /// stream, as Calibrate does with TakeUntil.
        /// </summary>
        private IObservable<double> Poll()
        {
            _interface.WriteProperty("B1", 10001);
            return Observable.Interval(TimeSpan.FromMilliseconds(25)).ObserveOn(RxApp.TaskpoolScheduler).Select(b => ((double) b));
            
        }

        /// <summary>
        /// The writes happen when the method is called, and the returned stream completes at once.
        /// </summary>
        private IObservable <double> StartEmpty()
        {
            _interface.WriteProperty("B2", _drainFlowRate);
            _interface.WriteProperty("B9", 0);
            return Observable.Empty<double>();
        }

        /// <summary>
        /// All writes and queries go through this link, and its SerialData replies are told apart
        /// by their property code.
        /// </summary>
        private readonly SerialInterface _interface;

    }
}
