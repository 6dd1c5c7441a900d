/*
 * Extends a CAN frame with a timestamp and a hex key built from Id and the first data byte.
 */
using Peak.Can.Basic;

namespace PumpControl.Extensions
{
    public class EcanFrameExtended : EcanFrame
    {
        public DateTime Timestamp { get; set; } = DateTime.MinValue;

        public string Hash => $"{Id:X2}{Data[0]:X2}";
    }
}
