/*
 * Reads pump factors, alarm limits and other settings from an exported XML configuration into a
 * LogicConfig. ParseLogicXml finds Cluster elements in one fixed namespace and hands each to typed
 * readers, which look up SGL, I32 or Boolean entries by their Name child and parse the Val child.
 * The readers never throw: a missing or unreadable entry yields 0, 0.0 or false, so only a
 * malformed document marks the result unsuccessful.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace PrimeWrapper
{
    public static class LogicXmlParser
{
    /// <summary>
    /// Always returns a config; XDocument.Parse throws on malformed or null input, which is caught
    /// and reported through ParseSuccessful = false, keeping any fields already set.
    /// </summary>
    public static LogicConfig ParseLogicXml(string xmlContent)
    {
        var config = new LogicConfig();

        try
        {
            var doc = XDocument.Parse(xmlContent);
            // Every element lookup must be qualified with this namespace, because the exported
            // elements live in it and unqualified names would match nothing.
            var ns = (XNamespace)"http://www.ni.com/LVData";

            // Pump Factors
            var pumpFactors = doc.Descendants(ns + "Cluster")
                .FirstOrDefault(c => c.Element(ns + "Name")?.Value == "Pump Factors");

            // A missing cluster is not an error; its fields keep their defaults.
            if (pumpFactors != null)
            {
                config.NumberOfTeeth = GetFloatByName(pumpFactors, ns, "#ofTeeth");
                config.NumberOfPlungers = GetFloatByName(pumpFactors, ns, "#ofPlungers");
                config.Stroke = GetFloatByName(pumpFactors, ns, "Stroke (in)");
                config.Diameter = GetFloatByName(pumpFactors, ns, "Diameter (in)");
                config.Efficiency = GetFloatByName(pumpFactors, ns, "%Efficiency");
                config.GearRatio = GetFloatByName(pumpFactors, ns, "Gear Ratio");
            }

            // Alarms
            var alarms = doc.Descendants(ns + "Cluster")
                .FirstOrDefault(c => c.Element(ns + "Name")?.Value == "Alarms");

            if (alarms != null)
            {
                config.OvertripStpt = GetFloatByName(alarms, ns, "OvertripStpt");
                config.LubeTempAlrm = GetFloatByName(alarms, ns, "LubeTempAlrm");
                config.LubePsiAlrm = GetFloatByName(alarms, ns, "LubePSIAlrm");
                config.DumpValveTime = GetFloatByName(alarms, ns, "DumpValveTime");
                config.TorqConvTempStpt = GetFloatByName(alarms, ns, "TorqConvTempStpt");
                config.IdleOnLowLubePress = GetBoolByName(alarms, ns, "Idle/N on LowLubePress?");
            }

            // Takes the first Cluster directly under the root, whatever its name; because the
            // readers search descendants, entries in clusters nested inside it are also reachable.
            var unnamedCluster = doc.Root?.Element(ns + "Cluster");
            if (unnamedCluster != null)
            {
                config.LubeOffSpeedLimit = GetFloatByName(unnamedCluster, ns, "LubeOff_SpeedLimit");
                config.MinSuctPsiThres = GetFloatByName(unnamedCluster, ns, "MinSuctPSI Thres");
                config.LowDischTrip = GetFloatByName(unnamedCluster, ns, "Low Disch Trip");
                config.MinSuctPsiThresEnabled = GetBoolByName(unnamedCluster, ns, "MinSuctPSIThresEnabled?");
                config.MaxRodLoad = GetFloatByName(unnamedCluster, ns, "Max Rod Load");
                config.AllowShiftInLockup = GetBoolByName(unnamedCluster, ns, "Allow Shift in Lockup?");
                config.AstmEngineSpeedAccelerationRateLimit = GetIntByName(unnamedCluster, ns, "ASTM Engine Speed Acceleration Rate Limit");
            }

            config.ParseSuccessful = true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Parse error: " + ex.Message);
            config.ParseSuccessful = false;
        }

        return config;
    }

    // 🔹 SGL float-type reader
    private static float GetFloatByName(XElement parent, XNamespace ns, string name)
    {
        // Searches every SGL below the parent, nested ones included, and takes the first whose
        // Name matches exactly; for example a Val of "1.5" returns 1.5f, "nan" returns NaN, and an
        // absent entry or text like "abc" returns 0.
        try
        {
            var element = parent.Descendants(ns + "SGL")  // ensure only float types
                .FirstOrDefault(e => e.Element(ns + "Name")?.Value == name);

            if (element != null)
            {
                string valStr = element.Element(ns + "Val")?.Value;

                if (!string.IsNullOrWhiteSpace(valStr))
                {
                    if (string.Equals(valStr, "NaN", StringComparison.OrdinalIgnoreCase))
                        return float.NaN;

                    // Invariant culture keeps the dot as decimal separator whatever the machine's
                    // locale; NumberStyles.Any also accepts thousands separators, signs and
                    // exponents.
                    if (float.TryParse(valStr, NumberStyles.Any, CultureInfo.InvariantCulture, out float result))
                        return result;
                }
            }
        }
        catch { }

        return 0.0f;
    }

    // 🔹 I32/int-type reader
    private static int GetIntByName(XElement parent, XNamespace ns, string name)
    {
        // Same lookup as the float reader but over I32 entries; a value outside the int range or
        // with a nonzero fraction fails TryParse and returns 0.
        try
        {
            var element = parent.Descendants(ns + "I32")  // ensure only int types
                .FirstOrDefault(e => e.Element(ns + "Name")?.Value == name);

            if (element != null)
            {
                string valStr = element.Element(ns + "Val")?.Value;

                if (!string.IsNullOrWhiteSpace(valStr))
                {
                    if (int.TryParse(valStr, NumberStyles.Any, CultureInfo.InvariantCulture, out int result))
                        return result;
                }
            }
        }
        catch { }

        return 0;
    }

    // 🔹 Bool reader
    private static bool GetBoolByName(XElement parent, XNamespace ns, string name)
    {
        // Only "1" or "true" in any letter case count as true; any other text, an empty Val or a
        // missing entry gives false.
        try
        {
            var element = parent.Descendants(ns + "Boolean")
                .FirstOrDefault(e => e.Element(ns + "Name")?.Value == name);

            if (element != null)
            {
                string valStr = element.Element(ns + "Val")?.Value;
                return valStr == "1" || string.Equals(valStr, "true", StringComparison.OrdinalIgnoreCase);
            }
        }
        catch { }

        return false;
    }
}

}
