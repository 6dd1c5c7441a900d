/*
 * Searches every mix of one rate point per pump for the one whose total rate best matches a
 * requested total, and returns a copy of that mix, or null if none qualifies. The setpoint is
 * scaled to an integer so that it can be compared with each sequence's scaled total. A local
 * recursive function walks the pumps in order and picks one rate point per pump onto a shared
 * sequence, removing it again on the way back. Complete mixes are kept by closeness to the
 * setpoint, and by quality once they are within a small tolerance. The search stops after a fixed
 * number of steps and keeps the best result found so far.
 */
using PumpControl.Autorate;

namespace PumpControl.Autorate;

public static class RateSequenceGenerator
{
    public static RateSequence GetBestCombination(
        LocalMemory localMemory,
        double totalRateSetpoint,
        ComparisonMode mode)
    {
        // Multiplying by 1000 and rounding away from zero makes 12.3456 become 12346.
        int totalRateSetpointScaled = (int)Math.Round(
                                totalRateSetpoint * Math.Pow(10, 3),
                                MidpointRounding.AwayFromZero);
        // If any pump has no rate points, no complete mix can be formed, so the search is skipped.
        if (localMemory.PumpsParameters.Exists(
            pump => pump.Device.Autorate.RatePoints.Count == 0)) return null;

        RateSequence currentSequence = new RateSequence { RatePoints = new List<RatePoint>() };
        RateSequence bestSequence = null;

        // Best-so-far state, captured and updated by the local function.
        double divergencePercent = double.MaxValue;
        double quality = double.NegativeInfinity;


        const double acceptableDivergencePercent = 0.03;
        const int acceptableDivergenceScaled = 0;

        // Counts every recursive call, partial mixes included, so the limit bounds total work
        // rather than complete mixes.
        const int maxCombinations = 500000;
        long combinationCounter = 0;
        bool stopActionIsNeeded = false;

        Combine(localMemory.PumpsParameters, 0, currentSequence, totalRateSetpointScaled, mode);
        System.Diagnostics.Debug.WriteLine($"Combinations checked so far: {combinationCounter}");
        return bestSequence;

        void Combine(List<PumpParameters> pumps, int index, RateSequence currentSequence,
            int totalRateSetpointScaled, ComparisonMode mode)
        {
            combinationCounter++;
            if (combinationCounter >= maxCombinations)
            {
                stopActionIsNeeded = true;
                return;
            }
            if (index == pumps.Count)
            {
                if (currentSequence.RatePoints.Count == pumps.Count)
                {
                    int newTotalRateScaled = currentSequence.TotalRateScaled;
                    bool suitable = mode == ComparisonMode.GreaterOrEqual
                        ? newTotalRateScaled >= totalRateSetpointScaled - acceptableDivergenceScaled
                        : newTotalRateScaled <= totalRateSetpointScaled + acceptableDivergenceScaled;
                    if (!suitable) return;

                    // Divergence as a percentage of the setpoint: for a setpoint of 10000 and a
                    // total of 10002, this gives 0.02.
                    var newDivergencePercent = Math.Abs(newTotalRateScaled - totalRateSetpointScaled) / (double)totalRateSetpointScaled * 100;
                    var newQuality = currentSequence.Quality;
                    // Within tolerance, the higher quality wins. Once such a result is stored, a
                    // mix outside tolerance can never replace it, because its divergence is always
                    // larger.
                    if (newDivergencePercent <= acceptableDivergencePercent)
                    {
                        if (newQuality > quality)
                        {
                            divergencePercent = newDivergencePercent;
                            quality = newQuality;
                            // A copy is taken because the shared sequence keeps changing as the
                            // search backtracks.
                            bestSequence = new RateSequence
                            {
                                RatePoints = new List<RatePoint>(currentSequence.RatePoints)
                            };
                        }
                    }
                    else
                    {
                        if (newDivergencePercent < divergencePercent)
                        {
                            divergencePercent = newDivergencePercent;
                            quality = newQuality;
                            bestSequence = new RateSequence
                            {
                                RatePoints = new List<RatePoint>(currentSequence.RatePoints)
                            };
                        }
                    }
                }
                return;
            }

            foreach (var ratePoint in pumps[index].Device.Autorate.RatePoints)
            {
                currentSequence.RatePoints.Add(ratePoint);
                // In LowerOrEqual mode, a branch is pruned as soon as its running total goes past
                // the setpoint.
                if (mode == ComparisonMode.LowerOrEqual && currentSequence.TotalRateScaled > totalRateSetpointScaled + acceptableDivergenceScaled)
                {
                    currentSequence.RatePoints.RemoveAt(currentSequence.RatePoints.Count - 1);
                    continue;
                }
                Combine(pumps, index + 1, currentSequence, totalRateSetpointScaled, mode);
                currentSequence.RatePoints.RemoveAt(currentSequence.RatePoints.Count - 1);
                // The stop flag is set deep in the recursion. Checking it here ends the loop at
                // every level after the last point has been removed.
                if (stopActionIsNeeded)
                {
                    break;
                }
            }
        }
    }
}
