// Texts of the popups shown when the valve and acid-pump interlocks refuse a command.
namespace PumpControl
{
    /// <summary>
    /// Each method takes no parameters and returns a fixed literal; "\r\n" splits every text into a
    /// headline and a reason on a second line.
    /// </summary>
    public static class WelledexMessages
    {
        public static string CannotStartEngine() => "The acid pump cannot start:\r\nthe acid valve is closed";
        /// <summary>
        /// Like CannotStartEngine, this returns a refusal to start the acid pump; only the reason
        /// on the second line tells the two apart.
        /// </summary>
        public static string AcidValveCannotClose() => "The acid pump cannot start:\r\nthe acid boost pump valve is not closed";
        public static string Pump1MustBeNeutral() => "The acid pump cannot stop:\r\nthe acid boost pump must be in neutral";
        public static string MainPumpMustLoad() => "Neutral is not possible\r\nwhile the acid valve is not closed";
        public static string AcidValveCannotOpen() => "The acid valve cannot open:\r\nall pump valves must be closed";
        public static string AcidValveCannotBeClosed() => "The acid valve cannot be closed:\r\nthe acid pumps are running";
    }
}
