// Helpers of the services: rows of values as text (data logger, data stream) and channels as
// samples of the HTTP API.
using System.Globalization;
using PumpControl.Models;
using PumpControl.Models.ApiService;

namespace PumpControl
{
    public static partial class Helper
    {
        /// <summary>
        /// The values rounded to rounding decimals, written with decimalSeparator and joined by
        /// dataSeparator.
        /// </summary>
        public static string DataArrayToString(float[] values, string dataSeparator, string decimalSeparator, int rounding)
        {
            return string.Join(dataSeparator, ValuesToStrings(values, decimalSeparator, rounding));
        }

        /// <summary>
        /// As above, with insertText put in as one more field at insertIndex (0: first; past the
        /// end: last).
        /// </summary>
        public static string DataArrayToString(float[] values, string dataSeparator, string decimalSeparator, int rounding, string insertText, int insertIndex)
        {
            var fields = ValuesToStrings(values, decimalSeparator, rounding);
            fields.Insert(Math.Clamp(insertIndex, 0, fields.Count), insertText ?? "");
            return string.Join(dataSeparator, fields);
        }

        private static List<string> ValuesToStrings(float[] values, string decimalSeparator, int rounding)
        {
            var format = new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator, NegativeSign = "-" };
            return values.Select(v => Math.Round((double)v, rounding).ToString("0.##########", format)).ToList();
        }

        public static List<Sample> DasChannelsToApiSamples(List<ChannelModel> channels)
        {
            return channels.Select(c => new Sample { Id = c.Id, Name = c.Name, Unit = c.Unit, Value = c.Value }).ToList();
        }
    }
}
