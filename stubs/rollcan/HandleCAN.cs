// Stand-in for the rollcan CAN adapter library (HandleCAN: one CAN adapter), which can't be had.
// Called members only: Start/Stop/IsStarted. A started adapter sends and receives the frames of its
// CanBus (the bus stand-in, CanBus.cs); a stopped one does neither.
namespace rollcan
{
    public class HandleCAN
    {
        internal delegate void FrameReceivedEvent(HandleCAN handleCAN, uint id, byte[] data);
        internal event FrameReceivedEvent FrameReceived;

        private readonly CanBus bus;

        public HandleCAN() : this(CanBus.Default)
        {
        }

        public HandleCAN(CanBus bus)
        {
            this.bus = bus;
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            bus.Attach(this);
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
            bus.Detach(this);
        }

        internal void Send(uint id, byte[] data)
        {
            if (IsStarted) bus.Send(this, id, data);
        }

        internal void Receive(uint id, byte[] data)
        {
            FrameReceived?.Invoke(this, id, data);
        }
    }
}
