// Stand-in for the unit search of the rollcan library (see HandleCAN.cs): while started, it sends a
// search request on its adapter once a second and reports each unit ID that answers, once.
using System.Text;

namespace rollcan
{
    public class RolligonSearchUnits
    {
        public delegate void NewUnitFoundEvent(HandleCAN handleCAN, string unitID);
        public event NewUnitFoundEvent NewUnitFound;

        private readonly HandleCAN handleCAN;
        private readonly HashSet<string> foundUnits = new HashSet<string>();
        private Timer timer;

        public RolligonSearchUnits(HandleCAN handleCAN)
        {
            this.handleCAN = handleCAN;
        }

        public void Start()
        {
            handleCAN.FrameReceived += HandleCAN_FrameReceived;
            timer = new Timer(_ => handleCAN.Send(CanBus.SearchRequestId, Array.Empty<byte>()), null, 0, 1000);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            handleCAN.FrameReceived -= HandleCAN_FrameReceived;
        }

        private void HandleCAN_FrameReceived(HandleCAN sender, uint id, byte[] data)
        {
            if (id != CanBus.SearchAnswerId) return;
            string unitID = Encoding.ASCII.GetString(data);
            lock (foundUnits)
                if (!foundUnits.Add(unitID)) return;
            NewUnitFound?.Invoke(handleCAN, unitID);
        }
    }
}
