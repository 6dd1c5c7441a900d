/*
 * Helpers of the links for the units' diagnostic and DM1 messages and the unit's identity.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using PumpControl.Models;

namespace PumpControl
{
    public static partial class Helper
    {
        /// <summary>
        /// True when both lists hold the same DM1 faults; isChanged tells whether newMessages has a
        /// fault that oldMessages lacks.
        /// </summary>
        public static bool CompareDm1Messages(List<DiagMessageModel> oldMessages, List<DiagMessageModel> newMessages, out bool isChanged)
        {
            oldMessages ??= new List<DiagMessageModel>();
            isChanged = newMessages.Any(n => !oldMessages.Any(o => DiagMessageModel.DM1MessagesAreEqual(o, n)));
            return !isChanged && oldMessages.Count == newMessages.Count
                && oldMessages.All(o => newMessages.Any(n => DiagMessageModel.DM1MessagesAreEqual(o, n)));
        }

        /// <summary>
        /// The MAC address of the unit at ip, from this computer's neighbour (ARP) table; empty when
        /// it is not there.
        /// </summary>
        public static string GetMacAddress(string ip)
        {
            try
            {
                string table = File.Exists("/proc/net/arp") ? File.ReadAllText("/proc/net/arp") : RunArp(ip);
                foreach (string line in table.Split('\n'))
                {
                    if (!Regex.IsMatch(line, $@"(^|\s|\(){Regex.Escape(ip)}(\s|\)|$)")) continue;
                    var mac = Regex.Match(line, @"([0-9a-fA-F]{2}[:-]){5}[0-9a-fA-F]{2}");
                    if (mac.Success && !mac.Value.Replace("-", ":").Equals("00:00:00:00:00:00"))
                        return mac.Value.Replace('-', ':').ToUpperInvariant();
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, $"MAC address of {ip} cannot be read");
            }
            return "";
        }

        private static string RunArp(string ip)
        {
            using var process = Process.Start(new ProcessStartInfo("arp", $"-a {ip}") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(2000);
            return output;
        }
    }
}
