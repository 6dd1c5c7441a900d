/*
 * Checks the dmsl licence library without a server. It covers parsing a file shaped like the
 * server's licence file, validating it for an app licence ID and hardware code, and refusing
 * downloads without an ID or code. It also covers generating the hardware code on Windows and the
 * statuses for empty, licence-free and future-dated files. The sample file reads with status OK
 * while every module check fails.
 */
using System.Text;
using dmsl;
using dmsl.Extensions;
using dmsl.Models;
using Newtonsoft.Json;
using Xunit;
using static dmsl.LicenseLibrary;

namespace PumpControl.Tests.Dmsl
{
    public class LicenseLibraryTests
    {
        private const string AppLicenseId = "L-100";
        private const string AppHardwareCode = "HW-CODE-1";
        /// <summary>
        /// Base64 of UTF-8 text. It fills the client email and username and the cloud licence's
        /// hardware code. GetCloudLicenseID returns it still encoded, while the validated licence's
        /// Email holds the plain text.
        /// </summary>
        private static readonly string CloudHardwareCode = Convert.ToBase64String(Encoding.UTF8.GetBytes("ops@example.com"));

        // A licence file as the licence server sends it: an app licence and a cloud licence, all dates current.
        // It carries no signed codes, so nothing in it can pass the check.
        private static string LicenseFileContent(string generated = "2024-05-01T08:00:00Z") => $$"""
            {
              "client": { "email": "{{CloudHardwareCode}}", "company_name": "Test Pumps Ltd", "username": "{{CloudHardwareCode}}" },
              "license_codes": [
                { "license_id": "{{AppLicenseId}}", "license_name": "UHVtcCBQQw==", "hardware_code": "{{AppHardwareCode}}", "packages": [ "Basic" ],
                  "dms_modules": [
                    { "dms_module": "CloudExport", "start_date_time": "2020-01-01T00:00:00Z", "validity_date_time": "2099-01-01T00:00:00Z",
                      "expiration_date_time": "2099-01-01T00:00:00Z", "maintenance_date_time": "2099-01-01T00:00:00Z", "number_of_licenses": 3 },
                    { "dms_module": "Autorate", "start_date_time": "2020-01-01T00:00:00Z", "validity_date_time": "2099-01-01T00:00:00Z",
                      "expiration_date_time": "2099-01-01T00:00:00Z", "maintenance_date_time": "2099-01-01T00:00:00Z", "number_of_licenses": 1 } ] },
                { "license_id": "C-200", "license_name": "Q2xvdWQ=", "hardware_code": "{{CloudHardwareCode}}", "packages": [],
                  "dms_modules": [
                    { "dms_module": "CloudServer", "start_date_time": "2020-01-01T00:00:00Z", "validity_date_time": "2099-01-01T00:00:00Z",
                      "expiration_date_time": "2099-01-01T00:00:00Z", "maintenance_date_time": "2099-01-01T00:00:00Z", "number_of_licenses": 1 } ] }
              ],
              "generatedDtTm": "{{generated}}"
            }
            """;

        [Fact]
        public async Task ValidateLicense_ReadsFileButNoModuleIsValid()
        {
            // Company, email, name and the CloudExport count of 3 are read. Every module,
            // including the cloud server module of licence C-200, is still invalid.
            LicenseType license = await LicenseLibrary.ValidateLicenseAsync(AppLicenseId, AppHardwareCode, LicenseFileContent());

            Assert.Equal(Statuses.OK, license.LicenseStatus);
            Assert.Equal("Test Pumps Ltd", license.Company);
            Assert.Equal("ops@example.com", license.Email);
            Assert.Equal("Pump PC", license.LicenseName);
            Assert.Equal(3, license.Module(LicenseType.AppModules.CloudExport).NumberOfLicenses);
            Assert.False(license.Module(LicenseType.AppModules.CloudExport).IsValid);
            Assert.False(license.Module(LicenseType.AppModules.Autorate).IsValid);
            Assert.False(license.AnyModuleValid);
            Assert.Equal("C-200", license.CloudLicenseID);
            Assert.False(license.CloudServerModuleValid);
        }

        [Fact]
        public void DownloadLicenseFile_WithoutIdOrHardwareCode_AsksNoServer()
        {
            // A whitespace-only ID or an empty hardware code fails before any server is asked, and
            // each gives its own status.
            Assert.False(LicenseLibrary.DownloadLicenseFile(" ", AppHardwareCode, "1.0", out _, out Statuses status));
            Assert.Equal(Statuses.LicenseIdIsEmpty, status);
            Assert.False(LicenseLibrary.DownloadLicenseFile(AppLicenseId, "", "1.0", out _, out status));
            Assert.Equal(Statuses.HardwareCodeIsEmpty, status);
        }

        [Fact]
        public void GenerateHardwareCode_ReadsWindowsManagementData()
        {
            if (OperatingSystem.IsWindows())
            {
                // On Windows the code is generated and the test expects 44 characters.
                Assert.True(LicenseLibrary.GenerateHardwareCode(out string code, out Statuses status));
                Assert.Equal(Statuses.OK, status);
                Assert.Equal(44, code.Length);
            }
            else
            {
                // No WMI here: the code's own handler rethrows the failure as NotImplementedException.
                var error = Assert.Throws<NotImplementedException>(() => LicenseLibrary.GenerateHardwareCode(out _, out _));
                // The inner exception shows the failure came from the platform, not from the
                // library's own checks.
                Assert.IsType<PlatformNotSupportedException>(error.InnerException);
            }
        }

        [Fact]
        public void LicenseFile_GivesCompanyIdsAndModuleCounts()
        {
            string content = LicenseFileContent();
            // Parsed directly with Json.NET, so the LicenseFile helpers are tested without
            // validation.
            LicenseFile file = JsonConvert.DeserializeObject<LicenseFile>(content);

            Assert.Equal("Test Pumps Ltd", file.GetCompanyName());
            Assert.Equal(new[] { AppLicenseId, "C-200" }, file.GetLicenseIds());
            Assert.Equal(3, file.GetNumberOfLicensesByModuleName(AppLicenseId, "CloudExport"));
            // An unknown module name or licence ID gives 0 rather than an error.
            Assert.Equal(0, file.GetNumberOfLicensesByModuleName(AppLicenseId, "DMS"));
            Assert.Equal(0, file.GetNumberOfLicensesByModuleName("L-999", "CloudExport"));
            // generatedDtTm comes back as a UTC DateTime.
            Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), LicenseLibrary.GetFileModificationDate(content));
            Assert.True(LicenseLibrary.GetCloudLicenseID(content, out string cloudId, out string cloudHardwareCode));
            Assert.Equal("C-200", cloudId);
            Assert.Equal(CloudHardwareCode, cloudHardwareCode);
        }

        [Fact]
        public async Task ValidateLicense_EmptyFile_GivesNoLicense()
        {
            // An empty string gives status Null, while whitespace only gives LisenseFileEmpty, and
            // both leave every module invalid.
            LicenseType notRead = await LicenseLibrary.ValidateLicenseAsync(AppLicenseId, AppHardwareCode, "");
            Assert.Equal(Statuses.Null, notRead.LicenseStatus);
            Assert.False(notRead.AnyModuleValid);

            LicenseType blank = await LicenseLibrary.ValidateLicenseAsync(AppLicenseId, AppHardwareCode, "  \r\n");
            Assert.Equal(Statuses.LisenseFileEmpty, blank.LicenseStatus);
            Assert.False(blank.AnyModuleValid);
        }

        [Fact]
        public async Task ValidateLicense_FileWithoutLicenses_IsNoValidLicense()
        {
            // Valid JSON with an empty license_codes list gives NoValidLicense. Company stays
            // empty even though the client object names one.
            string content = "{ \"client\": { \"company_name\": \"Test Pumps Ltd\" }, \"license_codes\": [], \"generatedDtTm\": \"2024-05-01T08:00:00Z\" }";

            LicenseType license = await LicenseLibrary.ValidateLicenseAsync(AppLicenseId, AppHardwareCode, content);

            Assert.Equal(Statuses.NoValidLicense, license.LicenseStatus);
            Assert.Equal(string.Empty, license.Company);
        }

        [Fact]
        public async Task ValidateLicense_FileFromTheFuture_IsComputerDateInvalid()
        {
            // A generatedDtTm later than the computer's clock gives ComputerDateAndTimeInvalid,
            // and no module is valid.
            LicenseType license = await LicenseLibrary.ValidateLicenseAsync(AppLicenseId, AppHardwareCode, LicenseFileContent(generated: "2099-01-01T00:00:00Z"));

            Assert.Equal(Statuses.ComputerDateAndTimeInvalid, license.LicenseStatus);
            Assert.False(license.AnyModuleValid);
        }
    }
}
