/*
 * Holds the autorate state for one pump group: the pump list, plus timestamps and the pressure and
 * rate before and after the last change. All are plain get/set properties that the control logic
 * reads and updates. Derived properties filter the list to pumps in Autorate work mode and order
 * them by gear and then ControlIndex, so each speed, shift or reduce step walks its candidate
 * pumps in a fixed priority. Each derived list is rebuilt on every access.
 */
using PumpControl.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PumpControl.Autorate
{
    public class LocalMemory
    {
        /// <summary>
        /// The backing fields are hidden from the debugger, so only the public properties appear
        /// when inspecting an instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string group = null;
        /// <summary>
        /// new DateTime() is DateTime.MinValue, so each timestamp reads as long past until it is
        /// first set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime previousShiftUp = new DateTime();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime previousShiftDown = new DateTime();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime previousPressureTooHigh = new DateTime();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime previousChangeTime = new DateTime();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime previousReduceTime = new DateTime();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double pressureBeforeLastChange = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double pressureAfterLastChange = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double rateBeforeLastChange = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double rateAfterLastChange = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool checkPressureAfterChange = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double previousPressurePerRateChange = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<PumpParameters> pumpsParameters = new List<PumpParameters>();

        public bool IsChanged = false;


        public string Group { get => group; set => group = value; }
        public DateTime PreviousShiftUp { get => previousShiftUp; set => previousShiftUp = value; }
        public DateTime PreviousShiftDown { get => previousShiftDown; set => previousShiftDown = value; }
        public DateTime PreviousPressureTooHigh { get => previousPressureTooHigh; set => previousPressureTooHigh = value; }
        public DateTime PreviousChangeTime { get => previousChangeTime; set => previousChangeTime = value; }
        public DateTime PreviousReduceTime { get => previousReduceTime; set => previousReduceTime = value; }
        public double PressureBeforeLastChange { get => pressureBeforeLastChange; set => pressureBeforeLastChange = value; }
        public double PressureAfterLastChange { get => pressureAfterLastChange; set => pressureAfterLastChange = value; }
        public double RateBeforeLastChange { get => rateBeforeLastChange; set => rateBeforeLastChange = value; }
        public double RateAfterLastChange { get => rateAfterLastChange; set => rateAfterLastChange = value; }
        public bool CheckPressureAfterChange { get => checkPressureAfterChange; set => checkPressureAfterChange = value; }
        public double PreviousPressurePerRateChange { get => previousPressurePerRateChange; set => previousPressurePerRateChange = value; }
        /// <summary>
        /// Setting this replaces the list for every caller holding this LocalMemory; ControlOrder
        /// sorts it in place.
        /// </summary>
        public List<PumpParameters> PumpsParameters { get => pumpsParameters; set => pumpsParameters = value; }
        /// <summary>
        /// Each access builds a new list of pumps that are in Autorate mode, not on HoldAutorate
        /// and flagged SpeedUp, lowest gear first and ties broken by ControlIndex. The pump objects
        /// are shared with PumpsParameters, so changes made through this list show there too.
        /// </summary>
        public List<PumpParameters> PumpsParametersToSpeedUp { get => PumpsParameters.Where(i => (i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate) && !i.Device.DeviceData.HoldAutorate && i.SpeedUp).OrderBy(i => i.Gear).ThenBy(i => i.ControlIndex).ToList(); }
        public List<PumpParameters> PumpsParametersToSpeedDown { get => PumpsParameters.Where(i => (i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate) && !i.Device.DeviceData.HoldAutorate && i.SpeedDown).OrderBy(i => i.Gear).ThenBy(i => i.ControlIndex).ToList(); }
        public List<PumpParameters> PumpsParametersToShiftUp { get => PumpsParameters.Where(i => (i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate) && !i.Device.DeviceData.HoldAutorate && i.ShiftUp).OrderBy(i => i.Gear).ThenBy(i => i.ControlIndex).ToList(); }
        /// <summary>
        /// Shift down reverses the gear order, so the pump in the highest gear is picked first.
        /// </summary>
        public List<PumpParameters> PumpsParametersToShiftDown { get => PumpsParameters.Where(i => (i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate) && !i.Device.DeviceData.HoldAutorate && i.ShiftDown).OrderByDescending(i => i.Gear).ThenBy(i => i.ControlIndex).ToList(); }
        /// <summary>
        /// This list ignores HoldAutorate and the request flags: it takes every Autorate pump whose
        /// GearControl is at least 1, highest gear first.
        /// </summary>
        public List<PumpParameters> PumpsParametersToReduceRateAndPressure { get => PumpsParameters.Where(i => (i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate) && i.Device.DeviceData.GearControl >= 1).OrderByDescending(i => i.Gear).ThenBy(i => i.ControlIndex).ToList(); }
        public bool AnyInAutorateMode { get => PumpsParameters.Any(i => i.Device.DeviceData.WorkMode == Models.DeviceData.WorkModes.Autorate); }
        /// <summary>
        /// Counts every pump in the list, whatever its work mode.
        /// </summary>
        public int NumberOfAcivePumps { get => PumpsParameters.Count(); }
        /// <summary>
        /// Only Group is set here; the pump list starts empty.
        /// </summary>
        public LocalMemory(string group)
        {
            Group = group;
        }
    }
}
