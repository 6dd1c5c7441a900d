/*
 * Splits a total rate setpoint over the pumps in LocalMemory and returns one rate per pump, in
 * PumpsParameters order. The setpoint is first clamped to the group minimum and maximum from
 * AutorateControl. Pumps flagged ZeroSetpoint get a token 0.0001, which still counts against the
 * setpoint. The rest is shared evenly; a pump whose share falls below its green-zone minimum or
 * above PumpRateMax is fixed at the token or at that maximum and taken out, and this repeats until
 * no pump is limited.
 */
using PumpControl.Models;
using System.Collections.Generic;

namespace PumpControl.Autorate
{
    public class DistributeRate
    {
        public static double[] TryGetSequence(LocalMemory localMemory, double rateSetpoint)
        {
            // Locking on the LocalMemory instance keeps other code that locks the same object from
            // changing the pump list during the calculation.
            lock (localMemory)
            {
                int totalPumps = localMemory.PumpsParameters.Count;
                double[] distribution = new double[totalPumps];
                double minTotalRate = AutorateControl.GetMinRate(localMemory);

                if (rateSetpoint < minTotalRate)
                {
                    rateSetpoint = minTotalRate;
                }

                double maxTotalRate = AutorateControl.GetMaxRate(localMemory);
                if (rateSetpoint > maxTotalRate)
                {
                    rateSetpoint = maxTotalRate;
                }


                double remainingRate = 0;
                List<int> remainingIndices = new List<int>();

                for (int i = 0; i < totalPumps; i++)
                {
                    if (localMemory.PumpsParameters[i].ZeroSetpoint)
                    {
                        // The token, not 0, is added to remainingRate, so the other pumps share
                        // only what is left.
                        distribution[i] = 0.0001;
                        remainingRate += distribution[i];
                    }
                    else
                    {
                        remainingIndices.Add(i);
                    }
                }

                // When every pump is zero-setpoint, the clamped setpoint is not distributed at
                // all.
                if (remainingIndices.Count == 0) return distribution;

                bool anyPumpHardlimitedByMinMax;

                do
                {

                    anyPumpHardlimitedByMinMax = false;

                    double remainingSetpoint = rateSetpoint - remainingRate;

                    // Once the fixed pumps use up the whole setpoint, every open pump also gets
                    // the token rate.
                    if (remainingSetpoint <= 0)
                    {

                        foreach (int index in remainingIndices)
                            distribution[index] = 0.0001;

                        return distribution;
                    }

                    double currentTargetRate = remainingSetpoint / remainingIndices.Count;

                    List<int> tempRemove = new List<int>();

                    foreach (int index in remainingIndices)
                    {
                        Autorate autorate = localMemory.PumpsParameters[index].Device.Autorate;
                        double greenMinRate = autorate.GetGreenZoneMinRate();

                        if (currentTargetRate < greenMinRate)
                        {
                            distribution[index] = 0.0001;
                            remainingRate += distribution[index];
                            tempRemove.Add(index);
                            anyPumpHardlimitedByMinMax = true;
                        }
                    }

                    foreach (int index in tempRemove)
                        remainingIndices.Remove(index);

                    if (remainingIndices.Count == 0) return distribution;

                    remainingSetpoint = rateSetpoint - remainingRate;
                    currentTargetRate = remainingSetpoint / remainingIndices.Count;
                    tempRemove.Clear();

                    foreach (int index in remainingIndices)
                    {
                        Autorate autorate = localMemory.PumpsParameters[index].Device.Autorate;
                        double greenMaxRate = autorate.PumpRateMax;

                        // Example: setpoint 30 over three pumps with green minimum 5 and maxima 8,
                        // 20 and 20. The share of 10 caps the first pump at 8; the next pass gives
                        // 22 / 2 = 11 to each of the other two, nothing is limited, and the result
                        // is 8, 11, 11.
                        if (currentTargetRate > greenMaxRate)
                        {
                            distribution[index] = greenMaxRate;
                            remainingRate += distribution[index];
                            tempRemove.Add(index);
                            anyPumpHardlimitedByMinMax = true;
                        }
                    }

                    foreach (int index in tempRemove)
                        remainingIndices.Remove(index);

                } while (anyPumpHardlimitedByMinMax && remainingIndices.Count > 0);

                // Eindverdeling van wat over is
                double finalRemainingSetpoint = rateSetpoint - remainingRate;
                // If the last pass capped every pump, the list is empty, the division gives a
                // non-finite value, and the loop below assigns nothing.
                double finalTargetRate = finalRemainingSetpoint / remainingIndices.Count;

                foreach (int index in remainingIndices)
                    distribution[index] = finalTargetRate;

                return distribution;
            }
        }
    }
}
