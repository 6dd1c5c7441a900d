using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;

namespace PumpControl_UI
{
    class SoftwareVersion
    {
        /// <summary>
        /// Method that reads software version from exe library with given name and return it.
        /// </summary>
        /// <param name="programName">Program name without .exe</param>
        /// <param name="version">Empty string or major, minor and build number as string f.x. 1.2.1000</param>
        /// <returns>True if version number was found. False if not.</returns>
        public static bool ReadVersion(string programName, out string version)
        {
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo($@"{programName}.exe");

                int major_version = versionInfo.FileMajorPart;
                int minor_version = versionInfo.FileMinorPart;
                int build_number = versionInfo.FileBuildPart;
                version = $"{major_version}.{minor_version}.{build_number}"; // 1.0.1000

                return true;
            }
            catch
            {
                version = "";
                return false;
            } 
        }

        /// <summary>
        /// Method that reads software version from exe library with given name and return it.
        /// </summary>
        /// <param name="programName">Program name without .exe</param>
        /// <param name="version">Number with 4 digits f.x. 1000 means 0.0.1000 -> Version 0, Subversion 0, Build Number 1000</param>
        /// <returns>True if version number was found. False if not.</returns>
        public static bool ReadVersionNumber(string programName, out int version)
        {
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo($@"{programName}.exe");

                int build_number = versionInfo.FileBuildPart;
                version = build_number;

                return true;
            }
            catch
            {
                version = 0;
                return false;
            }
        }
    }
}
