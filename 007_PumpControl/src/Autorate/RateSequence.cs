/*
 * Holds the rate points chosen for a sequence and recomputes on each access their summed rate,
 * summed scaled rate and mean quality, which is 0 for an empty list.
 */
namespace PumpControl.Autorate
{
    public class RateSequence
    {        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<RatePoint> ratePoints = new List<RatePoint>();
        public List<RatePoint> RatePoints
        {
            get => ratePoints;
            set { ratePoints = value; }
        }

        public double TotalRate => RatePoints.Sum(x => x.Rate);
        public int TotalRateScaled => RatePoints.Sum(x => x.RateScaled);

        public double Quality => RatePoints.Any() ? RatePoints.Average(x=> x.Quality) : 0;
    }
}
