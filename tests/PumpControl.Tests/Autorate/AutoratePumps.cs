using PumpControl;
using PumpControl.Models;

namespace PumpControl.Tests.Autorate
{
    /// <summary>
    /// Frac pumps as their links fill them: engine LILL 700, HILL 1800 and RSUL 2100 rpm, a
    /// seven-gear transmission and a five-plunger pump of about 0.00164 m3 per input revolution.
    /// </summary>
    internal static class AutoratePumps
    {
        internal static readonly double[] SevenGears = { 3.75, 2.69, 2.2, 1.77, 1.58, 1.27, 1.0 };

        internal static Device InAutorate(Device device, double[] gearRatios = null)
        {
            var data = device.DeviceData;
            data.EngineData.LILL.Value = 700;
            data.EngineData.HILL.Value = 1800;
            data.EngineData.RSUL.Value = 2100;
            gearRatios ??= SevenGears;
            for (int i = 0; i < gearRatios.Length; i++)
            {
                data.TransmissionData.GearsData[i].Ratio.Value = (float)gearRatios[i];
                data.TransmissionData.GearsData[i].LockupEngage.Value = 1300;
                data.TransmissionData.GearsData[i].LockupDisengage.Value = 1100;
            }
            data.PumpData.NumberOfPlungers.Value = 5;
            data.PumpData.PlungerDiameter.Value = 4.5f;
            data.PumpData.PlungerStroke.Value = 8;
            data.PumpData.Ratio.Value = 6.353f;
            data.PumpData.VolEfficiency.Value = 100;
            data.GearControlMax = (short)gearRatios.Length;
            data.WorkMode = DeviceData.WorkModes.Autorate;
            return device;
        }

        /// <summary>
        /// The rate the pump gives at the gear and engine speed autorate set for it.
        /// </summary>
        internal static double RateFromGearAndSpeed(Device device)
        {
            var data = device.DeviceData;
            return data.PumpData.Rate_m3min(data.EngineSpeedAutorateSetpoint / data.TransmissionData.Ratio(data.GearControlAutorateSetpoint));
        }
    }
}
