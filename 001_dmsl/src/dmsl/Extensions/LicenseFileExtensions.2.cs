/*
 * Extension methods that read a deserialized license file: the client's company name, the id of
 * each license entry, and the licensed count of one module within one license.
 */
using System.Collections.Generic;
using System.Linq;

namespace DMSL.Extensions
{
   public static class LicenseFileExtensions
    {
        public static string GetCompanyName(this LicenseLibrary.LicenseFile licenseFile)
        {
            return licenseFile.Client.CompanyName;
        }

        public static IEnumerable<string> GetLicenseIds(this LicenseLibrary.LicenseFile licenseFile)
        {
            return licenseFile.Licenses.Select(i => i.LicenseId);
        }

        public static int GetNumberOfLicensesByModuleName(this LicenseLibrary.LicenseFile licenseFile, string licenseId, string moduleName)
        {
            // Zero comes back both when the license id and when the module name is not found; only
            // the first match of each counts.
            var licenseProps = licenseFile.Licenses.FirstOrDefault(i => i.LicenseId == licenseId);
            if (licenseProps == null)
            {
                return 0;
            }

            var moduleProps = licenseProps.Modules.FirstOrDefault(i => i.Name == moduleName);
            if (moduleProps == null)
            {
                return 0;
            }

            return moduleProps.NumberOfLicenses;
        }
    }
}
