// Stand-in for the BJ serial pump link (CommTypes BJSerial and BJSerialMetric): see UnavailableLink.cs.
namespace PumpControl.Comm.BJ
{
    public class BJSerial : UnavailableLink
    {
        public BJSerial(Device device) : base(device)
        {
        }
    }
}
