// Stand-in for the Rolligon CAN pump link (CommType RolligonCAN), given the program's rollcan
// adapters: see UnavailableLink.cs. The unit search on the adapters is rollcan's (stubs/rollcan).
using PumpControl.Models;

namespace PumpControl.Comm.Rolligon
{
    public class RolligonCAN : UnavailableLink
    {
        public RolligonCAN(Device device, LicenseData license, List<rollcan.HandleCAN> handleCANs) : base(device)
        {
        }
    }
}
