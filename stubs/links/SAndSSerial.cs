// Stand-in for the S&S serial pump link (CommTypes SAndSSerial and SAndSSerialMetric): see UnavailableLink.cs.
using PumpControl.Models;

namespace PumpControl.Comm.SAndS
{
    public class SAndSSerial : UnavailableLink
    {
        public SAndSSerial(Device device, LicenseData license) : base(device)
        {
        }
    }
}
