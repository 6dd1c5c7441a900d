/*
 * Assigns each pump in LocalMemory a ControlIndex and reorders PumpsParameters by it. Pumps are
 * first sorted by DeviceIndex. Sequential mode then numbers them in that order. HiLow mode splits
 * the DeviceIndex range at half the connected pump count and interleaves the lower half,
 * ascending, with the upper half, descending. Code that orders pumps by ControlIndex, such as the
 * LocalMemory filters, relies on this numbering.
 */
using PumpControl.Autorate;
using System.Collections.Generic;
using System.Linq;
using static PumpControl.Autorate.ControlOrder;

namespace PumpControl.Autorate
{

    public class ControlOrder
    {
        public enum OrderModes
        {
            Sequential,
            HiLow
        }

        public static void SetAndSortByControlIndexes(LocalMemory localMemory, int numberOfConnectedPumps, OrderModes mode)
        {
            localMemory.PumpsParameters.Sort((c, d) => c.Device.DeviceSettings.DeviceIndex.CompareTo(d.Device.DeviceSettings.DeviceIndex));

            if (mode == OrderModes.HiLow)
            {
                // Integer division sets the split: with 5 connected pumps, indexes 0 and 1 go to
                // lista and 4, 3 and 2 (descending) go to listb.
                List<int> lista = localMemory.PumpsParameters.Where(c => c.Device.DeviceSettings.DeviceIndex < numberOfConnectedPumps / 2)
                        .OrderBy(c => c.Device.DeviceSettings.DeviceIndex)
                        .Select(c => c.Device.DeviceSettings.DeviceIndex)
                        .ToList();

                List<int> listb = localMemory.PumpsParameters.Where(c => c.Device.DeviceSettings.DeviceIndex >= numberOfConnectedPumps / 2)
                    .OrderByDescending(c => c.Device.DeviceSettings.DeviceIndex)
                    .Select(c => c.Device.DeviceSettings.DeviceIndex)
                    .ToList();

                List<int> ControlOrder;
                ControlOrder = new List<int>();
                int aIndex = 0;
                int bIndex = 0;

                // Even positions take from lista and odd positions from listb, falling back to the
                // other list once one runs out; for indexes 0 to 4 this gives 0, 4, 1, 3, 2.
                for (int i = 0; i < localMemory.PumpsParameters.Count; i++)
                {
                    bool isOdd = i % 2 == 0;
                    if (isOdd)
                    {
                        if (aIndex < lista.Count) { ControlOrder.Add(lista[aIndex]); aIndex++; }
                        else if (bIndex < listb.Count) { ControlOrder.Add(listb[bIndex]); bIndex++; }
                    }
                    else
                    {

                        if (bIndex < listb.Count) { ControlOrder.Add(listb[bIndex]); bIndex++; }
                        else if (aIndex < lista.Count) { ControlOrder.Add(lista[aIndex]); aIndex++; }
                    }
                }


                for (int i = 0; i < ControlOrder.Count; i++)
                {
                    var pump = localMemory.PumpsParameters.FindIndex(c => c.Device.DeviceSettings.DeviceIndex == ControlOrder[i]);

                    if (pump != -1) localMemory.PumpsParameters[pump].ControlIndex = i;
                }

                // Re-sorting makes list position match ControlIndex, as the Sequential branch
                // already has from the DeviceIndex sort.
                localMemory.PumpsParameters.Sort((c, d) => c.ControlIndex.CompareTo(d.ControlIndex));
            }
            else
            {
                // The list is already in DeviceIndex order from the first sort, so each position
                // becomes the ControlIndex directly.
                for (int i = 0; i < localMemory.PumpsParameters.Count; i++)
                {
                    localMemory.PumpsParameters[i].ControlIndex = i;
                }
            }
        }
    }
}
