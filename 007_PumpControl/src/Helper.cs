/*
 * Helpers shared by the core, the links and the services: the target a unit's commands go to,
 * the channel-list files, value clean-up, serial ports, and the register decoding and bit helpers.
 */
using System.Text.Json;
using NLog;
using PumpControl.Models;

namespace PumpControl
{
    public static partial class Helper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static string EmptyStr => string.Empty;

        /// <summary>
        /// Where a unit's commands go: "IP:port" for a network link, else the link type and unit
        /// index; empty for a unit without a link, so no command is queued for it.
        /// </summary>
        public static string GetTarget(Device device)
        {
            var settings = device?.DeviceSettings;
            if (settings == null || settings.CommType == DeviceSettings.CommTypes.None)
                return "";
            return settings.CommType switch
            {
                DeviceSettings.CommTypes.ModbusTCPSimulator or DeviceSettings.CommTypes.SolnoNorTCP or DeviceSettings.CommTypes.DragonModbusTCP
                    or DeviceSettings.CommTypes.MELVARIA or DeviceSettings.CommTypes.LimeMqtt => $"{settings.IP}:{settings.Port}",
                _ => $"{settings.CommType}:{settings.DeviceIndex}"
            };
        }

        /// <summary>
        /// Reads a channel list (a JSON array of translations); a relative path is taken from the
        /// program folder.
        /// </summary>
        public static List<TranslationsModel> ReadChannelListFromFile(string path)
        {
            return JsonSerializer.Deserialize<List<TranslationsModel>>(File.ReadAllText(Global.GetFilePath(path)), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        public static void ReplaceNanAndInfinityValues(ref float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (float.IsNaN(values[i]) || float.IsInfinity(values[i]))
                    values[i] = 0;
            }
        }

        public static string[] GetSerialPortNames()
        {
            try
            {
                return System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (Exception e)
            {
                logger.Warn(e, "Serial ports cannot be listed");
                return Array.Empty<string>();
            }
        }
        /// <summary>
        /// m3/min per one unit of a rate unit: barrels, gallons or litres per minute, else m3/min.
        /// </summary>
        private static double RateFactor_m3min(string unit)
        {
            unit = (unit ?? "").ToLowerInvariant();
            if (unit.Contains("bpm") || unit.Contains("bbl")) return 0.158987295;
            if (unit.Contains("gpm") || unit.Contains("gal")) return 0.003785411784;
            if (unit.Contains("l/min") || unit.Contains("lpm")) return 0.001;
            return 1;
        }

        public static double RateToRate_m3min(double rate, string unit) => rate * RateFactor_m3min(unit);

        public static double Rate_m3minToRate(double rate_m3min, string unit) => rate_m3min / RateFactor_m3min(unit);

        /// <summary>
        /// The rate step of the group bar's +/- buttons: 0.01 of the rate unit, in m3/min.
        /// </summary>
        public static double GetRateBaseStep(string unit) => RateToRate_m3min(0.01, unit);
    }
}
