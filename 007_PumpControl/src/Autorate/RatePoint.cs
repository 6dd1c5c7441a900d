/*
 * Immutable record of one candidate operating point: rate, gear, speed, zone, quality and distance
 * from the setpoint, plus the rate as a rounded integer.
 */
using System;

namespace PumpControl.Autorate
{
    public sealed class RatePoint
    {
        private readonly double rate;      //L/min
        private readonly int rateScaled;   // Rate in ml/min (L/min * 1000) 
        private readonly int gear;
        private readonly int speed;
        private readonly double zone;
        private readonly double quality;
        private readonly double diffFromSetpoint;
        public double Rate { get => rate; }
        public int RateScaled { get => rateScaled; }
        public int Gear { get => gear; }
        public int Speed { get => speed; }
        public double Zone { get => zone; }
        public double Quality { get => quality; }
        public double DiffFromSetpoint { get => diffFromSetpoint; }
        public const int RoundingDecimals = 3;
        /// <summary>
        /// ScaleFactor is 1000 for three decimals. The constructor multiplies the rate by it and
        /// rounds midpoints away from zero, so 1.0625 L/min becomes 1062.5 and is stored as 1063.
        /// </summary>
        private static readonly int ScaleFactor = (int)Math.Pow(10, RoundingDecimals); // Schaalfactor voor 3 decimalen
        public RatePoint(double rate, int gear, int speed, double zone, double quality, double diffFromSetpoint)
        {
            this.rate = rate;
            this.gear = gear;
            this.speed = speed;
            this.zone = zone;
            this.quality = quality;
            this.diffFromSetpoint = diffFromSetpoint;

            // Schalen en afronden voor data opslag
            rateScaled = (int)Math.Round(rate * ScaleFactor, MidpointRounding.AwayFromZero);
        }
    }
}
