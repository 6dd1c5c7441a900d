// Stand-in for the CAN bus behind the rollcan adapters: an in-process bus. A frame that one started
// adapter sends reaches every other started adapter on the bus, and each Rolligon unit on the bus
// answers a unit search with its unit ID. CanBus.Default, the bus of new HandleCAN(), holds the
// units named in the setting ROLLCAN_UNITS (comma separated, e.g. "R0001,R0002").
using System.Text;

namespace rollcan
{
    public class CanBus
    {
        internal const uint SearchRequestId = 0x7DF;
        internal const uint SearchAnswerId = 0x7E8;

        public static CanBus Default { get; } = new CanBus((Environment.GetEnvironmentVariable("ROLLCAN_UNITS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

        private readonly List<HandleCAN> adapters = new List<HandleCAN>();
        private readonly string[] units;

        public CanBus(params string[] unitIDs)
        {
            units = unitIDs;
        }

        internal void Attach(HandleCAN adapter)
        {
            lock (adapters) if (!adapters.Contains(adapter)) adapters.Add(adapter);
        }

        internal void Detach(HandleCAN adapter)
        {
            lock (adapters) adapters.Remove(adapter);
        }

        internal void Send(HandleCAN sender, uint id, byte[] data)
        {
            HandleCAN[] receivers;
            lock (adapters) receivers = adapters.Where(a => a != sender).ToArray();
            foreach (var receiver in receivers) receiver.Receive(id, data);

            if (id != SearchRequestId) return;
            foreach (var unitID in units) sender.Receive(SearchAnswerId, Encoding.ASCII.GetBytes(unitID));
        }
    }
}
