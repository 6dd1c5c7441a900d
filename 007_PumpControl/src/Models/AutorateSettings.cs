/*
 * Groups tunable values: delays for gear shifts up and down, for rate or rpm changes and for rate
 * reduction, plus a shift-up level, a treatment pressure deviation, a pump ignore time, the
 * shifting schedule and the control order mode. Each property wraps a plain field with a default,
 * so any value that is not assigned keeps that default. No setter validates or sends
 * notifications.
 */
using System.Diagnostics;
using static PumpControl.Autorate.ControlOrder;

namespace PumpControl.Models
{
    public class AutorateSettings
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int gearShiftUpLowDelay = 3;
        /// <summary>
        /// Shifting up uses two delays, 3 for the low case and 10 for the high case, and
        /// GearHighShiftUpLevel of 70 is a separate value. Nothing in these properties ties the
        /// three together.
        /// </summary>
        public int GearShiftUpLowDelay
        {
            get { return gearShiftUpLowDelay; }
            set { gearShiftUpLowDelay = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int gearShiftUpHighDelay = 10;
        public int GearShiftUpHighDelay
        {
            get { return gearShiftUpHighDelay; }
            set { gearShiftUpHighDelay = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double gearHighShiftUpLevel = 70;
        public double GearHighShiftUpLevel
        {
            get { return gearHighShiftUpLevel; }
            set { gearHighShiftUpLevel = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int gearShiftDownDelay = 3;
        public int GearShiftDownDelay
        {
            get { return gearShiftDownDelay; }
            set { gearShiftDownDelay = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int rateOrRmpChangeDelay = 1;
        public int RateOrRmpChangeDelay
        {
            get { return rateOrRmpChangeDelay; }
            set { rateOrRmpChangeDelay = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int reduceRateDelay = 5;
        public int ReduceRateDelay
        {
            get { return reduceRateDelay; }
            set { reduceRateDelay = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double treatmentPressureDeviation = 300;
        public double TreatmentPressureDeviation
        {
            get { return treatmentPressureDeviation; }
            set { treatmentPressureDeviation = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int ignorePumpTime = 10;
        public int IgnorePumpTime
        {
            get { return ignorePumpTime; }
            set { ignorePumpTime = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceData.ShiftingSchedules shiftingSchedule = DeviceData.ShiftingSchedules.Drive;
        public DeviceData.ShiftingSchedules ShiftingSchedule
        {
            get { return shiftingSchedule; }
            set { shiftingSchedule = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OrderModes controlOrderMode = OrderModes.Sequential;
        public OrderModes ControlOrderMode
        {
            get { return controlOrderMode; }
            set { controlOrderMode = value; }
        }
    }
}
