// Stand-in for the Concept Controls CAN pump link (CommType ConceptControlsCAN): see UnavailableLink.cs.
using PumpControl.Models;

namespace PumpControl.Comm.ConceptControls
{
    public class ConceptControlsCAN : UnavailableLink
    {
        public ConceptControlsCAN(Device device, LicenseData license) : base(device)
        {
        }
    }
}
