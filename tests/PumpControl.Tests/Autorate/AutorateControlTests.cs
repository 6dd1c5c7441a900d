/*
 * Tests AutorateControl's group rate split on pumps prepared by AutoratePumps.InAutorate. Each
 * test starts a MultiPumpControl through CoreSetup with pumps in named groups, asks for a rate for
 * group "A", and checks the rate, gear and engine speed setpoints each pump ends up with.
 * RateFromGearAndSpeed recomputes a pump's rate from its chosen gear and speed, so a test can
 * confirm that the rate setpoint and the gear and speed agree. The "Core" collection keeps these
 * tests from running in parallel with the other tests that use CoreSetup.
 */
using PumpControl;
using PumpControl.Autorate;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Tests.Autorate.AutoratePumps;

namespace PumpControl.Tests.Autorate
{
    /// <summary>
    /// The group rate jobs from AutorateControl on, as the group bar calls it once the licence
    /// check has let autorate mode through.
    /// </summary>
    [Collection("Core")]
    public class AutorateControlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test and calls Dispose after it, so
        /// every test gets its own CoreSetup.
        /// </summary>
        private readonly CoreSetup setup = new CoreSetup();

        public void Dispose() => setup.Dispose();

        /// <summary>
        /// Starts the given number of pumps in group "A", then one pump for each name in
        /// otherGroups, and puts every one of them in autorate. For example, GroupA(3, "B") gives
        /// devices 0 to 2 in A and device 3 in B, with the A pumps first in the returned array.
        /// </summary>
        private (MultiPumpControl, Device[]) GroupA(int pumps, params string[] otherGroups)
        {
            var mpc = setup.Start(null, Enumerable.Repeat("A", pumps).Concat(otherGroups).ToArray());
            return (mpc, mpc.Devices.Take(pumps + otherGroups.Length).Select(d => InAutorate(d)).ToArray());
        }

        [Fact]
        public void RecalculateRateSetpoints_SplitsTheGroupRate_EachPumpGetsGearAndSpeedForItsShare()
        {
            // Pump 3 sits in group B but is also in autorate, so the test can show that splitting
            // group A leaves other groups alone.
            var (mpc, pumps) = GroupA(3, "B");

            mpc.AutorateControl.RecalculateRateSetpoints("A", 5.0, ComparisonMode.GreaterOrEqual, true);

            double total = pumps.Take(3).Sum(p => p.DeviceData.PumpRateSetpoint_m3min);
            // GreaterOrEqual lets the total land at or just above the target; here that means
            // within 0.5% over 5.0.
            Assert.InRange(total, 5.0, 5.0 * 1.005);
            Assert.All(pumps.Take(3), p =>
            {
                // Gear lies between the first and seventh of the seven gears, and speed between
                // LILL 700 and RSUL 2100 rpm.
                Assert.InRange(p.DeviceData.GearControlAutorateSetpoint, 1, 7);
                Assert.InRange(p.DeviceData.EngineSpeedAutorateSetpoint, 700, 2100);
                Assert.Equal(p.DeviceData.PumpRateSetpoint_m3min, RateFromGearAndSpeed(p), 2);
            });
            // The controller's combined setpoint for A must equal the sum of the three pump
            // setpoints.
            Assert.Equal(total, mpc.GetCombinedRateSetpoint_m3min("A"), 6);
            Assert.Equal(0, pumps[3].DeviceData.PumpRateSetpoint_m3min);
            Assert.Equal(0, pumps[3].DeviceData.GearControlAutorateSetpoint);
        }

        [Fact]
        public async Task HoldAllPumps_KeepsGearAndSpeedUntilReleased()
        {
            var (mpc, pumps) = GroupA(2);
            mpc.AutorateControl.RecalculateRateSetpoints("A", 3.0, ComparisonMode.GreaterOrEqual, true);
            var before = pumps.Select(p => (p.DeviceData.GearControlAutorateSetpoint, p.DeviceData.EngineSpeedAutorateSetpoint)).ToArray();

            mpc.AutorateControl.HoldAllPumps("A");
            mpc.AutorateControl.RecalculateRateSetpoints("A", 5.5, ComparisonMode.GreaterOrEqual, true);

            // With gear and speed held, the rate is still recalculated; the test allows a 5% band
            // here, wider than the 0.5% of an unheld split.
            Assert.InRange(pumps.Sum(p => p.DeviceData.PumpRateSetpoint_m3min), 5.5, 5.5 * 1.05);
            Assert.Equal(before, pumps.Select(p => (p.DeviceData.GearControlAutorateSetpoint, p.DeviceData.EngineSpeedAutorateSetpoint)));

            // Clearing HoldAutorate and calling StartOrStop lets gear and speed catch up. The loop
            // polls every 100 ms, up to 50 times (about 5 s), until each pump's recomputed rate is
            // within 0.01 of its setpoint.
            foreach (var pump in pumps) pump.DeviceData.HoldAutorate = false;
            mpc.AutorateControl.StartOrStop();
            try
            {
                for (int i = 0; i < 50 && pumps.Any(p => Math.Abs(RateFromGearAndSpeed(p) - p.DeviceData.PumpRateSetpoint_m3min) > 0.01); i++)
                    await Task.Delay(100);
                Assert.All(pumps, p => Assert.Equal(p.DeviceData.PumpRateSetpoint_m3min, RateFromGearAndSpeed(p), 2));
            }
            finally
            {
                // Runs in finally so the pumps go back to manual, and StartOrStop is called again,
                // even when an assertion fails.
                foreach (var pump in pumps) pump.DeviceData.WorkMode = PumpControl.Models.DeviceData.WorkModes.Manual;
                mpc.AutorateControl.StartOrStop();
            }
        }

        [Fact]
        public void IsTargetRateSetpointReached_GreenWhileSetpointIsWithinOnePercentOfFeedback()
        {
            var (_, pumps) = GroupA(1);
            var data = pumps[0].DeviceData;
            data.PumpRateSetpoint_m3min = 2.0;

            // The tolerance follows the feedback value. At 1.99 the gap is 0.01, under 1% of 1.99
            // (0.0199), so it counts as reached. At 1.98 the gap of 0.02 exceeds 0.0198, and at
            // 2.03 the gap of 0.03 exceeds 0.0203, so neither counts.
            data.PumpRate.Value = 1.99f;
            Assert.True(pumps[0].Autorate.IsTargetRateSetpointReached);
            data.PumpRate.Value = 1.98f;
            Assert.False(pumps[0].Autorate.IsTargetRateSetpointReached);
            data.PumpRate.Value = 2.03f;
            Assert.False(pumps[0].Autorate.IsTargetRateSetpointReached);
            // A zero setpoint with zero feedback also counts as reached.
            data.PumpRateSetpoint_m3min = 0;
            data.PumpRate.Value = 0;
            Assert.True(pumps[0].Autorate.IsTargetRateSetpointReached);
        }

        [Fact]
        public void RecalculateRateSetpoints_LowerOrEqual_StaysAtOrBelowTheSetpoint()
        {
            var (mpc, pumps) = GroupA(3);

            mpc.AutorateControl.RecalculateRateSetpoints("A", 5.005, ComparisonMode.LowerOrEqual, true);

            // LowerOrEqual keeps the total within 0.5% below 5.005 and never over it.
            Assert.InRange(pumps.Sum(p => p.DeviceData.PumpRateSetpoint_m3min), 5.005 * 0.995, 5.005);
        }

        [Fact]
        public void RecalculateRateSetpoints_RateUnderTheMinimum_RunsEachPumpAtItsMinimum()
        {
            var (mpc, pumps) = GroupA(3);
            foreach (var pump in pumps) pump.DeviceData.PumpRateMinAdjusted_m3min = 0.79;

            // A rate of 0.1 is under each pump's 0.79 minimum, so every pump runs at 0.79 in gear
            // 1 rather than dropping out.
            mpc.AutorateControl.RecalculateRateSetpoints("A", 0.1, ComparisonMode.GreaterOrEqual, true);

            Assert.All(pumps, p =>
            {
                Assert.Equal(0.79, p.DeviceData.PumpRateSetpoint_m3min, 2);
                Assert.Equal(1, p.DeviceData.GearControlAutorateSetpoint);
            });
        }

        [Fact]
        public void RecalculateRateSetpoints_RateOverTheMaximum_RunsEachPumpAtTheTopOfItsGreenZone()
        {
            var (mpc, pumps) = GroupA(3);

            mpc.AutorateControl.RecalculateRateSetpoints("A", 20, ComparisonMode.GreaterOrEqual, true);

            // The 2.9 to 3.0 range fits about 1800 rpm in the 1.0 top gear at about 0.00164 m3 per
            // revolution, which gives about 2.95. A request of 20 exceeds three pumps at that
            // rate, so each pump runs at it in gear 7.
            double greenMax = pumps[0].Autorate.GetGreenZoneMaxRate();
            Assert.InRange(greenMax, 2.9, 3.0);
            Assert.Equal(3 * greenMax, pumps.Sum(p => p.DeviceData.PumpRateSetpoint_m3min), 1);
            Assert.All(pumps, p => Assert.Equal(7, p.DeviceData.GearControlAutorateSetpoint));
        }

        [Fact]
        public void RecalculateRateSetpoints_PumpDroppingOut_OthersCarryTheRate()
        {
            var (mpc, pumps) = GroupA(3);
            // A pump with ZeroSetpoint gets rate 0, gear 0 and the 700 rpm LILL speed, and the
            // other two pumps carry the whole 4.0.
            pumps[1].DeviceData.ZeroSetpoint = true;

            mpc.AutorateControl.RecalculateRateSetpoints("A", 4.0, ComparisonMode.GreaterOrEqual, true);

            Assert.Equal(0, pumps[1].DeviceData.PumpRateSetpoint_m3min);
            Assert.Equal(0, pumps[1].DeviceData.GearControlAutorateSetpoint);
            Assert.Equal(700, pumps[1].DeviceData.EngineSpeedAutorateSetpoint);
            Assert.InRange(pumps[0].DeviceData.PumpRateSetpoint_m3min + pumps[2].DeviceData.PumpRateSetpoint_m3min, 4.0, 4.0 * 1.05);
        }

        [Fact]
        public void RecalculateRateSetpoints_ShareUnderAPumpsGreenZone_DropsThatPump()
        {
            var mpc = setup.Start(null, "A", "A", "A");
            // The third pump has only five gears, starting at ratio 2.2, which lifts the bottom of
            // its green zone to between 1.3 and 1.4. An even split of 3.0 gives it 1.0, below that
            // minimum, so it is dropped and the other two pumps carry the 3.0.
            var pumps = new[] { InAutorate(mpc.Devices[0]), InAutorate(mpc.Devices[1]), InAutorate(mpc.Devices[2], new[] { 2.2, 1.77, 1.58, 1.27, 1.0 }) };

            mpc.AutorateControl.RecalculateRateSetpoints("A", 3.0, ComparisonMode.GreaterOrEqual, true);

            Assert.InRange(pumps[2].Autorate.GetGreenZoneMinRate(), 1.3, 1.4);

            Assert.Equal(0, pumps[2].DeviceData.PumpRateSetpoint_m3min);
            Assert.InRange(pumps[0].DeviceData.PumpRateSetpoint_m3min + pumps[1].DeviceData.PumpRateSetpoint_m3min, 3.0, 3.0 * 1.005);
        }

        [Fact]
        public void RecalculateRateSetpoints_PumpsOutOfAutorate_AreLeftAlone()
        {
            var (mpc, pumps) = GroupA(2);
            // A pump switched to manual is skipped, so its setpoint stays 0 and pump 0 alone takes
            // the full 2.0.
            pumps[1].DeviceData.WorkMode = PumpControl.Models.DeviceData.WorkModes.Manual;

            mpc.AutorateControl.RecalculateRateSetpoints("A", 2.0, ComparisonMode.GreaterOrEqual, true);

            Assert.InRange(pumps[0].DeviceData.PumpRateSetpoint_m3min, 2.0, 2.0 * 1.005);
            Assert.Equal(0, pumps[1].DeviceData.PumpRateSetpoint_m3min);
        }
    }
}
