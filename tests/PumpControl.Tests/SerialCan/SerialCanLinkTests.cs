/*
 * Starts MultiPumpControl through CoreSetup with one pump per given comm type. It checks that a
 * CAN pump brings up every handleCANs adapter when the program starts and that Stop takes them all
 * down. A CoreSetup is created for each test and disposed after it.
 */
using PumpControl.Models;
using static PumpControl.Models.DeviceSettings.CommTypes;
using Xunit;

namespace PumpControl.Tests.SerialCan;

// Drives MultiPumpControl as the main window does, with pumps on the serial and CAN links.
[Collection("Core")]
public class SerialCanLinkTests : IDisposable
{
    private readonly PumpControl.Tests.Core.CoreSetup setup = new PumpControl.Tests.Core.CoreSetup();

    public void Dispose() => setup.Dispose();

    /// <summary>
    /// Assigns the comm types to the first device settings in order and puts every pump in group
    /// "A"; Start is called only after the settings are applied.
    /// </summary>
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
    public void RolligonCanPump_StartsTheCanAdaptersWithTheProgram_AndStopEndsThem()
    {
        var mpc = StartProgram(BJSerial, RolligonCAN);

        Assert.True(mpc.IsStarted);
        Assert.All(mpc.handleCANs, h => Assert.True(h.IsStarted));

        mpc.Stop();

        Assert.False(mpc.IsStarted);
        Assert.All(mpc.handleCANs, h => Assert.False(h.IsStarted));
    }
}
