/*
 * The autorate of the pump groups: the treatment pressure, holding a group, and the combined
 * rate setpoint of a group split among its pumps in autorate. DistributeRate gives each pump an
 * equal share within its limits, RatePointGenerator lists the rates near each share that the pump
 * reaches in a good gear, and RateSequenceGenerator picks one rate per pump whose total best
 * matches the setpoint. Each pump then gets the gear and engine speed of its rate, unless it is
 * held. While any pump is in autorate a loop keeps doing so, so a released hold takes effect.
 * The rate rules themselves live in Autorate/**.
 */
using NLog;
using PumpControl.Autorate;
using PumpControl.Models;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl
{
    public class AutorateControl
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly MultiPumpControl multiPumpControl;
        /// <summary>
        /// One per group, locked while its setpoints are recalculated.
        /// </summary>
        private readonly Dictionary<string, LocalMemory> localMemories = new Dictionary<string, LocalMemory>();
        private CancellationTokenSource loopCancellation;

        public double TreatmentPressure { get; set; }

        private AutorateSettings Settings => multiPumpControl.Settings.AutorateSettings;

        public AutorateControl(MultiPumpControl multiPumpControl)
        {
            this.multiPumpControl = multiPumpControl;
        }

        /// <summary>
        /// Sum of the adjusted minimum rates of the group's pumps that are not held at zero.
        /// </summary>
        public static double GetMinRate(LocalMemory localMemory)
        {
            return localMemory.PumpsParameters.Where(p => !p.ZeroSetpoint).Sum(p => p.Device.Autorate.PumpRateMinAdjusted);
        }

        public static double GetMaxRate(LocalMemory localMemory)
        {
            return localMemory.PumpsParameters.Where(p => !p.ZeroSetpoint).Sum(p => p.Device.Autorate.GetMaxRate());
        }

        public void HoldAllPumps(string group)
        {
            foreach (var device in multiPumpControl.ActiveDevicesInGroup(group))
                device.DeviceData.HoldAutorate = true;
            logger.Info($"Autorate: all pumps of group {group} held");
        }

        /// <summary>
        /// Starts the loop when a pump has entered autorate, and stops it when none is left.
        /// </summary>
        public void StartOrStop()
        {
            bool anyInAutorate = multiPumpControl.ActiveDevicesOnlyPumps.Any(d => d.DeviceData.WorkMode == DeviceData.WorkModes.Autorate);
            lock (localMemories)
            {
                if (anyInAutorate && loopCancellation == null)
                {
                    loopCancellation = new CancellationTokenSource();
                    _ = RunAsync(loopCancellation.Token);
                    logger.Info("Autorate started");
                }
                else if (!anyInAutorate && loopCancellation != null)
                {
                    loopCancellation.Cancel();
                    loopCancellation = null;
                    logger.Info("Autorate stopped");
                }
            }
        }

        /// <summary>
        /// Every RateOrRmpChangeDelay seconds, each pump in autorate that is not held gets the gear
        /// and engine speed of its rate setpoint.
        /// </summary>
        private async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                foreach (var device in multiPumpControl.ActiveDevicesOnlyPumps.Where(d => d.DeviceData.WorkMode == DeviceData.WorkModes.Autorate && !d.DeviceData.HoldAutorate))
                {
                    try
                    {
                        ApplyRateSetpoint(device);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"{device.LogPrefix}Autorate failed");
                    }
                }
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, Settings.RateOrRmpChangeDelay)), token);
                }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// Sends the gear and engine speed (as a percent of LILL to RSUL) that give the pump its
        /// rate setpoint, when they change or while the measured rate has not reached it.
        /// </summary>
        private static void ApplyRateSetpoint(Device device)
        {
            var data = device.DeviceData;
            device.Autorate.CalculateGearAndThrottle(data.PumpRateSetpoint_m3min, out short gear, out int engineSpeed);
            bool reached = device.Autorate.IsTargetRateSetpointReached;
            if (gear == data.GearControlAutorateSetpoint && engineSpeed == data.EngineSpeedAutorateSetpoint && reached)
                return;
            data.GearControlAutorateSetpoint = gear;
            data.EngineSpeedAutorateSetpoint = engineSpeed;
            device.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.SetGear, gear));
            device.DeviceCommands.SendCommand(new CommandModel(Commands.DeviceCommands.Commands.EngineSpeed, data.EngineData.PercentFromRpm(engineSpeed)));
        }

        /// <summary>
        /// Limits a link has not set come from the unit's engine, transmission and pump data: the
        /// lowest rate is gear 1 at LILL, the highest the top allowed gear at RSUL, and the rate
        /// step is the base step of the pump's rate unit.
        /// </summary>
        private static void SetRateLimits(DeviceData data)
        {
            if (data.GearControlMaxBoth <= 0) data.GearControlMaxBoth = data.GearControlMax;
            if (data.RateBaseStep <= 0) data.RateBaseStep = Helper.GetRateBaseStep(data.PumpRate.Unit);
            if (data.PumpRateMin_m3min <= 0) data.PumpRateMin_m3min = data.PumpData.Rate_m3min(data.EngineData.LILL_rpm / data.TransmissionData.Ratio(1));
            if (data.PumpRateMinAdjusted_m3min <= 0) data.PumpRateMinAdjusted_m3min = data.PumpRateMin_m3min;
            if (data.PumpRateMax_m3min <= 0) data.PumpRateMax_m3min = data.PumpData.Rate_m3min(data.EngineData.RSUL_rpm / data.TransmissionData.Ratio(data.GearControlMaxBoth));
        }

        /// <summary>
        /// Splits a new combined rate setpoint of the group among its pumps in autorate. A mode of
        /// GreaterOrEqual looks for a total at or above the setpoint, LowerOrEqual at or below.
        /// Without force a pump keeps its gear in the direction of the change. Held pumps get
        /// their new setpoints but keep their gear and engine speed until the hold is released.
        /// </summary>
        public void RecalculateRateSetpoints(string group, double rateSetpoint_m3min, ComparisonMode comparisonMode, bool force)
        {
            LocalMemory localMemory;
            lock (localMemories)
            {
                if (!localMemories.TryGetValue(group ?? "", out localMemory))
                    localMemories[group ?? ""] = localMemory = new LocalMemory(group);
            }
            lock (localMemory)
            {
                localMemory.PumpsParameters = multiPumpControl.ActiveDevicesInGroup(group)
                    .Where(d => d.DeviceData.WorkMode == DeviceData.WorkModes.Autorate)
                    .Select(d => new PumpParameters(Settings) { Device = d, ZeroSetpoint = d.DeviceData.ZeroSetpoint })
                    .ToList();
                if (localMemory.PumpsParameters.Count == 0)
                    return;
                foreach (var pump in localMemory.PumpsParameters)
                    SetRateLimits(pump.Device.DeviceData);
                ControlOrder.SetAndSortByControlIndexes(localMemory, multiPumpControl.ConnectedPumps.Length, Settings.ControlOrderMode);

                double[] shares = DistributeRate.TryGetSequence(localMemory, rateSetpoint_m3min);
                int count = localMemory.PumpsParameters.Count;
                RateSequence sequence = null;
                // Gray points are tried only when green ones give no complete mix.
                foreach (bool allowAllZones in new[] { false, true })
                {
                    for (int i = 0; i < count; i++)
                    {
                        int numberOfPoints = RatePointGenerator.GetMaxNumberOfPointsToGenerate(i, count, out bool allowGray);
                        localMemory.PumpsParameters[i].Device.Autorate.RatePoints = RatePointGenerator.GetRatePoints(localMemory.PumpsParameters[i].Device,
                            shares[i], numberOfPoints, allowGray, allowAllZones, comparisonMode, !force);
                    }
                    sequence = RateSequenceGenerator.GetBestCombination(localMemory, shares.Sum(), comparisonMode);
                    if (sequence != null) break;
                }

                for (int i = 0; i < count; i++)
                {
                    var pump = localMemory.PumpsParameters[i];
                    // Without a complete mix each pump keeps its plain share.
                    double rate = sequence?.RatePoints[i].Rate ?? shares[i];
                    pump.Device.DeviceData.PumpRateSetpoint_m3min = rate;
                    if (!pump.Device.DeviceData.HoldAutorate)
                        ApplyRateSetpoint(pump.Device);
                }
                logger.Info($"Autorate: group {group} setpoint {rateSetpoint_m3min} m3/min ({comparisonMode}) split as {string.Join("; ", localMemory.PumpsParameters.Select(p => p.Device.DeviceData.PumpRateSetpoint_m3min))}");
            }
            multiPumpControl.CalculateCombinedRateSetpointData();
        }
    }
}
