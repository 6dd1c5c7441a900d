/*
 * Tests MultiPumpControl, which owns all pump units and the data combined from them. The tests
 * cover starting and stopping links against two Modbus pump simulators, and where the settings
 * file lives and how save-as writes another. They also cover the licence check against a refusing
 * server, group rates and pressures summed from the units, confirming diagnostic messages, and how
 * a Lime unit reports a server that cannot start.
 */
using PumpControl;
using PumpControl.Models;
using Xunit;

namespace PumpControl.Tests.Core
{
    [Collection("Core")]
    public class MultiPumpControlTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();

        public void Dispose() => setup.Dispose();

        [Fact]
        public async Task StartAndStop_TwoPumpsOnTheModbusSimulator()
        {
            // Two simulated pumps listen on their own ports, and the settings point units 0 and 1
            // at them.
            using var pump1 = new ModbusPumpController.PumpController();
            using var pump2 = new ModbusPumpController.PumpController();
            pump1.Start();
            pump2.Start();
            var mpc = setup.Start(s =>
            {
                s.DeviceSettings[0].Port = pump1.Port;
                s.DeviceSettings[1].Port = pump2.Port;
            }, "A", "B");

            mpc.Start();
            // ClientCount on each simulator shows that Start connected both units.
            await CoreSetup.Until(() => pump1.ClientCount > 0 && pump2.ClientCount > 0);
            Assert.Equal(2, mpc.ActiveDevices.Length);

            mpc.Stop();
            Assert.False(mpc.IsStarted);
            // After Stop returns, the disconnects are awaited, since the simulators may notice
            // them later.
            await CoreSetup.Until(() => pump1.ClientCount == 0 && pump2.ClientCount == 0);
        }

        [Fact]
        public void Settings_DefaultFileInTheDataFolder_AndSaveAsWritesTheOtherFile()
        {
            // A null path selects default.json in the default settings folder and creates it.
            var mpc = new MultiPumpControl(null);
            string defaultFile = Path.Combine(mpc.GetDefaultSettingsFolder(), "default.json");
            Assert.Equal(defaultFile, mpc.GetSettingsFilepath());
            Assert.True(File.Exists(defaultFile));

            mpc.AlternativeSettingsFilepath = Path.Combine(mpc.GetDefaultSettingsFolder(), "job2.json");
            mpc.Settings.ShowDataTestWindow = true;
            mpc.SaveSettings();

            // The alternative file holds the saved flag, while a fresh null-path control finds it
            // unset, so SaveSettings wrote only the alternative file.
            Assert.True(new MultiPumpControl(mpc.AlternativeSettingsFilepath).Settings.ShowDataTestWindow);
            Assert.False(new MultiPumpControl(null).Settings.ShowDataTestWindow);
        }

        [Fact]
        public async Task License_CheckWithTheRefusingServer_EndsUnlicensedWithItsStatusShown()
        {
            await using var server = await LicenseServer.RefusingLicenseServer.StartAsync();
            // The licence server address is read from this environment variable. The old value is
            // restored in finally so later tests see it unchanged.
            string previous = Environment.GetEnvironmentVariable(DMSHelper.DMSLibrary.ServerSetting);
            Environment.SetEnvironmentVariable(DMSHelper.DMSLibrary.ServerSetting, server.Address);
            try
            {
                var appSettings = ApplicationSettings.Read();
                // A licence ID is stored so that ExecuteLicense has a licence to check.
                appSettings.LicenseID = "MPC-1";
                ApplicationSettings.Write(appSettings);

                var mpc = setup.Start();
                mpc.ExecuteLicense();

                // The refused check leaves no licence loaded and no module valid. The status,
                // which is not OK, appears in the licence diagnostic message, and no licence file
                // is written.
                Assert.False(mpc.License.IsLoaded);
                Assert.False(mpc.License.AutorateIsValid);
                Assert.False(mpc.License.CloudExportIsValid);
                Assert.NotEqual("OK", mpc.License.Status);
                var message = Assert.Single(mpc.DiagnosticMessages.GetMessages("en"), m => m.ID == MultiPumpControl.LICENSE_MESSAGE_ID);
                Assert.Contains(mpc.License.Status, message.Text);
                Assert.False(File.Exists(Path.Combine(mpc.MPCDataFolder, MultiPumpControl.LICENSE_FILENAME)));
            }
            finally
            {
                Environment.SetEnvironmentVariable(DMSHelper.DMSLibrary.ServerSetting, previous);
            }
        }

        [Fact]
        public void CombinedRate_OfAGroupIsTheSumOfItsPumps()
        {
            // Groups A, A, B with rates 1.5 and 2.25 in A (3.75) and 4 in B.
            var mpc = setup.Start(null, "A", "A", "B");
            float[] rates = { 1.5f, 2.25f, 4f };
            for (int i = 0; i < 3; i++)
            {
                var pump = CoreSetup.Connected(mpc, i);
                pump.DeviceData.PumpRate.Value = rates[i];
                pump.DeviceData.PumpDischargePressure.Value = 1000 * (i + 1);
            }

            Assert.Equal(3.75, mpc.GetCombinedRate_m3min("A"), 6);
            Assert.Equal(4, mpc.GetCombinedRate_m3min("B"), 6);
            // "ABCD" takes every group (7.75), while "-" matches none and gives 0.
            Assert.Equal(7.75, mpc.GetCombinedRate_m3min("ABCD"), 6);
            Assert.Equal(0, mpc.GetCombinedRate_m3min("-"));

            // GetCombinedData refreshes MultiPumpData. Pressures 1000, 2000 and 3000 give a max of
            // 3000 and an average of 1500 for group A, and entry 6 of the returned array is the
            // group A rate.
            float[] data = mpc.GetCombinedData();
            Assert.Equal(7.75f, mpc.MultiPumpData.CombinedPumpRate.Value, 4);
            Assert.Equal(3.75f, mpc.MultiPumpData.CombinedPumpRateA.Value, 4);
            Assert.Equal(4f, mpc.MultiPumpData.CombinedPumpRateB.Value, 4);
            Assert.Equal(3000f, mpc.MultiPumpData.PressureMax.Value);
            Assert.Equal(1500f, mpc.MultiPumpData.PressureAverageA.Value);
            Assert.Equal(mpc.MultiPumpData.CombinedPumpRateA.Value, data[6]);
        }

        [Fact]
        public void CombinedRateSetpoint_FollowsThePumpSetpoints()
        {
            var mpc = setup.Start(null, "A", "A");
            mpc.Devices[0].DeviceData.PumpRateSetpoint_m3min = 1;
            mpc.Devices[1].DeviceData.PumpRateSetpoint_m3min = 2;

            // The combined setpoints are updated by this call. Group A gives 1 + 2 = 3, and group
            // B has no pumps, so 0.
            mpc.CalculateCombinedRateSetpointData();

            Assert.Equal(3, mpc.GetCombinedRateSetpoint_m3min("A"), 6);
            Assert.Equal(0, mpc.GetCombinedRateSetpoint_m3min("B"), 6);
        }

        [Fact]
        public async Task Messages_ConfirmedStayListedWhileTheyHold_AndReachAPumpOutOfRemoteMode()
        {
            // The unit starts outside remote mode, so it never gains control. Its engine DM1
            // message still arrives.
            using var lite = new Modbus.ModbusSetup("impact-lite.txt", prepare: c =>
            {
                c.SetHolding(1, "0");                       // interface mode 0: not in remote mode
                c.SetHolding(420, "190", "0", "259", "0");  // engine DM1: SPN 190
            });
            var data = lite.Device.DeviceData;
            lite.Device.Start();
            await CoreSetup.Until(() => data.EngineDM1MessagesNewOrChanged);
            Assert.False(data.CanControl);

            // Confirming clears the new-or-changed flag, but the message stays listed while the
            // pump still reports it.
            lite.Mpc.ConfirmDiagMessages();

            Assert.False(data.EngineDM1MessagesNewOrChanged);
            Assert.Single(data.EngineDM1Messages);
            // With no licence loaded, the control lists a licence message whose text begins
            // "Unlicensed: ".
            Assert.Contains(lite.Mpc.DiagMessages, m => m.ID == MultiPumpControl.LICENSE_MESSAGE_ID && m.Text.StartsWith("Unlicensed: "));
        }

        [Fact]
        public async Task LimeUnitServerThatCannotStart_IsReportedOnItsUnits()
        {
            var appSettings = ApplicationSettings.Read();
            // 70000 is beyond the TCP port range, so the Lime server cannot listen there.
            appSettings.LimeServerPort = 70000;
            ApplicationSettings.Write(appSettings);
            setup.WriteSettings(DeviceSettings.CommTypes.LimeMqtt, "A");
            var mpc = new MultiPumpControl(setup.SettingsFile);
            var pump = mpc.Devices[0];
            mpc.Start();
            try
            {
                // The test waits up to 15 s for ConnectingFailed. The error must name the port and
                // also appear among the control's diagnostic messages.
                await CoreSetup.Until(() => pump.DeviceData.ConnectingFailed, 15);
                Assert.False(pump.DeviceData.Connected);
                Assert.Contains(":70000", pump.DeviceData.ErrorMessage);
                Assert.Contains(mpc.DiagnosticMessages.GetMessages("en"), m => m.Text == pump.DeviceData.ErrorMessage);
            }
            finally
            {
                // In finally so that the started control is stopped even when an assertion fails.
                mpc.Stop();
            }
        }

        [Fact]
        public void UnitMessages_GoneToZero_ClearTheNewMessageFlags()
        {
            var mpc = setup.Start();
            var pump = CoreSetup.Connected(mpc, 0);
            var message = new DiagMessageModel("Pump 1", "", "", "600:1", DateTime.Now, "Low oil", DiagMessageModel.MessageSources.Engine, DiagMessageModel.MessageType.Error);

            // One engine message counts as one diagnostic message.
            pump.DeviceData.EngineDiagMessages = new List<DiagMessageModel> { message };
            pump.DeviceData.EngineDiagMessagesNewMessage = true;
            Assert.Equal(1, pump.DeviceData.DiagnosticMessagesCount);

            // Replacing the list with an empty one drops the count to 0 and clears the new-message
            // flag set before.
            pump.DeviceData.EngineDiagMessages = new List<DiagMessageModel>();
            Assert.Equal(0, pump.DeviceData.DiagnosticMessagesCount);
            Assert.False(pump.DeviceData.EngineDiagMessagesNewMessage);
        }
    }
}
