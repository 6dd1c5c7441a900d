/*
 * Chooses a transmission gear and engine speed that deliver a requested pump rate, and reports
 * whether the measured rate has reached its setpoint. Every calculation starts from the pump rpm
 * the rate needs and multiplies it by each gear's ratio to get the engine rpm for that gear. Gears
 * whose engine rpm falls outside LILL to RSUL are dropped. The rest are ranked by how they sit
 * against HILL and the gear's engage and disengage rpm. The shifting schedule on DeviceData
 * decides which ranking is used, and the green-zone min and max rates come from scanning rates
 * through the same calculation.
 */
using NLog;
using PumpControl;
using PumpControl.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using ShiftingSchedules = PumpControl.Models.DeviceData.ShiftingSchedules;

namespace PumpControl.Autorate
{
    public class Autorate
    {
        #region Vars
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The owning device, fixed by the constructor; every limit, ratio and setpoint below is
        /// read live through its DeviceData.
        /// </summary>
        Device device;
        /// <summary>
        /// A fraction, not a percent: 0.01 gives a green band of ±1% around HILL, so with HILL at
        /// 1800 rpm any engine rpm from 1782 to 1818 counts as green.
        /// </summary>
        static double rpm_gearSelection_green_range_percent = 0.01;
        /// <summary>
        /// The schedule seen at the last read of IsShiftingScheduleChanged_autoreset; the
        /// constructor seeds it so the first read reports no change.
        /// </summary>
        ShiftingSchedules oldShiftingSchedule;
        #endregion


        #region Props
        public delegate void SetRateEvent(double newRate_m3min);

        public List<RatePoint> RatePoints { get; set; } = new List<RatePoint>();

        /// <summary>
        /// These forward to DeviceData on every access, so changes made there take effect at the
        /// next calculation without rebuilding this object.
        /// </summary>
        public EngineData EngineData => device.DeviceData.EngineData;
        public TransmissionData TransmissionData => device.DeviceData.TransmissionData;
        public PumpData PumpData => device.DeviceData.PumpData;

        ShiftingSchedules ShiftingSchedule => device.DeviceData.ShiftingSchedule;
        public double PumpRateMin => device.DeviceData.PumpRateMin_m3min;
        public double PumpRateMax => device.DeviceData.PumpRateMax_m3min;
        /// <summary>
        /// The adjusted minimum is the floor every non-neutral request is clamped up to and the
        /// starting point of the green-zone scans.
        /// </summary>
        public double PumpRateMinAdjusted => device.DeviceData.PumpRateMinAdjusted_m3min;

        public bool IsGearReached()
        {
            return device.DeviceData.TransmissionRequestedGearIsSet;
        }

        /// <summary>
        /// Starts at -1, which no second-of-minute value matches, so the first read always writes a
        /// log line.
        /// </summary>
        int lastSecond = -1;
        public bool IsTargetRateSetpointReached
        {
            get
            {
                double setpoint = device.DeviceData.PumpRateSetpoint_m3min;
                double feedback = device.DeviceData.CalculatedPumpRateFeedback_m3min;

                bool greenZone = false;
                // Green means the setpoint is within ±1% of the feedback; with feedback 2.0
                // m3/min, setpoints from 1.98 to 2.02 pass, and with feedback 0 only a setpoint of
                // 0 passes.
                if (setpoint >= feedback * 0.99 && setpoint <= feedback * 1.01) greenZone = true; else greenZone = false;

                // Logging happens only when the seconds field of the clock differs from the last
                // logged one, so frequent polling writes at most about one line per second.
                if (DateTime.Now.Second != lastSecond)
                {
                    lastSecond = DateTime.Now.Second;
                    // The line records the green result, commanded and actual gear, engine load,
                    // speed control as a percent and as rpm, speed output and feedback, the output
                    // shaft speed that the commanded rpm and gear ratio imply next to the measured
                    // one, then setpoint and feedback, all rounded to 4 digits.
                    logger.Info($"{device.LogPrefix}{na.tf.Iw()}{greenZone}{na.tf.aG()}{na.tf.IX()}{device.DeviceData.GearControl}{na.tf.ag()}{device.DeviceData.TransmissionCurrentGearFeedback}{na.tf.aH()}{na.tf.Ix()}{Math.Round(device.DeviceData.EngineLoad.Value, 4)}{na.tf.IY()}{na.tf.Iy()}{Math.Round(device.DeviceData.EngineSpeedControl.Value, 4)}{na.tf.IZ()}{Math.Round(device.DeviceData.EngineData.RpmFromPercent(device.DeviceData.EngineSpeedControl.Value), 4)}{na.tf.Iz()}{Math.Round(device.DeviceData.EngineSpeedSetpointOutput.Value, 4)}{na.tf.IZ()}{Math.Round(device.DeviceData.EngineSpeed.Value, 4)}{na.tf.iA()}{na.tf.ia()}{Math.Round(device.DeviceData.EngineData.RpmFromPercent(device.DeviceData.EngineSpeedControl.Value) / device.DeviceData.TransmissionData.Ratio(device.DeviceData.GearControl), 4)}{na.tf.Ii()}{Math.Round(device.DeviceData.TransmissionOutputSpeed.Value, 4)}{na.tf.aH()}{na.tf.iB()}{Math.Round(setpoint, 4)}{na.tf.Ii()}{Math.Round(feedback, 4)}");
                }

                return greenZone;
            }
        }

        public bool IsShiftingScheduleChanged_autoreset
        {
            get
            {
                // Reading this consumes the change: the stored schedule is updated, so it returns
                // true once per change and false on later reads, and only one caller should poll
                // it.
                bool yes = ShiftingSchedule != oldShiftingSchedule;
                oldShiftingSchedule = ShiftingSchedule;
                return yes;
            }
        }


        /// <summary>
        /// If gear changes schould not be maximized, return DateTime.MinValue, otherwise return last gear max change
        /// </summary>
        DateTime maxGearChangedTime = DateTime.MinValue;
        public DateTime MaxGearChangedTime
        {
            get { return maxGearChangedTime; }
            set { maxGearChangedTime = value; }
        }

        private AutorateSettings autorateSettings;
        public AutorateSettings AutorateSettings
        {
            get { return autorateSettings; }
            set { autorateSettings = value; }

        }
        #endregion


        #region Constructor

        /// <summary>
        /// The constructor copies the settings' shifting schedule into DeviceData and then records
        /// it as the old value, so a schedule set at start-up is not seen as a change.
        /// </summary>
        public Autorate(Device device) 
        {
            this.device = device;

            this.AutorateSettings = device.MultiPumpControl.Settings.AutorateSettings;
            device.DeviceData.ShiftingSchedule = device.MultiPumpControl.Settings.AutorateSettings.ShiftingSchedule;
            this.oldShiftingSchedule = device.DeviceData.ShiftingSchedule; //reset
            
            // The handler stays subscribed for the life of DeviceData, because nothing here
            // removes it.
            device.DeviceData.GearMaxChanged += DeviceData_GearMaxChanged;
        }

        private void DeviceData_GearMaxChanged()
        {
            logger.Warn($"{device.LogPrefix}{na.tf.ib()}{device.DeviceData.GearControlMax}");
            // Stored in UTC, while the setpoint logging reads local time, so anything comparing
            // against this value must use UtcNow.
            maxGearChangedTime = DateTime.UtcNow;
        }
        #endregion





        /// <summary>
        /// Walks up from the adjusted minimum in RateBaseStep increments and returns the first rate
        /// whose calculation yields result 1; if none is green, the minimum itself is returned.
        /// </summary>
        public double GetGreenZoneMinRate()
        {
            //try to find the lowest rate in the green zone
            for (double Qrate = PumpRateMinAdjusted; Qrate <= PumpRateMax; Qrate += device.DeviceData.RateBaseStep)
            {
                // The result depends on the current shifting schedule and GearControlMax, so the
                // green-zone limits move when either changes.
                int returnTypeToInt = CalculateGearAndThrottle(Qrate, out _, out _, false);
                if (returnTypeToInt == 1/*green*/) return Qrate;
            }
            //if green not reached, return min allowed rate
            return PumpRateMinAdjusted;
        }

        #region RangeSettings

        #region General
        public double GetSecondGearDisengageRate()
        {
            // Dividing gear 2's disengage engine rpm by its ratio gives the output shaft rpm at
            // that point, which the pump data turns into a rate.
            return PumpData.Rate_m3min(TransmissionData.DisengageRpm(2) / TransmissionData.Ratio(2));
        }

        /// <summary>
        /// Rate for max rpm in Sport shifting schedule, green zone max rate in other shifting schedules
        /// </summary>
        public double GetMaxRate()
        {
            // In Sport the upper limit is simply the pump maximum; the other schedules cap it at
            // the highest green rate.
            if (device.DeviceData.ShiftingSchedule == ShiftingSchedules.Sport) return PumpRateMax;
            else return GetGreenZoneMaxRate();
        }

        #endregion

        #region Max Rate

        /// <summary>
        /// The mirror of GetGreenZoneMinRate: steps down from PumpRateMax and stops at the first
        /// green rate, falling back to PumpRateMax.
        /// </summary>
        public double GetGreenZoneMaxRate()
        {
            //try to find the highest rate in the green zone
            for (double Qrate = PumpRateMax; Qrate >= PumpRateMinAdjusted; Qrate -= device.DeviceData.RateBaseStep)
            {
                int returnTypeToInt = CalculateGearAndThrottle(Qrate, out _, out _, false);
                if (returnTypeToInt == 1/*green*/) return Qrate;
            }
            //if green not reached, return max allowed rate
            return PumpRateMax;
        }
        #endregion


        #endregion



        /// <summary>
        /// Returns the range code of the chosen gear: 0 neutral, 1 green, 2 engage to RSUL, 3
        /// disengage to engage, 4 working range, -1 no gear in the safe band; the out values hold
        /// gear and engine rpm.
        /// </summary>
        public int CalculateGearAndThrottle(double newRate_m3min, out short requiredGear, out int requiredEngineSpeed, bool setRateToMinIfNeutral = true)
        {
            // Any rate at or below 0.001 m3/min is treated as a stop: gear 0 with the engine at
            // LILL.
            if (newRate_m3min <= 0.001)
            {
                requiredGear = 0;
                requiredEngineSpeed = (int)EngineData.LILL_rpm;
                return 0;
            }

            // Small positive requests are raised to the adjusted minimum, so a request of 0.01
            // below that floor is calculated as the floor.
            if (newRate_m3min <= PumpRateMinAdjusted)
            {
                newRate_m3min = PumpRateMinAdjusted;
            }


            // Only Sport has its own ranking; every other schedule goes through the normal path.
            if (ShiftingSchedule == ShiftingSchedules.Sport)
                return CalculateGearAndThrottleRateSport(newRate_m3min, out requiredGear, out requiredEngineSpeed);
            else
                return CalculateGearAndThrottleRateNormal(newRate_m3min, out requiredGear, out requiredEngineSpeed);

        }

        bool isRateEqual(double a, double b, int roundDigits)
        {
            return Math.Round(a, roundDigits) >= Math.Round(b, roundDigits);
        }



        /// <summary>
        /// Selects the gear by range: green first, then engage range below HILL, engage range above HILL, disengage range, working range
        /// </summary>
        /// <returns>-1 no gear found, 1 - targetrange green, 2 - between engage rpm and RSUL, 3 - between disengage rpm and engage rpm, 4 - working range </returns>
        private int CalculateGearAndThrottleRateNormal(double newRate, out short requiredGear, out int requiredEngineSpeed)
        {
            // Each tuple holds range code, gear, engine rpm truncated to int, and engine rpm minus
            // HILL.
            List<Tuple<int, short, int, int>> candidates = new List<Tuple<int, short, int, int>>();

            // Pump rpm is computed once; each gear's engine rpm is then this value times the
            // gear's ratio.
            double pumpRpmNeeded = PumpData.RPM(newRate);    //calculates needed pump rpm for set rate

            //calculate engine rpm for each gear for required pump rate
            for (int gear = 1; gear <= TransmissionData.NumberOfGears; gear++)
            {
                // Gears are tried in ascending order, so the first gear above GearControlMax ends
                // the loop and no higher gear is considered.
                if (gear > device.DeviceData.GearControlMax)
                {
                    break;
                }

                // Example: a rate needing 450 pump rpm gives 1800 engine rpm at ratio 4.0 and 1350
                // at ratio 3.0; truncation to int drops the fraction before classification.
                var engineRpmForGearNeedForOutputToPump = (int)(pumpRpmNeeded * TransmissionData.Ratio(gear));  //n1 = n2 / (n2/n1)

                double engageRpm = TransmissionData.EngageRpm(gear);
                double disengageRpm = TransmissionData.DisengageRpm(gear);
                // A gear is a candidate only if its engine rpm lies within LILL to RSUL inclusive;
                // all classification happens inside this band.
                if (engineRpmForGearNeedForOutputToPump >= EngineData.LILL_rpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)  //test if rpm in LILL - RSUL engine safe range
                {
                    int returnTypeToInt = -1;

                    
                    // The tests run in order, so a green rpm that is also above the engage rpm is
                    // still coded 1, and code 4 covers LILL up to just below the disengage rpm.
                    if (Math.Abs(engineRpmForGearNeedForOutputToPump - EngineData.HILL_rpm) <= rpm_gearSelection_green_range_percent * EngineData.HILL_rpm) returnTypeToInt = 1;  //HILL_rpm +- rpm_gearSelection_hillrange
                    else if (engineRpmForGearNeedForOutputToPump >= engageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm) returnTypeToInt = 2;
                    else if (engineRpmForGearNeedForOutputToPump >= disengageRpm && engineRpmForGearNeedForOutputToPump < engageRpm) returnTypeToInt = 3;
                    else returnTypeToInt = 4;

                    // A negative difference means the engine would run below HILL; the selection
                    // below uses both its sign and its size.
                    int hillrpmDif = (int)(engineRpmForGearNeedForOutputToPump - EngineData.HILL_rpm);  //for sorting needs
                    candidates.Add(new Tuple<int, short, int, int>(returnTypeToInt, (short)gear, engineRpmForGearNeedForOutputToPump, hillrpmDif));
                }
            }

            if (candidates.Any())
            {
                // Tiers are tried in strict order: green, then engage-range gears at or below
                // HILL, then engage-range gears above HILL, then the disengage band, then the
                // working range, so a worse tier is used only when every better one is empty.
                var rangeSelected = candidates.Where(wp => wp.Item1 == 1);
                if (!rangeSelected.Any()) rangeSelected = candidates.Where(wp => wp.Item1 == 2 && wp.Item4 <= 0);
                if (!rangeSelected.Any()) rangeSelected = candidates.Where(wp => wp.Item1 == 2 && wp.Item4 > 0);
                if (!rangeSelected.Any()) rangeSelected = candidates.Where(wp => wp.Item1 == 3);
                if (!rangeSelected.Any()) rangeSelected = candidates.Where(wp => wp.Item1 == 4);
                if (rangeSelected.Any())
                {
                    // Inside the chosen tier the gear nearest HILL wins; on a tie MinBy keeps the
                    // first, which is the lower gear because candidates were added in ascending
                    // gear order.
                    var selectedCandidate = rangeSelected.MinBy(wp => { return Math.Abs(wp.Item4); });
                    // Item1 of every candidate is 1 to 4, so this test passes for any selected
                    // tuple.
                    if (selectedCandidate.Item1 != 0 || selectedCandidate.Item2 != 0 || selectedCandidate.Item3 != 0 || selectedCandidate.Item4 != 0)
                    {
                        requiredGear = selectedCandidate.Item2;
                        requiredEngineSpeed = selectedCandidate.Item3;
                        return selectedCandidate.Item1;
                    }
                }
            }


            //not found reasonable range or any reasonable gear while (device.IsPumpModeSet) is true
            requiredGear = 0;
            // Reached when no permitted gear puts the engine between LILL and RSUL, for example
            // when the rate needs more than RSUL in the highest permitted gear.
            requiredEngineSpeed = (int)EngineData.LILL_rpm;
            return -1;

        }

        /// <summary>
        /// Finds the gear with the highest engine rpm in the LILL - RSUL engine safe range
        /// </summary>
        private int CalculateGearAndThrottleRateSport(double newRate, out short requiredGear, out int requiredEngineSpeed)
        {
            // Same tuples as the normal path, except the last item measures the distance to RSUL
            // instead of HILL.
            List<Tuple<int, short, int, int>> candidates = new List<Tuple<int, short, int, int>>();

            double pumpRpmNeeded = PumpData.RPM(newRate);    //calculates needed pump rpm for set rate

            //calculate engine rpm for each gear for required pump rate
            for (int gear = 1; gear <= TransmissionData.NumberOfGears; gear++)
            {
                if (gear > device.DeviceData.GearControlMax)
                {
                    break;
                }

                // Unlike the normal path, classification uses the exact double rpm; it is
                // truncated only when stored in the tuple.
                double engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(gear);  //n1 = n2 / (n2/n1)

                double engageRpm = TransmissionData.EngageRpm(gear);
                double disengageRpm = TransmissionData.DisengageRpm(gear);
                if (engineRpmForGearNeedForOutputToPump >= EngineData.LILL_rpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)  //test if rpm in LILL - RSUL engine safe range
                {
                    int returnTypeToInt = -1;

                    if (Math.Abs(engineRpmForGearNeedForOutputToPump - EngineData.HILL_rpm) <= rpm_gearSelection_green_range_percent * EngineData.HILL_rpm) returnTypeToInt = 1;  //HILL_rpm +- rpm_gearSelection_hillrange
                    else if (engineRpmForGearNeedForOutputToPump >= engageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm) returnTypeToInt = 2;
                    else if (engineRpmForGearNeedForOutputToPump >= disengageRpm && engineRpmForGearNeedForOutputToPump < engageRpm) returnTypeToInt = 3;
                    else returnTypeToInt = 4;

                    // Every candidate is at or below RSUL, so this difference is zero or negative,
                    // and its smallest magnitude marks the highest engine rpm.
                    int rsulRpmDif = (int)(engineRpmForGearNeedForOutputToPump - EngineData.RSUL_rpm);  //for sorting needs
                    candidates.Add(new Tuple<int, short, int, int>(returnTypeToInt, (short)gear, (int)engineRpmForGearNeedForOutputToPump, rsulRpmDif));
                }
            }

            if (candidates.Any())
            {
                // Range codes play no part in choosing the gear here; they are only reported, so
                // Sport can return 3 or 4 while a green gear existed.
                var selectedCandidate = candidates.MinBy(wp => { return Math.Abs(wp.Item4); });  //the highest rpm, closest to RSUL
                if (selectedCandidate.Item1 != 0 || selectedCandidate.Item2 != 0 || selectedCandidate.Item3 != 0 || selectedCandidate.Item4 != 0)
                {
                    requiredGear = selectedCandidate.Item2;
                    requiredEngineSpeed = selectedCandidate.Item3;
                    return selectedCandidate.Item1;
                }
            }

            //not found reasonable range or any reasonable gear while (device.IsPumpModeSet) is true
            requiredGear = 0;
            requiredEngineSpeed = (int)EngineData.LILL_rpm;
            return -1;
        }

        /// <summary>
        /// Finds the gear high enough for requested pump rate
        /// </summary>
        private int CalculateGearAndThrottleRateSequential(double newRate, out short requiredGear, out int requiredEngineSpeed)
        {
            // Each phase below scans gears from the highest number down and returns the first
            // match, so higher gears win inside every phase.
            double pumpRpmNeeded = PumpData.RPM(newRate);    //calculates needed pump rpm for set rate


            int i;
            double engineRpmForGearNeedForOutputToPump;

            // Green phase: no LILL or RSUL test is needed, because the band around HILL decides
            // alone.
            for (i = TransmissionData.NumberOfGears; i >= 1; i--)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                //HILL 
                if (Math.Abs(engineRpmForGearNeedForOutputToPump - EngineData.HILL_rpm) <= rpm_gearSelection_green_range_percent * EngineData.HILL_rpm)  //HILL_rpm +- rpm_gearSelection_hillrange
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 1;
                }
            }


            //Alarm Range
            for (i = TransmissionData.NumberOfGears; i >= 1; i--)
            {
                // First code-2 phase: engage rpm up to HILL, so a gear running at or below HILL is
                // preferred to one above it.
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                double engageRpm = TransmissionData.EngageRpm(i);
                if (engineRpmForGearNeedForOutputToPump >= engageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.HILL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 2;
                }
            }

            // Second code-2 phase widens the band to RSUL; it only finds gears running above HILL,
            // because the first phase already took the rest.
            for (i = TransmissionData.NumberOfGears; i >= 1; i--)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                double engageRpm = TransmissionData.EngageRpm(i);
                if (engineRpmForGearNeedForOutputToPump >= engageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 2;
                }
            }


            //Not in range
            for (i = TransmissionData.NumberOfGears; i >= 1; i--)
            {
                // Code 3 accepts anything from the disengage rpm to RSUL, so it covers rpm that
                // did not reach the engage rpm.
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                double disengageRpm = TransmissionData.DisengageRpm(i);
                if (engineRpmForGearNeedForOutputToPump >= disengageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 3;
                }
            }

            //Working Range
            if (newRate < GetSecondGearDisengageRate())
            {
                // Below the rate at which gear 2 disengages, gear 1 is tried first if its rpm is
                // within LILL to RSUL.
                double engineRpmForGearNeedForOutputToPump1 = pumpRpmNeeded * TransmissionData.Ratio(1);  //n1 = n2 / (n2/n1)
                if (engineRpmForGearNeedForOutputToPump1 >= EngineData.LILL_rpm && engineRpmForGearNeedForOutputToPump1 <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)1;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump1;
                    return 4;
                }
            }


            // Last scan accepts any gear within the safe band, again highest gear first.
            for (i = TransmissionData.NumberOfGears; i >= 1; i--)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                if (engineRpmForGearNeedForOutputToPump >= EngineData.LILL_rpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 4;
                }
            }

            //not found reasonable range or any reasonable gear while (device.IsPumpModeSet) is true
            int gear = 1;
            // Gear 1 was already tested against the same band in the scan above, so this branch
            // ends with the -1 result.
            double engineRpm = pumpRpmNeeded * TransmissionData.Ratio(gear);  //n1 = n2 / (n2/n1)

            if (engineRpm >= EngineData.LILL_rpm && engineRpm <= EngineData.RSUL_rpm)
            {
                requiredGear = (short)gear;
                requiredEngineSpeed = (int)engineRpm;
                return 4;
            }
            else
            {
                requiredGear = 0;
                requiredEngineSpeed = (int)EngineData.LILL_rpm;
                return -1;
            }

        }

        private int CalculateGearAndThrottleRateEco(double newRate, out short requiredGear, out int requiredEngineSpeed) // Eco =>

        {
            // The ranking mirrors the sequential one, but every scan starts at gear 1 and moves
            // up, so lower gears win inside each phase.
            double pumpRpmNeeded = PumpData.RPM(newRate);    //calculates needed pump rpm for set rate


            int i;
            double engineRpmForGearNeedForOutputToPump;

            for (i = 1; i <= TransmissionData.NumberOfGears; i++)
            {

                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                //HILL 
                if (Math.Abs(engineRpmForGearNeedForOutputToPump - EngineData.HILL_rpm) <= rpm_gearSelection_green_range_percent * EngineData.HILL_rpm)  //HILL_rpm +- rpm_gearSelection_hillrange
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 1;
                }
            }


            //Alarm Range
            for (i = 1; i <= TransmissionData.NumberOfGears; i++)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                // Strictly above HILL up to RSUL is coded 2 here; there is no separate
                // at-or-below-HILL phase as in the sequential ranking.
                if (engineRpmForGearNeedForOutputToPump > EngineData.HILL_rpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 2;
                }
            }

            for (i = 1; i <= TransmissionData.NumberOfGears; i++)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                double engageRpm = TransmissionData.EngageRpm(i);
                // Strict comparisons: an rpm exactly at the engage value fails this test and falls
                // through to the disengage phase.
                if (engineRpmForGearNeedForOutputToPump > engageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 2;
                }
            }


            //Not in range
            for (i = 1; i <= TransmissionData.NumberOfGears; i++)
            {
                engineRpmForGearNeedForOutputToPump = pumpRpmNeeded * TransmissionData.Ratio(i);  //n1 = n2 / (n2/n1)

                double disengageRpm = TransmissionData.DisengageRpm(i);
                // As above, an rpm exactly at the disengage value does not qualify for code 3.
                if (engineRpmForGearNeedForOutputToPump > disengageRpm && engineRpmForGearNeedForOutputToPump <= EngineData.RSUL_rpm)
                {
                    requiredGear = (short)i;
                    requiredEngineSpeed = (int)engineRpmForGearNeedForOutputToPump;
                    return 3;
                }
            }

            //Working Range
            int gear = 1;
            // Only gear 1 is tried for the working range; if it is outside LILL to RSUL the result
            // is -1.
            double engineRpm = pumpRpmNeeded * TransmissionData.Ratio(gear);  //n1 = n2 / (n2/n1)

            if (engineRpm >= EngineData.LILL_rpm && engineRpm <= EngineData.RSUL_rpm)
            {
                requiredGear = (short)gear;
                requiredEngineSpeed = (int)engineRpm;
                return 4;
            }
            else
            {
                requiredGear = 0;
                requiredEngineSpeed = (int)EngineData.LILL_rpm;
                return -1;
            }

        }

        double GetEngRpmMaxPerGear(int gear)
        {
            double highestEngRpm = EngineData.HILL_rpm;

            // Gives the pump rate produced when the engine runs at HILL in the given gear; for
            // example HILL 1800 at ratio 4.0 means 450 pump rpm passed to Rate_m3min.
            double rateForMaxGearRatio = PumpData.Rate_m3min((highestEngRpm / TransmissionData.Ratio(gear)));

            return rateForMaxGearRatio;
        }

        double GetRateMaxPerGear(int gear)
        {
            // Same conversion at RSUL, giving the highest rate the gear can deliver inside the
            // safe band; RSUL 2100 at ratio 3.0 means 700 pump rpm.
            double rpm1 = EngineData.RSUL_rpm;
            double rateForMaxGearRatio = PumpData.Rate_m3min((rpm1 / TransmissionData.Ratio(gear)));
            return rateForMaxGearRatio;
        }
    }
}
