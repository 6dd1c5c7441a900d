/*
 * Covers how a pump's Device turns link values into DAS channel data, and what the first
 * settings-loaded callback changes on the unit and on the pump set. It also covers how channel
 * alarms switch on and off and add or remove diagnostic messages. Each test builds a fresh
 * MultiPumpControl through CoreSetup and writes DeviceData values directly in place of a running
 * link.
 */
using PumpControl;
using PumpControl.Models;
using Xunit;

namespace PumpControl.Tests.Core
{
    [Collection("Core")]
    public class DeviceTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();

        public void Dispose() => setup.Dispose();

        [Fact]
        public void Device_DasChannelsData_FollowsTheLinkValuesOnlyWhileConnected()
        {
            var mpc = setup.Start();
            var pump = mpc.Devices[0];
            pump.DeviceData.EngineSpeed.Value = 1500;
            pump.DeviceData.EngineLoad.Value = float.NaN;

            // While not connected, every DAS value is 0 even though EngineSpeed holds 1500.
            Assert.All(pump.GetDasChannelsData(), v => Assert.Equal(0, v));
            pump.DeviceData.Connected = true;
            // Once connected, the speed passes through and the NaN load is reported as 0.
            float[] data = pump.GetDasChannelsData();
            Assert.Equal(1500, data[0]);
            Assert.Equal(0, data[1]);
        }

        [Fact]
        public void SettingsLoaded_FirstTime_RaisesEventAndSetsManualWhenNoAutorate()
        {
            var mpc = setup.Start();
            var pump = mpc.Devices[0];
            int loaded = 0;
            pump.DeviceSettingsLoaded += _ => loaded++;
            pump.DeviceData.WorkMode = DeviceData.WorkModes.Autorate;

            // Called twice, but the event fires once, so only the first load counts. That first
            // load moves a unit in Autorate to Manual and makes it the pump set's
            // FirstLoadedSettingsDeviceData.
            pump.DeviceComm.OnDeviceCommSettingsLoaded();
            pump.DeviceComm.OnDeviceCommSettingsLoaded();

            Assert.Equal(1, loaded);
            Assert.True(pump.DeviceData.DeviceSettingsLoaded);
            Assert.Equal(DeviceData.WorkModes.Manual, pump.DeviceData.WorkMode);
            Assert.Same(pump.DeviceData, mpc.MultiPumpData.FirstLoadedSettingsDeviceData);
        }

        [Fact]
        public void Alarm_SwitchesOnAboveMaxAndOffBelowTheHysteresis()
        {
            var mpc = setup.Start(s =>
            {
                s.AlarmsSettings.EngineCoolantTemperature.MaxAlarmEnabled = true;
                s.AlarmsSettings.EngineCoolantTemperature.MinAlarmSetpoint = 0;
                s.AlarmsSettings.EngineCoolantTemperature.MaxAlarmSetpoint = 100;
            });
            var pump = CoreSetup.Connected(mpc, 0);
            var channel = pump.DeviceData.EngineCoolantTemperature;
            string code = mpc.Settings.AlarmsSettings.EngineCoolantTemperature.MaxAlarmErrorCode;

            channel.Value = 99.5f; // rises into the band: stays off
            Assert.False(channel.MaxAlarmActive);
            // With max setpoint 100, a value above 100 switches the alarm on. This adds the
            // max-alarm code to MPCDiagMessages and flags a new message.
            channel.Value = 101;
            Assert.True(channel.MaxAlarmActive);
            Assert.Contains(pump.DeviceData.MPCDiagMessages, m => m.ID == code);
            Assert.True(pump.DeviceData.MPCDiagMessagesNewMessage);

            channel.Value = 99.5f; // inside the 1 % band: stays on
            Assert.True(channel.MaxAlarmActive);
            // 98 is below the band, so the alarm goes off and its message is removed.
            channel.Value = 98;
            Assert.False(channel.MaxAlarmActive);
            Assert.DoesNotContain(pump.DeviceData.MPCDiagMessages, m => m.ID == code);
        }

        [Fact]
        public void Alarm_MinOfOilPressure_WaitsForTheRunningEngine()
        {
            var mpc = setup.Start(s =>
            {
                s.AlarmsSettings.EngineOilPressure.MinAlarmEnabled = true;
                s.AlarmsSettings.EngineOilPressure.MinAlarmSetpoint = 20;
            });
            var pump = CoreSetup.Connected(mpc, 0);
            var channel = pump.DeviceData.EngineOilPressure;

            // Below the setpoint of 20 while the engine is stopped, so no alarm.
            channel.Value = 5;
            Assert.False(channel.MinAlarmActive);

            pump.DeviceData.EngineIsRunning = true;
            // The engine is now running with a start time one minute in the past. The next low
            // value then raises the alarm along with its diagnostic message.
            pump.DeviceData.EngineStartedTimeStamp = DateTime.Now.AddMinutes(-1);
            channel.Value = 4;
            Assert.True(channel.MinAlarmActive);
            Assert.Contains(pump.DeviceData.MPCDiagMessages, m => m.ID == mpc.Settings.AlarmsSettings.EngineOilPressure.MinAlarmErrorCode);
        }

        [Fact]
        public void Alarm_TroubleCodes_ExistForEveryAlarmOfTheProgram()
        {
            // Every alarm in a default AlarmsSettings list must carry a min, a max and a timeout
            // code, since alarms post messages under these codes.
            foreach (var alarm in new AlarmsSettings().List)
            {
                Assert.False(string.IsNullOrEmpty(alarm.MinAlarmErrorCode));
                Assert.False(string.IsNullOrEmpty(alarm.MaxAlarmErrorCode));
                Assert.False(string.IsNullOrEmpty(alarm.TimeoutAlarmErrorCode));
            }
        }
    }
}
