/*
 * Read-only helpers over a LicenseFile: the client's company name, its license IDs, and a module's
 * license count found by license ID and module name.
 */
using System.Collections.Generic;
using System.Linq;
using static dmsl.LicenseLibrary;

namespace dmsl.Extensions
{
    public static class LicenseFileExtensions
    {
        public static string GetCompanyName(this LicenseFile licenseFile)
        {
            return licenseFile.Client.CompanyName;
        }

        public static IEnumerable<string> GetLicenseIds(this LicenseFile licenseFile)
        {
            return licenseFile.Licenses.Select(b => b.LicenseId);
        }

        //returns 0 if nothing found
        public static int GetNumberOfLicensesByModuleName(this LicenseFile licenseFile, string licenseId, string moduleName)
        {
            // Exact, case-sensitive match; if IDs repeat, only the first license is consulted, and
            // the same holds for module names below.
            var license = licenseFile.Licenses.FirstOrDefault(b => b.LicenseId == licenseId);

            if (license == null)
                return 0;

            var module = license.Modules.FirstOrDefault(b => b.Name == moduleName);

            if (module == null)
                return 0;

            return module.NumberOfLicenses;
        }
    }
}
