/*
 * Carries the working state of one pump for the autorate logic: its device and AutorateSettings,
 * current gear and engine speed, the speed and shift request flags read by the LocalMemory
 * filters, the ControlIndex assigned by ControlOrder, and the ZeroSetpoint flag read by
 * DistributeRate.
 */
using PumpControl.Models;
using System;

namespace PumpControl.Autorate
{
    public class PumpParameters
    {
        private Device device;
        private AutorateSettings settings;
        private float engineSpeed;
        private short gear;
        private bool shiftUp;
        private bool shiftDown;
        private bool speedUp;
        private bool speedDown;
        private double rateIncrease;
        private int controlIndex;
        private DateTime previousMaxGearChanged = new DateTime();
        private bool zeroSetpoint;
        private int manualGearControlMax;

        public PumpParameters(AutorateSettings settings)
        {
            Settings = settings;
        }

        // Properties with getters and setters
        public Device Device { get => device; set => device = value; }
        public AutorateSettings Settings { get => settings; set => settings = value; }
        public float EngineSpeed { get => engineSpeed; set => engineSpeed = value; }
        public short Gear { get => gear; set => gear = value; }
        public bool ShiftUp { get => shiftUp; set => shiftUp = value; }
        public bool ShiftDown { get => shiftDown; set => shiftDown = value; }
        public bool SpeedUp { get => speedUp; set => speedUp = value; }
        public bool SpeedDown { get => speedDown; set => speedDown = value; }
        public double RateIncrease { get => rateIncrease; set => rateIncrease = value; }
        public DateTime PreviousMaxGearChanged { get => previousMaxGearChanged; set => previousMaxGearChanged = value; }
        /// <summary>
        /// True for IgnorePumpTime seconds after PreviousMaxGearChanged, compared against UtcNow,
        /// so that time must be stored in UTC. A change at time t with a setting of 30 keeps the
        /// pump ignored until t + 30 s. With the default MinValue the result is false.
        /// </summary>
        public bool IgnorePump { get => PreviousMaxGearChanged.AddSeconds(Settings.IgnorePumpTime) > DateTime.UtcNow; }
        public int ControlIndex { get => controlIndex; set => controlIndex = value; }
        public bool ZeroSetpoint { get => zeroSetpoint; set => zeroSetpoint = value; }
        public int ManualGearControlMax { get => manualGearControlMax; set => manualGearControlMax = value; }
    }
}
