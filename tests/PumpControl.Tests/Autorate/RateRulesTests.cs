/*
 * Tests the rules beneath the group split. RatePointGenerator builds the rate points a pump can
 * run at for its share, RateSequenceGenerator picks one point per pump for the best total,
 * ControlOrder sets the order the pumps are handled in, and DistributeRate divides a rate into
 * shares. Pumps builds autorate pumps with a fixed rate step, rate range and gear limit. Memory
 * wraps those pumps in a LocalMemory for group "A", which is the form the sequence, order and
 * share code reads.
 */
using PumpControl;
using PumpControl.Autorate;
using PumpControl.Models;
using PumpControl.Tests.Core;
using Xunit;
using static PumpControl.Tests.Autorate.AutoratePumps;

namespace PumpControl.Tests.Autorate
{
    /// <summary>
    /// The rule set the group split rests on: rate points per pump, the best mix of them, and the
    /// order the pumps are controlled in.
    /// </summary>
    [Collection("Core")]
    public class RateRulesTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();

        public void Dispose() => setup.Dispose();

        /// <summary>
        /// Every pump gets a rate step of 0.01, a range of 0.3 to 3.4 m3/min and a gear limit of 7,
        /// so the ranges and counts asserted below rest on these values.
        /// </summary>
        private Device[] Pumps(int count)
        {
            var mpc = setup.Start(null, Enumerable.Repeat("A", count).ToArray());
            return mpc.Devices.Take(count).Select(d =>
            {
                InAutorate(d);
                d.DeviceData.RateBaseStep = 0.01;
                d.DeviceData.PumpRateMinAdjusted_m3min = 0.3;
                d.DeviceData.PumpRateMax_m3min = 3.4;
                d.DeviceData.GearControlMaxBoth = 7;
                return d;
            }).ToArray();
        }

        private LocalMemory Memory(Device[] pumps)
        {
            // Adds one PumpParameters per pump, each with default AutorateSettings, in the order
            // the array gives.
            var localMemory = new LocalMemory("A");
            foreach (var pump in pumps)
                localMemory.PumpsParameters.Add(new PumpParameters(new AutorateSettings()) { Device = pump });
            return localMemory;
        }

        /// <summary>
        /// Only the rate and the quality differ between points built here; every other field is the
        /// same, so the combination tests turn on those two alone.
        /// </summary>
        private static RatePoint Point(double rate, double quality = 50) => new RatePoint(rate, 1, 1000, 1, quality, 0);

        /// <summary>
        /// With 3 pumps, the first (number 0) may get 6 points and the last (number 2) gets 12,
        /// with gray points allowed. With 10 pumps, the first gets 1 point and pumps 4 and 8 get 4
        /// each, with no gray.
        /// </summary>
        [Theory]
        [InlineData(2, 3, 12, true)]
        [InlineData(0, 3, 6, false)]
        [InlineData(0, 10, 1, false)]
        [InlineData(4, 10, 4, false)]
        [InlineData(8, 10, 4, false)]
        public void GetMaxNumberOfPointsToGenerate_LastPumpGetsMostAndGray(int pumpNumber, int numberOfPumps, int points, bool gray)
        {
            Assert.Equal(points, RatePointGenerator.GetMaxNumberOfPointsToGenerate(pumpNumber, numberOfPumps, out bool allowGray));
            Assert.Equal(gray, allowGray);
        }

        [Fact]
        public void GetRatePoints_Drive_GreenPointsNearTheShareOnly()
        {
            var pump = Pumps(1)[0];

            // Without gray, 1 to 4 points come back, all in zone 1. With gray allowed and 12
            // points asked for, all 12 fall within 0.318 of 2.5 and include some in zone 2.
            var points = RatePointGenerator.GetRatePoints(pump, 2.5, 6, false, false, ComparisonMode.GreaterOrEqual, false);
            var grayToo = RatePointGenerator.GetRatePoints(pump, 2.5, 12, true, false, ComparisonMode.GreaterOrEqual, false);

            Assert.NotEmpty(points);
            Assert.InRange(points.Count, 1, 4);
            Assert.All(points, p => Assert.Equal(1, p.Zone));
            Assert.All(grayToo, p => Assert.InRange(p.Rate, 2.5 - 0.318, 2.5 + 0.318));
            Assert.Equal(12, grayToo.Count);
            Assert.Contains(grayToo, p => p.Zone == 2);

            // With the fifth argument true as well, the list must still hold no duplicate points.
            var allZones = RatePointGenerator.GetRatePoints(pump, 2.3, 12, true, true, ComparisonMode.GreaterOrEqual, false);
            Assert.Equal(allZones.Count, allZones.Distinct().Count());
        }

        [Fact]
        public void GetRatePoints_NoRate_GivesTheNeutralPoint()
        {
            // A share of 0.0001 gives a single point with rate, gear and speed all 0.
            var point = Assert.Single(RatePointGenerator.GetRatePoints(Pumps(1)[0], 0.0001, 6, false, false, ComparisonMode.GreaterOrEqual, false));

            Assert.Equal((0, 0, 0), (point.Rate, point.Gear, point.Speed));
        }

        [Fact]
        public void GetRatePoints_KeepCurrentGear_NoShiftAgainstTheChange()
        {
            var pump = Pumps(1)[0];
            // With current gear 6 and the last argument true, GreaterOrEqual yields only gear 6 or
            // higher and LowerOrEqual only gear 6 or lower.
            pump.DeviceData.GearControl = 6;

            var faster = RatePointGenerator.GetRatePoints(pump, 2.5, 12, true, false, ComparisonMode.GreaterOrEqual, true);
            var slower = RatePointGenerator.GetRatePoints(pump, 2.5, 12, true, false, ComparisonMode.LowerOrEqual, true);

            Assert.NotEmpty(faster);
            Assert.NotEmpty(slower);
            Assert.All(faster, p => Assert.True(p.Gear >= 6));
            Assert.All(slower, p => Assert.True(p.Gear <= 6));
        }

        [Theory]
        [InlineData(ComparisonMode.LowerOrEqual, 2.2)]
        [InlineData(ComparisonMode.GreaterOrEqual, 2.5)]
        public void GetBestCombination_ClosestTotalOnTheSideOfTheMode(ComparisonMode mode, double expectedTotal)
        {
            var pumps = Pumps(2);
            // The possible totals are 2.0, 2.2, 2.5 and 2.7. For a target of 2.4, LowerOrEqual
            // picks 2.2 (1.2 + 1.0) as the closest at or below, and GreaterOrEqual picks 2.5 (1.0
            // + 1.5) as the closest at or above.
            pumps[0].Autorate.RatePoints = new List<RatePoint> { Point(1.0), Point(1.2) };
            pumps[1].Autorate.RatePoints = new List<RatePoint> { Point(1.0), Point(1.5) };

            var sequence = RateSequenceGenerator.GetBestCombination(Memory(pumps), 2.4, mode);

            Assert.Equal(expectedTotal, sequence.TotalRate, 6);
            Assert.Equal(2, sequence.RatePoints.Count);
        }

        [Fact]
        public void GetBestCombination_EqualTotals_HigherQualityWins()
        {
            var pumps = Pumps(2);
            // Two mixes reach 2.5: 1.0 + 1.5 at quality 50 each, and 1.5 + 1.0 at quality 90 each.
            // The higher-quality mix wins, so pump 0 gets 1.5 and pump 1 gets 1.0.
            pumps[0].Autorate.RatePoints = new List<RatePoint> { Point(1.0, 50), Point(1.5, 90) };
            pumps[1].Autorate.RatePoints = new List<RatePoint> { Point(1.5, 50), Point(1.0, 90) };

            var sequence = RateSequenceGenerator.GetBestCombination(Memory(pumps), 2.5, ComparisonMode.GreaterOrEqual);

            Assert.Equal(new[] { 1.5, 1.0 }, sequence.RatePoints.Select(p => p.Rate));
        }

        [Fact]
        public void GetBestCombination_NoMix_GivesNull()
        {
            var pumps = Pumps(2);
            pumps[0].Autorate.RatePoints = new List<RatePoint> { Point(1.0) };
            pumps[1].Autorate.RatePoints = new List<RatePoint>();

            // A pump with no points leaves no mix at all. Once each pump has a single 1.0 point,
            // the only total is 2.0, which is above 1.5, so LowerOrEqual also finds nothing.
            Assert.Null(RateSequenceGenerator.GetBestCombination(Memory(pumps), 1.0, ComparisonMode.GreaterOrEqual));
            pumps[1].Autorate.RatePoints = new List<RatePoint> { Point(1.0) };
            Assert.Null(RateSequenceGenerator.GetBestCombination(Memory(pumps), 1.5, ComparisonMode.LowerOrEqual));
        }

        [Fact]
        public void SetAndSortByControlIndexes_HiLow_AlternatesFromBothEnds()
        {
            // The pumps are passed in reverse device order, so the asserted orders come from the
            // sorting alone. HiLow alternates from the lowest and highest device index; Sequential
            // goes in index order and sets each ControlIndex to match.
            var localMemory = Memory(Pumps(6).Reverse().ToArray());

            ControlOrder.SetAndSortByControlIndexes(localMemory, 6, ControlOrder.OrderModes.HiLow);
            var hiLow = localMemory.PumpsParameters.Select(p => p.Device.DeviceSettings.DeviceIndex).ToArray();
            ControlOrder.SetAndSortByControlIndexes(localMemory, 6, ControlOrder.OrderModes.Sequential);

            Assert.Equal(new[] { 0, 5, 1, 4, 2, 3 }, hiLow);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, localMemory.PumpsParameters.Select(p => p.Device.DeviceSettings.DeviceIndex));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, localMemory.PumpsParameters.Select(p => p.ControlIndex));
        }

        [Fact]
        public void TryGetSequence_ShareOverAPumpsMaximum_IsCappedAndTheRestShared()
        {
            var pumps = Pumps(2);
            pumps[0].DeviceData.PumpRateMax_m3min = 1.0;
            pumps[0].DeviceData.ShiftingSchedule = DeviceData.ShiftingSchedules.Sport;
            pumps[1].DeviceData.ShiftingSchedule = DeviceData.ShiftingSchedules.Sport;

            // Pump 0's maximum of 1.0 caps its share, and the remaining 2.0 of the 3.0 goes to
            // pump 1.
            var shares = DistributeRate.TryGetSequence(Memory(pumps), 3.0);

            Assert.Equal(1.0, shares[0], 6);
            Assert.Equal(2.0, shares[1], 6);
        }
    }
}
