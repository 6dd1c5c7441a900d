using System.Collections.Concurrent;
using PumpControl.Models;
using rollcan;
using static PumpControl.Models.DeviceSettings.CommTypes;
using Xunit;

namespace PumpControl.Tests.SerialCan;

// Drives MultiPumpControl as the main window does, with pumps on the serial and CAN links, and the
// Rolligon pump search as the Search Rolligon pumps window calls it.
[Collection("Core")]
public class SerialCanLinkTests : IDisposable
{
    private readonly PumpControl.Tests.Core.CoreSetup setup = new PumpControl.Tests.Core.CoreSetup();

    public void Dispose() => setup.Dispose();

    private MultiPumpControl StartProgram(params DeviceSettings.CommTypes[] commTypes)
    {
        var mpc = setup.Start(settings =>
        {
            for (int i = 0; i < commTypes.Length; i++)
                settings.DeviceSettings[i].CommType = commTypes[i];
        }, commTypes.Select(_ => "A").ToArray());
        mpc.Start();
        return mpc;
    }

    [Fact]
    public void PumpsOnSerialAndCanLinksShowNotConnectedWithTheirMessage()
    {
        var types = new[] { BJSerial, BJSerialMetric, SAndSSerial, SAndSSerialMetric, RolligonCAN, ConceptControlsCAN };
        var mpc = StartProgram(types);

        Assert.True(mpc.IsStarted);
        for (int i = 0; i < types.Length; i++)
        {
            var data = mpc.Devices[i].DeviceData;
            Assert.False(data.Connected);
            Assert.True(data.ConnectingFailed);
            Assert.Contains($"The {types[i]} link is not available: pump is not connected.", data.ErrorMessage);
        }
        // A Rolligon CAN pump among the active ones starts the CAN adapters with the program.
        Assert.All(mpc.handleCANs, h => Assert.True(h.IsStarted));

        mpc.Stop();

        Assert.False(mpc.IsStarted);
        Assert.All(mpc.handleCANs, h => Assert.False(h.IsStarted));
        Assert.DoesNotContain(mpc.Devices, d => d.DeviceData.Connected);
    }

    [Fact]
    public void SearchRolligonPumpsStartsTheAdaptersListsTheUnitsOnTheBusAndStopsThem()
    {
        var mpc = StartProgram(BJSerial);
        CanBus.Default.AddUnit("R0001");
        CanBus.Default.AddUnit("R0002");
        try
        {
            // With no Rolligon CAN pump the program leaves the adapters stopped.
            var canWasStarted = mpc.handleCANs.Select(h => h.IsStarted).ToList();
            Assert.NotEmpty(canWasStarted);
            Assert.DoesNotContain(true, canWasStarted);

            // The window: start the stopped adapters, search on each, stop what it started.
            foreach (var handleCAN in mpc.handleCANs)
                if (!handleCAN.IsStarted) handleCAN.Start();
            var found = new BlockingCollection<string>();
            var searches = mpc.handleCANs.Select(h => new RolligonSearchUnits(h)).ToList();
            foreach (var rs in searches)
            {
                rs.NewUnitFound += (handleCAN, unitID) => found.Add(unitID);
                rs.Start();
            }
            var units = new List<string>();
            while (units.Count < 2 && found.TryTake(out string unitID, TimeSpan.FromSeconds(5)))
                units.Add(unitID);
            for (int i = 0; i < mpc.handleCANs.Count; i++)
                if (!canWasStarted[i]) mpc.handleCANs[i].Stop();
            foreach (var rs in searches)
                rs.Stop();

            Assert.Equal(new[] { "R0001", "R0002" }, units.Order());
            Assert.All(mpc.handleCANs, h => Assert.False(h.IsStarted));
        }
        finally
        {
            CanBus.Default.RemoveUnit("R0001");
            CanBus.Default.RemoveUnit("R0002");
            mpc.Stop();
        }
    }

}
