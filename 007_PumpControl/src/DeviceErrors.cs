// Ids of the link errors that the links report through MultiPumpControl.GetLogFunc().
namespace PumpControl
{
    public static class DeviceErrors
    {
        public const string Device_Disconnected = "Device_Disconnected";
    }
}
