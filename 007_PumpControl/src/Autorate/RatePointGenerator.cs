/*
 * Builds candidate pump rate points around a rate setpoint and picks a limited set of them for
 * each pump. GetMaxNumberOfPointsToGenerate decides how many points a pump may get and whether
 * zone 2 (gray) points are allowed. GetRatePoints builds a fixed window around the setpoint,
 * clamps it, and passes it to the DRIVE or SPEED selector according to the device's shifting
 * schedule. Both selectors step through the pump's rate range in RateBaseStep increments and ask
 * device.Autorate for the zone, gear control value and rpm at each rate. They then sort the kept
 * points by distance from the setpoint and take the nearest above and below before filling the
 * remaining slots.
 */
using PumpControl.Models;

namespace PumpControl.Autorate
{
    public class RatePointGenerator
    {
        /// <summary>
        /// The last pump index gets 12 points and gray points; with 8 pumps, for example, pump 7
        /// gets 12, pumps 2 to 6 get 4 and pumps 0 and 1 get 1.
        /// </summary>
        public static int GetMaxNumberOfPointsToGenerate(int pumpNumber, int numberOfPumps, out bool allowGray)
        {
            if (pumpNumber == numberOfPumps - 1)
            {
                allowGray = true;
                return 12;
            }
            else
            {
                allowGray = false;

                // 6 available points (gears) for the 1st pump
                if (numberOfPumps <= 6) return 6;

                // 1 point for the 1st pumps and 4 for the remaining (6 in total)
                return pumpNumber >= numberOfPumps - 6 ? 4 : 1;
            }
        }

        /// <summary>
        /// Drive-schedule selector. Candidates are filtered by gear limit, by zone and optionally
        /// by the current gear, and engine load is scored against HILL_rpm. The result holds at
        /// most numberOfPointsToGenerate points, nearest first within each pass, and may be empty.
        /// </summary>
        private static List<RatePoint> GetRatePointsShiftScheduleDRIVE(Device device, double rateSetpoint, double rateDiffLimitLow, double rateDiffLimitHigh,
            int numberOfPointsToGenerate, bool allowGrayPoints, bool allowAllZones, ComparisonMode comparisonMode, bool keepCurrentGear)
        {
            List<RatePoint> ratePoints = new List<RatePoint>();
            // Distances are measured from just below the setpoint, so a point exactly on the
            // setpoint counts as above it; with a step of 0.1 and setpoint 2.0 the reference is
            // 1.99 and the point at 2.0 gets a diff of +0.01.
            double rateToCompare = rateSetpoint - device.DeviceData.RateBaseStep/10;
            double ratePump = device.DeviceData.RateBaseStep;
            int gcHC_all = device.DeviceData.GearControlMaxBoth;

            // Generate all points in the rate diff limits range
            for (var rate = device.Autorate.PumpRateMinAdjusted; rate <= device.Autorate.PumpRateMax; rate += ratePump)
            {
                // Rates below the window are skipped, and the first rate past the upper limit ends
                // the scan because the loop rate only increases.
                if (rate < rateDiffLimitLow) continue;
                if (rate > rateDiffLimitHigh) break;

                // Returns the zone for this rate and gives back the gear control value and engine
                // rpm through the out parameters.
                int zone = device.Autorate.CalculateGearAndThrottle(rate, out short gcHC, out int rpm, false);

                if (keepCurrentGear)
                {
                    // With keepCurrentGear, GreaterOrEqual drops points whose gear is below the
                    // device's current GearControl and LowerOrEqual drops those above it; any
                    // other mode drops nothing here.
                    if (comparisonMode == ComparisonMode.GreaterOrEqual && gcHC < device.DeviceData.GearControl) continue;
                    if (comparisonMode == ComparisonMode.LowerOrEqual && gcHC > device.DeviceData.GearControl) continue;
                }

                if (gcHC <= gcHC_all && (zone == 1 || zone == 2 || allowAllZones)) // = Hydraulic gear control (gcHC)
                {
                    double rpmDiffRaw = Math.Abs(rpm - device.Autorate.EngineData.HILL_rpm);
                    // Engine load is 100 at HILL_rpm and falls by the percentage the rpm is off
                    // from it; for HILL_rpm 1800 and rpm 1620 it is 100 - 180*100/1800 = 90.
                    double engineLoadPercent = 100 - rpmDiffRaw * 100 / device.Autorate.EngineData.HILL_rpm;
                    double diff = rate - rateToCompare;

                     ratePoints.Add(new RatePoint(rate, gcHC, rpm, zone, engineLoadPercent, diff));
                }
            }

            // Sort by distance from the setpoint
            ratePoints.Sort((RatePoint a, RatePoint b) => Math.Abs(a.DiffFromSetpoint).CompareTo(Math.Abs(b.DiffFromSetpoint)));

            List<RatePoint> selectedPoints = new List<RatePoint>();

            // Only one point for the first pump
            if (numberOfPointsToGenerate == 1)
            {
                // Returns the nearest zone-1 point. If there is none, the code falls through, and
                // only the final gray or all-zones pass can still supply the single point.
                foreach (var point in ratePoints)
                {
                    if (point.Zone == 1)
                    {
                        selectedPoints.Add(point);
                        return selectedPoints;
                    }
                }
            }

            int counter = 0;
            int maxPointsAbove = 2;

            // Add points ABOVE the rate setpoint
            counter = 0;

            // Because the list is sorted by distance, this takes the nearest zone-1 points at or
            // above the reference, at most two, and stops at the next such point once either cap
            // is reached.
            foreach (var point in ratePoints)
            {
                if (point.DiffFromSetpoint >= 0 && point.Zone == 1)
                {
                    if (selectedPoints.Count < numberOfPointsToGenerate && counter < maxPointsAbove)
                    {
                        selectedPoints.Add(point);
                        counter++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            int maxPointsBelow = 2;
            counter = 0;

            // Add points BELOW the rate setpoint
            foreach (var point in ratePoints)
            {
                // Same selection for zone-1 points below the reference, again at most two, so zone
                // 1 contributes up to four points in total.
                if (point.DiffFromSetpoint < 0 && point.Zone == 1)
                {
                    if (selectedPoints.Count < numberOfPointsToGenerate && counter < maxPointsBelow)
                    {
                        selectedPoints.Add(point);
                        counter++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Add the rest of points in next zone
            foreach (var point in ratePoints)
            {
                if (selectedPoints.Count < numberOfPointsToGenerate)
                {
                    // && binds tighter than ||, so allowAllZones alone admits any unselected
                    // point; without it only zone-2 points with allowGrayPoints qualify, and
                    // zone-1 points beyond the two nearest on each side are never added.
                    if (((point.Zone == 2) && allowGrayPoints || allowAllZones) && !selectedPoints.Contains(point))
                        selectedPoints.Add(point);
                }
                else
                {
                    break;
                }
            }

            return selectedPoints;
        }

        /// <summary>
        /// Speed-schedule selector, like the DRIVE one except for the following. Diffs are taken
        /// from the exact setpoint and engine load is scored against RSUL_rpm. There is no
        /// current-gear filter and no zone filter in the above and below passes, and the remaining
        /// slots are filled from any zone kept by the scan.
        /// </summary>
        private static List<RatePoint> GetRatePointsShiftScheduleSPEED(Device device, double rateSetpoint, double rateDiffLimitLow, double rateDiffLimitHigh,
            int numberOfPointsToGenerate, bool allowAllZones)
        {
            List<RatePoint> ratePoints = new List<RatePoint>();
            double rateCurrent = rateSetpoint;
            double ratePump = device.DeviceData.RateBaseStep;
            int gcHC_all = device.DeviceData.GearControlMaxBoth;

            // Generate all points in the rate diff limits range
            for (var rate = device.Autorate.PumpRateMinAdjusted; rate <= device.Autorate.PumpRateMax; rate += ratePump)
            {
                if (rate < rateDiffLimitLow) continue;
                if (rate > rateDiffLimitHigh) break;

                int zone = device.Autorate.CalculateGearAndThrottle(rate, out short gcHC, out int rpm, false);
                if (gcHC <= gcHC_all && (zone == 1 || zone == 2 || allowAllZones)) // = Hydraulic gear control (gcHC)
                {
                    double rpmDiffRaw = Math.Abs(rpm - device.Autorate.EngineData.RSUL_rpm);
                    double engineLoadPercent = 100 - rpmDiffRaw * 100 / device.Autorate.EngineData.RSUL_rpm;
                    double diff = rate - rateCurrent;

                    ratePoints.Add(new RatePoint(rate, gcHC, rpm, zone, engineLoadPercent, diff));
                }

                // The first rate whose gear control value exceeds GearControlMaxBoth is not added
                // and also ends the scan, so higher rates in the window are never tried.
                if (gcHC > gcHC_all)
                {
                    break;
                }
            }

            // Sort by distance from the setpoint
            ratePoints.Sort((RatePoint a, RatePoint b) => Math.Abs(a.DiffFromSetpoint).CompareTo(Math.Abs(b.DiffFromSetpoint)));

            List<RatePoint> selectedPoints = new List<RatePoint>();

            // Only one point for the first pump
            if (numberOfPointsToGenerate == 1)
            {
                // The single point is the nearest candidate of any kept zone, or none when the
                // scan found nothing.
                if (ratePoints.Count > 0) selectedPoints.Add(ratePoints[0]);
                return selectedPoints;
            }

            int maxPointsAbove = 2;
            int counter = 0;

            // Add points ABOVE the rate setpoint
            foreach (var point in ratePoints)
            {
                // Takes up to two nearest points at or above the setpoint, and the next pass takes
                // up to two below, whatever their zone.
                if (point.DiffFromSetpoint >= 0)
                {
                    if (selectedPoints.Count < numberOfPointsToGenerate && counter < maxPointsAbove)
                    {
                        selectedPoints.Add(point);
                        counter++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            int maxPointsBelow = 2;
            counter = 0;

            // Add points BELOW the rate setpoint
            foreach (var point in ratePoints)
            {
                if (point.DiffFromSetpoint < 0)
                {
                    if (selectedPoints.Count < numberOfPointsToGenerate && counter < maxPointsBelow)
                    {
                        selectedPoints.Add(point);
                        counter++;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Add the rest of points
            if (selectedPoints.Count < numberOfPointsToGenerate)
            {
                // Sort by distance from the setpoint
                ratePoints.Sort((RatePoint a, RatePoint b) => Math.Abs(a.DiffFromSetpoint).CompareTo(Math.Abs(b.DiffFromSetpoint)));

                // Fills the remaining slots with the nearest points not yet chosen, so when enough
                // candidates exist the result has exactly numberOfPointsToGenerate points.
                foreach (var point in ratePoints)
                {
                    if (selectedPoints.Count < numberOfPointsToGenerate)
                    {
                        if (!selectedPoints.Contains(point))
                            selectedPoints.Add(point);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return selectedPoints;
        }

        /// <summary>
        /// Returns the selected points for a setpoint. A setpoint below 0.001 gives a single point
        /// with zero rate, gear, rpm, zone and diff and an engine load of 100. allowGrayPoints,
        /// comparisonMode and keepCurrentGear only affect the Drive schedule.
        /// </summary>
        public static List<RatePoint> GetRatePoints(Device device, double rateSetpoint, int numberOfPoints, bool allowGrayPoints, bool allowAllZones,
            ComparisonMode comparisonMode, bool keepCurrentGear)
        {
            List<RatePoint> ratePoints = new List<RatePoint>();
            if (rateSetpoint < 0.001)
            {
                ratePoints.Add(new RatePoint(0, 0, 0, 0, 100, 0));
                return ratePoints;
            }

            int gcHC_all = device.DeviceData.GearControlMaxBoth;
            
            double rateDiffLimit = 0.31797459; // Hardcoded 0.32 m3/h

            double rateDiffLimitLow = rateSetpoint - rateDiffLimit;
            // The lower edge of the window never goes below the pump's adjusted minimum rate.
            if (rateDiffLimitLow < device.Autorate.PumpRateMinAdjusted) rateDiffLimitLow = device.Autorate.PumpRateMinAdjusted;

            double rateDiffLimitHigh = rateSetpoint + rateDiffLimit;
            // If the setpoint lies so far below the minimum that the upper edge falls under the
            // clamped lower edge, the window becomes one limit wide above the minimum; with
            // minimum 1.0 and setpoint 0.5 the window runs from 1.0 to about 1.318.
            if (rateDiffLimitHigh < rateDiffLimitLow) rateDiffLimitHigh = rateDiffLimitLow + rateDiffLimit;

            // Any schedule other than Drive uses the SPEED selector.
            if (device.DeviceData.ShiftingSchedule == DeviceData.ShiftingSchedules.Drive)
                ratePoints = GetRatePointsShiftScheduleDRIVE(device, rateSetpoint, rateDiffLimitLow, rateDiffLimitHigh, numberOfPoints, allowGrayPoints, allowAllZones, comparisonMode, keepCurrentGear);
            else
                ratePoints = GetRatePointsShiftScheduleSPEED(device, rateSetpoint, rateDiffLimitLow, rateDiffLimitHigh, numberOfPoints, allowAllZones);

            return ratePoints;
        }
    }
}
