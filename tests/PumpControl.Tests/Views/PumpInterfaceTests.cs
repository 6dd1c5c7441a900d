using System.Reactive.Linq;
using PumpControl;
using Splat;
using Xunit;

namespace PumpControl.Tests.Views;

// PumpInterface against the syringe pump simulated behind the DetectorControl stand-in (one pump per device name, so
// the tests share it and run one after another).
public class PumpInterfaceTests
{
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Calibrate_fills_the_pump_then_MovePump_and_MoveLiquid_drain_it()
    {
        var pump = new PumpInterface(4000, 4000);
        var statuses = new List<PumpStatus>();
        using var watch = pump.Status.Subscribe(status => { lock (statuses) statuses.Add(status); }); // as the view models do
        pump.FlowRates = new PumpFlowRates { FillFlowRate = 60000, DrainFlowRate = 60000 }; // 1 μL/ms: each move is seen under way

        await pump.Status.FirstAsync(status => status == PumpStatus.Ready).Timeout(Limit); // the status bar offers Calibrate
        await pump.Calibrate().LastAsync().Timeout(Limit);
        Assert.Equal(5800, await pump.Position.FirstAsync().Timeout(Limit));

        var progress = await pump.MovePump(3000).ToList().Timeout(Limit);
        Assert.Equal(1.0, progress[^1], 3);
        Assert.Equal(3000, await pump.Position.FirstAsync().Timeout(Limit));

        // the continuous view's job: pump 1000 μL out, then refill to where it was
        var pumped = await pump.MoveLiquid(1000).ToList().Timeout(Limit);
        Assert.Equal((1000, 1.0), pumped[^1]);
        Assert.Equal(3000, await pump.Position.FirstAsync().Timeout(Limit));
        await PumpControl.Tests.Core.CoreSetup.Until(() => { lock (statuses) return statuses[^1] == PumpStatus.Ready; }); // the status follows 65 ms behind
        lock (statuses)
        {
            Assert.Contains(PumpStatus.Calibrating, statuses);
            Assert.Contains(PumpStatus.Moving, statuses);
            Assert.Equal(PumpStatus.Ready, statuses[^1]);
        }
    }

    [Fact]
    public async Task ManualView_GoesToThePositionsItIsGiven()
    {
        // registered as App registers them
        var settings = new PumpSettings();
        var pump = new PumpInterface(settings.ManualDrainFlowRate, settings.ManualFillFlowRate);
        Locator.CurrentMutable.RegisterConstant<IPumpSettings>(settings);
        Locator.CurrentMutable.RegisterConstant<IPumpInterface>(pump);
        var manual = new ManualViewModel(Observable.Return(false)) { FillFlowRate = 60000, DrainFlowRate = 60000 };

        foreach (int target in new[] { 2500, 1000 })
        {
            manual.MovePosition = target;
            await manual.GoCommand.CanExecute.FirstAsync(canGo => canGo).Timeout(Limit);
            await manual.GoCommand.Execute(null).LastOrDefaultAsync().Timeout(Limit);
            Assert.Equal(target, await pump.Position.FirstAsync().Timeout(Limit));
        }
        Assert.Equal(60000, settings.ManualFillFlowRate);
    }
}
