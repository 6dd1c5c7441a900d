/*
 * Holds a transmission's gear table and efficiency, each value wrapped in a ChannelModel. The
 * table has twelve slots, all created up front. The gears in use are the leading slots before the
 * first zero ratio, so the gear count, the lowest ratio and the 1-based per-gear lookups all rely
 * on slots being filled without gaps. CheckIfValid reports problems as text but does not set
 * IsValid, which is set separately.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public class TransmissionData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private GearData[] _gears = new GearData[12];
        public GearData[] GearsData
        {
            get => _gears;
            set => _gears = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel _eff = new ChannelModel();
        public ChannelModel Efficiency
        {
            get => _eff;
            set => _eff = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _valid = false;
        public bool IsValid { 
            get => _valid;
            set => _valid = value;
        }


        public TransmissionData()
        {
            for (int i = 0; i < GearsData.Length; i++)
            {
                GearsData[i] = new GearData();
            }
        }

        /// <summary>
        /// Stops at the first zero ratio: ratios 3.5, 2.1, 0, 1.0 give 2 and the later slot is
        /// ignored. With no zero it returns the array length, 12 by default. Negative ratios still
        /// count as gears.
        /// </summary>
        [JsonIgnore]
        public int NumberOfGears
        {
            get
            {
                for (int i = 0; i < GearsData.Length; i++)
                {
                    if (GearsData[i].Ratio.Value == 0) return i;
                }
                return GearsData.Length;
            } 
        }
        /// <summary>
        /// Takes the last gear in use as the smallest ratio, which holds only when ratios are
        /// entered in descending order; with no gears it returns 1.
        /// </summary>
        [JsonIgnore]
        public double MinRatio
        {
            get
            {
                if (NumberOfGears > 0) { 
                    return GearsData[NumberOfGears - 1].Ratio.Value;
                }
                else
                    return 1;
            }
        }
        /// <summary>
        /// Highest valid 1-based gear number, equal to the gear count.
        /// </summary>
        [JsonIgnore]
        public int MaxGear
        {
            get => NumberOfGears;
        }

        [JsonIgnore]
        public string LogData {
            get
            {
                string log = "";
                // Lists every slot in the array, including unused ones after the counted gears.
                for (int i = 0; i< GearsData.Length; i++)
                {
                    log += $"\n\tg{i + 1}: {GearsData[i].Ratio.Value}: lrpm {GearsData[i].LockupEngage.Value}: drpm {GearsData[i].LockupDisengage.Value}";
                }
                log += $"\n  eff: {Efficiency.Value}\nisValid: {IsValid}";
                return log;
            }
        }

        /// <summary>
        /// Gear is 1-based, so gear 1 reads slot 0. Returns -1 for gear 0, for a gear above
        /// NumberOfGears, or for a ratio that is not positive.
        /// </summary>
        public double Ratio(int gear)
        {
            var idx = gear - 1;
            if (NumberOfGears > 0 && idx >= 0 && idx < NumberOfGears)
            {
                if (GearsData[idx].Ratio.Value > 0) return GearsData[idx].Ratio.Value;
            }
            return -1;
        }

        /// <summary>
        /// Same 1-based range check as Ratio; returns -1 when the engage speed is zero or negative.
        /// </summary>
        public double EngageRpm(int gear)
        {
            var idx = gear - 1;
            if (NumberOfGears > 0 && idx >= 0 && idx < NumberOfGears)
            {
                if (GearsData[idx].LockupEngage_rpm > 0) return GearsData[idx].LockupEngage_rpm;
            }
            return -1;
        }

        /// <summary>
        /// Mirrors EngageRpm for the disengage speed.
        /// </summary>
        public double DisengageRpm(int gear)
        {
            var idx = gear - 1;
            if (NumberOfGears > 0 && idx >= 0 && idx < NumberOfGears)
            {
                if (GearsData[idx].LockupDisengage_rpm > 0) return GearsData[idx].LockupDisengage_rpm;
            }
            return -1;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first; errors is always a new list,
        /// empty when the result is true. Only counted gears are checked, so data after the first
        /// zero ratio is ignored.
        /// </summary>
        public bool CheckIfValid(out List<string> errors)
        {
            bool valid = true;
            errors = new List<string>();

            // With no gears the per-gear loop is skipped, but efficiency is still checked.
            if (!(NumberOfGears > 0))
            {
                valid = false;
                errors.Add($"Number of gears is invalid: {NumberOfGears}");
            }
            else
            {
                for (var i = 0; i < NumberOfGears; i++)
                {
                    // A zero ratio cannot reach here because NumberOfGears stops at it, but a
                    // negative ratio or a missing lockup speed is caught.
                    if ((GearsData[i].Ratio.Value <= 0) || (GearsData[i].LockupEngage.Value <= 0) || GearsData[i].LockupDisengage.Value <= 0)
                    {
                        valid = false;
                        // The index is 0-based, so gear 1 is reported as gear[0].
                        errors.Add($"gear[{i}] data invalid");
                    }
                }
            }

            if (Efficiency.Value <= 0)
            {
                valid = false;
                errors.Add("Efficiency data invalid");
            }

            return valid;
        }  

        /// <summary>
        /// One gear's ratio and lockup engage and disengage speeds; the _rpm properties read the
        /// same Values as plain doubles.
        /// </summary>
        public class GearData
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private ChannelModel _r = new ChannelModel();
            public ChannelModel Ratio
            {
                get => _r;
                set => _r = value;
            }
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private ChannelModel _le = new ChannelModel();
            public ChannelModel LockupEngage
            {
                get => _le;
                set => _le = value;
            }
            public double LockupEngage_rpm => LockupEngage.Value;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private ChannelModel _ld = new ChannelModel();
            public ChannelModel LockupDisengage
            {
                get => _ld;
                set => _ld = value;
            }
            public double LockupDisengage_rpm => LockupDisengage.Value;
        }
    }
}
