/*
 * Main unit texts of the Dragon channels; each is a main unit of Files/Units.txt, which gives its
 * translation (GoesMessUnits.GetUnitTranslation).
 */
namespace PumpControl.Comm.Dragon
{
    public static class Units
    {
        public const string PSI = "psi";
        public const string hours = "h";
        public const string RPM = "rpm";
        public const string Percentage = "%";
        public const string degF = "°F";
        public const string gph = "gal/h";
        public const string gal = "gal";
        public const string Voltage = "V";
        public const string Ratio = "-";
        public const string bblmin = "bbl/min";
        public const string bbl = "bbl";
    }
}
