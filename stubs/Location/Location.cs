// Stand-in for the GPS position reader that the main window polls (Location.GetLocationAsync) to put the
// position into the DB logger's job properties. The GPS is a device that isn't here: this reports no
// position (null) unless one is set in Position.
using System.Threading.Tasks;

namespace PumpControl_UI
{
    public static class Location
    {
        public class Coords
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Accuracy { get; set; }
        }

        public static Coords Position { get; set; }

        public static Task<Coords> GetLocationAsync()
        {
            return Task.FromResult(Position);
        }
    }
}
