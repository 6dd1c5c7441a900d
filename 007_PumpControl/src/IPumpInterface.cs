/*
 * Contract for a pump: position, status and info streams, operations that return progress streams,
 * settable flow rates, and gradient moves that give an optional target plus a mover stream.
 */
namespace PumpControl;

public interface IPumpInterface
{
    public IObservable<int> Position { get; }
    public IObservable<double> Calibrate();
    public IObservable<double> MovePump(int endPosition);
    public IObservable<(int, double)> MoveLiquid(int amount);
    public IObservable<PumpInfo> Info { get; }
    public IObservable<PumpStatus> Status { get; }
    public PumpFlowRates FlowRates { get; set; }
    public Task<(int? Target, IObservable<double> Mover)> MoveGradient(PumpGradient gradient);
}

public enum PumpStatus
{
    Calibrating,
    Ready,
    Moving,
    Invalid,
    Busy
}
