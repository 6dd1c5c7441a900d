// Stand-in for DMSHelper.DMSLibrary, the licence-file download of the maker's licence module
// (lib/DMSLibrary.dll), which can't be had. It posts the licence request to the licence server and
// returns the file the server sends. The server is set by the setting DMS_LICENSE_SERVER (environment,
// e.g. http://127.0.0.1:5080, pointed at the licence-server stand-in in stubs/LicenseServer): it takes the
// place of scheme, host and port of the URL the caller names. Called members only.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace DMSHelper
{
    public class DMSLibrary
    {
        public const string ServerSetting = "DMS_LICENSE_SERVER";
        private readonly int _timeoutMs;

        public DMSLibrary(int timeoutMs)
        {
            _timeoutMs = timeoutMs;
        }

        public bool GetLicenseFile(string url, string licenseId, string hardwareCode, ref string licenseFileContent, string deviceName, string versionNumber, bool onlyOneLicense, bool withCloud)
        {
            var form = new Dictionary<string, string>
            {
                { "license_id", licenseId },
                { "hardware_code", hardwareCode },
                { "device_name", deviceName },
                { "software_version", versionNumber },
                { "only_one_license", onlyOneLicense.ToString() },
                { "cloud", withCloud.ToString() }
            };
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(_timeoutMs) };
                using var response = client.PostAsync(ServerUrl(url), new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(body))
                    return false;
                licenseFileContent = body;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string ServerUrl(string url)
        {
            string server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrWhiteSpace(server))
                return url;
            return new Uri(new Uri(server), new Uri(url).PathAndQuery).ToString();
        }
    }
}
