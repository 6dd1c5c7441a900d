/*
 * Holds an engine's power curve as four rpm and power channel pairs (LILL, LIUL, HILL and RSUL),
 * plus the total auxiliary power. AvailablePower builds a piecewise-linear curve from the
 * configured pairs through InterpolatePower and then subtracts the auxiliary load. RpmFromPercent
 * and PercentFromRpm map between a percent scale and the span from LILL rpm to RSUL rpm.
 * CheckIfValid reports which pairs are missing or out of order; the code here doesn't store its
 * result in IsValid. LogData flattens every value into one comma-separated line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace PumpControl.Models
{
    public class EngineData
    {
        /// <summary>
        /// Scratch list that InterpolatePower clears and refills from the current channel values on
        /// every call, so settings changes take effect on the next call.
        /// </summary>
        [JsonIgnore]
        private List<PowerPoint> powerPoints = new List<PowerPoint>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel lill = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel lillPower = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel liul = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel liulPower = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel hill = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel hillPower = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel rsul = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel rsulPower = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChannelModel totalAuxPower = new ChannelModel();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isValid;

        public ChannelModel LILL
        {
            get => lill;
            set => lill = value;
        }

        /// <summary>
        /// Shorthand accessors that return the channel values widened to double.
        /// </summary>
        public double LILL_rpm => LILL.Value;

        public ChannelModel LILL_Power
        {
            get => lillPower;
            set => lillPower = value;
        }

        public double LILL_Power_hp => LILL_Power.Value;

        public ChannelModel LIUL
        {
            get => liul;
            set => liul = value;
        }

        public double LIUL_rpm => LIUL.Value;

        public ChannelModel LIUL_Power
        {
            get => liulPower;
            set => liulPower = value;
        }

        public double LIUL_Power_hp => LIUL_Power.Value;

        public ChannelModel HILL
        {
            get => hill;
            set => hill = value;
        }

        public double HILL_rpm => HILL.Value;

        public ChannelModel HILL_Power
        {
            get => hillPower;
            set => hillPower = value;
        }

        public double HILL_Power_hp => HILL_Power.Value;

        public ChannelModel RSUL
        {
            get => rsul;
            set => rsul = value;
        }

        public double RSUL_rpm => RSUL.Value;

        public ChannelModel RSUL_Power
        {
            get => rsulPower;
            set => rsulPower = value;
        }

        public double RSUL_Power_hp => RSUL_Power.Value;

        public ChannelModel TotalAuxPower
        {
            get => totalAuxPower;
            set => totalAuxPower = value;
        }

        public double TotalAuxPower_hp => TotalAuxPower.Value;

        public bool IsValid
        {
            get => isValid;
            set => isValid = value;
        }

        /// <summary>
        /// Field order is LILL, its power, LIUL, its power, HILL, its power, RSUL, its power, aux
        /// power, then IsValid; anything reading the columns depends on this order.
        /// </summary>
        [JsonIgnore]
        public string LogData => $"{LILL.Value},{LILL_Power.Value},{LIUL.Value},{LIUL_Power.Value},{HILL.Value},{HILL_Power.Value},{RSUL.Value},{RSUL_Power.Value},{TotalAuxPower.Value},{IsValid}";

        /// <summary>
        /// Returns the interpolated power minus TotalAuxPower, or -1 when the curve gives zero, a
        /// negative value or no value. For example, 1000 from the curve with 100 aux gives 900. The
        /// subtraction isn't clamped, so aux above the curve power gives a negative result other
        /// than -1.
        /// </summary>
        public double AvailablePower(double rpm)
        {
            double num = InterpolatePower(rpm);
            if (num > 0.0)
                return num - TotalAuxPower.Value;
            return -1.0;
        }

        /// <summary>
        /// Maps a percent of the LILL-to-RSUL span onto rpm; with LILL 1000 and RSUL 2000, 50 gives
        /// 1500. Input isn't clamped, so 120 gives 2200.
        /// </summary>
        public float RpmFromPercent(double percent)
        {
            float num = (float)(percent / 100.0 * (RSUL_rpm - LILL_rpm) + LILL_rpm);
            return num;
        }

        /// <summary>
        /// Inverse of RpmFromPercent, capped at 100 and rounded to two decimals. With LILL 1000 and
        /// RSUL 2000, 1500 gives 50 and 2500 gives 100. 900 gives -10, since the low side isn't
        /// capped.
        /// </summary>
        public float PercentFromRpm(double rpm)
        {
            float num = (float)(((rpm - LILL_rpm) / (RSUL_rpm - LILL_rpm)) * 100.0);
            if (num > 100f)
                return 100f;
            return (float)Math.Round(num, 2);
        }

        private double InterpolatePower(double rpm)
        {
            // Points are added in fixed LILL, LIUL, HILL, RSUL order, and a pair is skipped if
            // either value is zero. The segment search therefore assumes rpm rises in that order,
            // which CheckIfValid checks.
            powerPoints.Clear();
            if (LILL.Value != 0f && LILL_Power.Value != 0f)
                powerPoints.Add(new PowerPoint(LILL.Value, LILL_Power.Value));
            if (LIUL.Value != 0f && LIUL_Power.Value != 0f)
                powerPoints.Add(new PowerPoint(LIUL.Value, LIUL_Power.Value));
            if (HILL.Value != 0f && HILL_Power.Value != 0f)
                powerPoints.Add(new PowerPoint(HILL.Value, HILL_Power.Value));
            if (RSUL.Value != 0f && RSUL_Power.Value != 0f)
                powerPoints.Add(new PowerPoint(RSUL.Value, RSUL_Power.Value));

            PowerPoint powerPoint = null;
            PowerPoint powerPoint2 = null;
            // Picks the first segment whose upper rpm is at or above the requested rpm. Below the
            // first point, the first segment's line is extended downward. Above the last point, no
            // segment matches and the result is -1.
            if (powerPoints.Count > 1)
            {
                for (int i = 0; i < powerPoints.Count - 1; i++)
                {
                    if (!(rpm > powerPoints[i + 1].Rpm))
                    {
                        powerPoint = powerPoints[i];
                        powerPoint2 = powerPoints[i + 1];
                        break;
                    }
                }
            }
            else
            {
                // A single point gives a flat curve, so its power is returned for any rpm; no
                // points give -1.
                if (powerPoints.Count == 1)
                    return powerPoints[0].Power;
                return -1.0;
            }
            if (powerPoint != null && powerPoint2 != null)
            {
                double num = powerPoint.Rpm;
                double num2 = powerPoint.Power;
                double num3 = powerPoint2.Rpm;
                double num4 = powerPoint2.Power;
                // Line through the two points: with (1000, 800) and (1400, 1200), the slope is 1
                // and the intercept is -200, so 1200 rpm gives 1000. Equal rpm would divide by
                // zero, so the lower point's power is returned instead.
                if (num != num3)
                {
                    double num5 = (num2 - num4) / (num - num3);
                    double num6 = num2 - num5 * num;
                    double num7 = num5 * rpm + num6;
                    return num7;
                }
                return num2;
            }
            return -1.0;
        }

        /// <summary>
        /// Every pair is checked, so errors lists all problems, not just the first. Each pair needs
        /// positive rpm and power and an rpm no lower than the pair before. Equal rpm passes here
        /// and is then handled by InterpolatePower's equal-rpm branch.
        /// </summary>
        public bool CheckIfValid(out List<string> errors)
        {
            bool result = true;
            errors = new List<string>();
            if (LILL_rpm <= 0.0 || LILL_Power_hp <= 0.0)
            {
                result = false;
                errors.Add("LILL not configured.");
            }
            if ((LIUL_rpm <= 0.0 || LIUL_Power_hp <= 0.0) || LIUL_rpm < LILL_rpm)
            {
                result = false;
                errors.Add("LIUL not configured.");
            }
            if ((HILL_rpm <= 0.0 || HILL_Power_hp <= 0.0) || HILL_rpm < LIUL_rpm)
            {
                result = false;
                errors.Add("HILL not configured.");
            }
            if ((RSUL_rpm <= 0.0 || RSUL_Power_hp <= 0.0) || RSUL_rpm < HILL_rpm)
            {
                result = false;
                errors.Add("RSUL not configured.");
            }
            return result;
        }

        public class PowerPoint
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double rpm;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double power;

            public double Rpm
            {
                get => rpm;
                set => rpm = value;
            }

            public double Power
            {
                get => power;
                set => power = value;
            }

            public PowerPoint(double rpm, double power)
            {
                Rpm = rpm;
                Power = power;
            }
        }
    }
}
