/*
 * Abstract base for a connection that reports received bytes, connection and raw text through
 * events and leaves start, stop, restart and send to subclasses. It also keeps a reconnect
 * backoff: GetSleepInterval returns the current wait and doubles it, and the constructor
 * subscribes a handler so that raising Connected resets the wait to five seconds.
 */
namespace PumpControl.Comm
{
    public abstract class DataConnector 
    {
        public delegate void DataReceivedEvent(object sender, Memory<byte> data);
        public abstract event DataReceivedEvent DataReceived;

        public delegate void ConnectedEvent(object sender);
        public abstract event ConnectedEvent Connected;

        public delegate void RawDataEvent(object sender, string data);
        public abstract event RawDataEvent RawData;

        protected abstract string LoggerPrefix { get; }

        protected static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public abstract string ConnectionInfo { get; }

        public abstract bool IsStarted { get; protected set; }
        public abstract bool IsConnected { get; protected set; }
        private int SleepSeconds = 5;

        protected DataConnector()
        {
            Connected += DataConnector_Connected;
        }

        private void DataConnector_Connected(object? sender)
        {
            SleepSeconds = 5;
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Restart();

        public abstract void Send(byte[] data);

        /// <summary>
        /// Returns the wait before doubling it, and doubling stops once the value reaches 320.
        /// Starting at 5, calls return 5, 10, 20, 40, 80, 160, then 320 on every call until
        /// Connected fires.
        /// </summary>
        internal TimeSpan GetSleepInterval()
        {
            var interval = TimeSpan.FromSeconds(SleepSeconds);
            if (SleepSeconds < 320)
                SleepSeconds = SleepSeconds * 2;
            logger.Info($"{LoggerPrefix}: Next connect attempt in {interval.TotalSeconds} sec.");
            return interval;
        }
    }
}
