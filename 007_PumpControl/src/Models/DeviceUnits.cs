// Units a channel range is given for (ChannelModel.SetRange).
namespace PumpControl.Models
{
    public static class DeviceUnits
    {
        public enum Unit
        {
            rpm,
            percent,
            psi,
            bar,
            kPa,
            MPa,
            Celsius,
            Fahrenheit,
            bpm,
            gpmm
        }
    }
}
