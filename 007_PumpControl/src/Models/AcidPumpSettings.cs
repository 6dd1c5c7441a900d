/*
 * Holds the settings for one extension device. It builds on the shared device-settings base and
 * adds a fixed simulator port, a pump number, a window index, an automatic shut-down flag, and a
 * low-flow limit with its timeout.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Runtime.CompilerServices;

#pragma warning disable CS8618 // Set by deserialization

namespace PumpControl.Models
{
    public class AcidPumpSettings : ExtensionDeviceSettingsBase
    {
        /// <summary>
        /// Overrides the base value with a get-only constant, so settings data cannot change this
        /// port.
        /// </summary>
        public override int SimulatorPort => 5305;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int acidBoostPumpControlPumpNumber;
        public int AcidBoostPumpControlPumpNumber
        {
            get { return acidBoostPumpControlPumpNumber; }
            set { acidBoostPumpControlPumpNumber = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int windowIndex;

        public int WindowIndex
        {
            get { return windowIndex; }
            set { windowIndex = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool autoShutDown;
        public bool AutoShutDown
        {
            get { return autoShutDown; }
            set { autoShutDown = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float lowFlowrateLimit = 2.6f;
        public float LowFlowrateLimit
        {
            get { return lowFlowrateLimit; }
            set { lowFlowrateLimit = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int lowFlowrateTimeoutSec = 5;
        public int LowFlowrateTimeoutSec
        {
            get { return lowFlowrateTimeoutSec; }
            set { lowFlowrateTimeoutSec = value; }
        }
    }
}
