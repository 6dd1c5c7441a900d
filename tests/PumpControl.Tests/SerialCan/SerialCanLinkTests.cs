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

}
