/*
 * Finds an installed product by display name among the per-product Windows Installer entries under
 * HKEY_LOCAL_MACHINE and reads its version. Both methods walk the product subkeys in enumeration
 * order and need an InstallProperties subkey with a DisplayName. They return true at the first
 * exact, case-sensitive match. Any exception ends in false with an empty string or zero.
 */
using Microsoft.Win32;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace PumpControl_UI
{
    class SoftwareVersion
    {
        private static string softwareKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        private static bool InstallKeyExists(string subkey_name, string childName)
        {
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(softwareKey))
            using (RegistryKey product = root?.OpenSubKey(subkey_name))
            {
                if (childName == null)
                    return product != null;
                using (RegistryKey child = product?.OpenSubKey(childName))
                    return child != null;
            }
        }

        private static object ReadInstallValue(string subkey_name, string valueName)
        {
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(softwareKey))
            using (RegistryKey product = root?.OpenSubKey(subkey_name))
            using (RegistryKey properties = product?.OpenSubKey(@"InstallProperties"))
                return properties?.GetValue(valueName);
        }

        public static bool ReadVersion(string programName, out string version)
        {
            try
            {

                using (RegistryKey keyinstallpath = Registry.LocalMachine.OpenSubKey(softwareKey))
                // If the root key cannot be opened, keyinstallpath is null and this throws, so the
                // catch returns false. Every check below reopens the chain from the root.
                foreach (string subkey_name in keyinstallpath.GetSubKeyNames())

                    if (InstallKeyExists(subkey_name, null))
                        if (InstallKeyExists(subkey_name, @"InstallProperties"))
                            if (ReadInstallValue(subkey_name, "DisplayName")
                                != null)
                                if (ReadInstallValue(subkey_name, "DisplayName").ToString() == programName)
                                {
                                    // If DisplayVersion is absent, ToString throws and the catch
                                    // returns false with an empty string.
                                    version = ReadInstallValue(subkey_name, "DisplayVersion").ToString();
                                    return true;
                                }
            }
            catch
            {
                version = "";
                return false;
            }
            version = "";
            return false;
        }

        public static bool ReadVersionNumber(string programName, out int version)
        {
            try
            {

                using (RegistryKey keyinstallpath = Registry.LocalMachine.OpenSubKey(softwareKey))
                foreach (string subkey_name in keyinstallpath.GetSubKeyNames())

                    if (InstallKeyExists(subkey_name, null))
                        if (InstallKeyExists(subkey_name, @"InstallProperties"))
                            if (ReadInstallValue(subkey_name, "DisplayName")
                                != null)
                                if (ReadInstallValue(subkey_name, "DisplayName").ToString() == programName)
                                {
                                    // Version is cast straight to int, so a missing or non-integer
                                    // value throws here and the catch returns false with 0.
                                    version = (int)ReadInstallValue(subkey_name, "Version");
                                    return true;
                                }
            }
            catch
            {
                version = 0;
                return false;
            }
            version = 0;
            return false;
        }
    }
}
