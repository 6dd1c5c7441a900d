/*
 * Downloads a JSON license file from a license server, checks it against a license ID and a
 * hardware code, and turns the result into a LicenseType that records each module's validity.
 * Hardware codes come from one of two sources: a SHA-256 digest of CPU and disk serials read
 * through WMI, or, for cloud licenses, the Base64 form of an email address. ValidateLicenseFile is
 * the shared core. It deserializes the text into the nested LicenseFile types and prunes duplicate
 * modules. It then checks every module against the codes that DMSHelper.ModuleReader extracts and
 * sets IsValid and Status on each module in place. ValidateLicenseAsync and
 * ValidateCloudLicenseAsync run that core on a worker thread and copy the results into
 * dictionaries keyed by enum value and by module name, and every call reads the static server and
 * path settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Threading.Tasks;
using dmsl.Models;

namespace dmsl
{
    /// <summary>
    /// Stateless static API apart from the configuration fields below; the nested JSON types are
    /// also used as the working model during validation.
    /// </summary>
    public class LicenseLibrary
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        #region Private attributes

        /// <summary>
        /// Used both as the download endpoint passed to DMSLibrary and as the target of the
        /// availability probe in CheckIfOLMAvailableAsync.
        /// </summary>
        private static string _licenseServerUrl = "https://activation.example/api/v1/YOUR_LICENSE_SERVER_KEY/license";
        /// <summary>
        /// Passed to each new DMSLibrary instance; 3000 ms means a download gives up after about
        /// three seconds, while the availability probe ignores this value and uses HttpClient's own
        /// default timeout.
        /// </summary>
        private static int _licenseServerTimeoutMs = 3000;
        /// <summary>
        /// Both library paths resolve to a lib folder beside the application's base directory and
        /// are handed to ModuleReader in ValidateLicenseFile.
        /// </summary>
        private static string _moduleReaderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "ModuleReader.dll");
        private static string _dmsLibraryPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib", "DMSLibrary.dll");
        #endregion

        #region Public Methods
        /// <summary>
        /// Only deserializes and reads the generation stamp, so it checks neither signature nor
        /// clock; a JSON body that deserializes to null yields null, while malformed JSON throws
        /// from Json.NET.
        /// </summary>
        public static DateTime? GetFileModificationDate(string licenseFileContent)
        {
            LicenseFile licenseFile = JsonConvert.DeserializeObject<LicenseFile>(licenseFileContent);
            return licenseFile?.GeneratedTimeUtc;
        }

        /// <summary>
        /// Cloud hardware code is the Base64 of the email, so validation succeeds only for a
        /// license whose hardware_code equals that encoding. An empty file content returns a
        /// LicenseType with every field left at its default.
        /// </summary>
        public static async Task<LicenseType> ValidateCloudLicenseAsync(string cloudLicenseId, string emailAddress, string licenseFileContent)
        {
            LicenseType result = new LicenseType();

            if (!string.IsNullOrEmpty(licenseFileContent))
            {
                Statuses status = Statuses.Null;
                // A blank email fails here and its EmailAddressIsEmpty status lands in
                // CloudLicenseStatus through the else branch, without touching the file.
                if (GenerateHardwareCodePublicServer(emailAddress, out string cloudHardwareCode, out status))
                {
                    result.CloudLicenseID = cloudLicenseId;
                    result.CloudHardwareCode = cloudHardwareCode;
                    LicenseFile validatedLicenseFile = null;
                    // The version date is default(DateTime), i.e. DateTime.MinValue, and MinValue
                    // > MaintenanceDtTmUtc is never true, so the software-version rule cannot
                    // reject a cloud module; the boolean result is discarded because status
                    // carries the same outcome.
                    _ = await Task.Run(() => ValidateLicenseFile(cloudLicenseId, cloudHardwareCode, licenseFileContent, default(DateTime), out validatedLicenseFile, out status));
                    result.CloudLicenseStatus = status;
                    // Unlike ValidateLicenseAsync, modules are copied only when file-level
                    // validation returned OK; any other status leaves the module dictionary empty.
                    if (validatedLicenseFile != null && result.CloudLicenseStatus == LicenseLibrary.Statuses.OK)
                    {
                        // add license modules
                        LicenseType.CloudModules[] appModues = (LicenseType.CloudModules[])Enum.GetValues(typeof(LicenseType.CloudModules));
                        // Every CloudModules value gets an entry, even one absent from the file,
                        // so callers can index by any enum value without a missing-key check.
                        for (int i = 0; i < appModues.Length; i++)
                        {
                            LicenseType.CloudModules module = appModues[i];
                            ModuleType moduleType = new ModuleType();
                            result.GetCloudModules().Add(module, moduleType);

                            if (validatedLicenseFile.Licenses != null)
                            {
                                foreach (var license in validatedLicenseFile.Licenses)
                                {
                                    // Cloud licenses match on LicenseId alone; if several licenses
                                    // share the ID and list the same module name, the last one
                                    // visited overwrites the earlier values.
                                    if (license.LicenseId == cloudLicenseId)
                                    {                                       
                                        if (license.Modules != null)
                                        {                                      
                                            foreach (var licenseModule in license.Modules)
                                            {
                                                if (licenseModule.Name == module.ToString())
                                                {
                                                    moduleType.IsValid = licenseModule.IsValid;
                                                    moduleType.SubscriptionDateTimeUtc = licenseModule.MaintenanceDtTmUtc;
                                                    moduleType.ValidityDateTimeUtc = licenseModule.ValidityDtTmUtc;
                                                    moduleType.ExpirationDateTimeUtc = licenseModule.ExpirationDtTmUtc;
                                                    moduleType.NumberOfLicenses = licenseModule.NumberOfLicenses;
                                                    moduleType.Status = licenseModule.Status;
                                                }
                                            }
                                        }                                      
                                    }
                                }
                            }                  
                        }
                       // CloudServer always has an entry because the loop added every enum value.
                       // When that entry is not valid, its own status replaces the file-level OK,
                       // so a caller sees, for example, ExpirationTimeExpired rather than OK.
                       if(result.GetCloudModules()[LicenseType.CloudModules.CloudServer].IsValid == false)
                            result.CloudLicenseStatus = result.GetCloudModules()[LicenseType.CloudModules.CloudServer].Status;
                    }                                      
                }
                else
                {
                    result.CloudLicenseStatus = status;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs three phases over one file. It fills the AppModules entries from the license
        /// matching both ID and hardware code. If the file carries a cloud license, it fills the
        /// CloudModules entries from a second validation pass. Finally it adds, by name only, any
        /// module the enums do not list.
        /// </summary>
        public static async Task<LicenseType> ValidateLicenseAsync(string appLicenseId, string appHardwareCode, string licenseFileContent, DateTime softwareVersionDateUtc = default(DateTime))
        {
            LicenseType result = new LicenseType();

            if (!string.IsNullOrEmpty(licenseFileContent))
            {               
                result.LicenseId = appLicenseId;
                result.HardwareCode = appHardwareCode;
                Statuses status = Statuses.Null;
                LicenseFile validatedLicenseFile = null;
                // softwareVersionDateUtc left at its default (MinValue) disables the
                // maintenance-date check; a real build date rejects modules whose
                // MaintenanceDtTmUtc is earlier.
                _ = await Task.Run(() => ValidateLicenseFile(appLicenseId, appHardwareCode, licenseFileContent, softwareVersionDateUtc, out validatedLicenseFile, out status));
                // Set whatever the outcome, so a failed validation is still reported even though
                // the module dictionaries may be partly filled.
                result.LicenseStatus = status;

                // The file is non-null as soon as it passed the empty and no-license checks. That
                // includes runs that stopped at ComputerDateAndTimeInvalid or
                // LicenseValidatorError, so module flags should be read together with
                // LicenseStatus.
                if (validatedLicenseFile != null)
                {
                 
                    result.ModificationDateUTC = validatedLicenseFile.GeneratedTimeUtc;
                    result.Company = validatedLicenseFile.Client.CompanyName;
                    // Email goes through the Base64-decoding property of ClientProperties; Id was
                    // overwritten from ModuleReader's client details during validation.
                    result.Email = validatedLicenseFile.Client.EmailAddress;
                    result.Id = validatedLicenseFile.Client.Id;

                    // add license modules
                    LicenseType.AppModules[] appModues = (LicenseType.AppModules[])Enum.GetValues(typeof(LicenseType.AppModules));
                    for (int i = 0; i < appModues.Length; i++)
                    {
                        LicenseType.AppModules module = appModues[i];
                        ModuleType moduleType = new ModuleType();
                        // Each ModuleType is registered in both the enum-keyed and the name-keyed
                        // dictionary before being filled, so both views share the same object.
                        result.GetAppModules().Add(module, moduleType);
                        result.GetModulesByName().Add(module.ToString(), moduleType);

                        if (validatedLicenseFile.Licenses != null)
                        {
                            foreach (var license in validatedLicenseFile.Licenses)
                            {
                                // App licenses must match both ID and hardware code; LicenseName
                                // and Packages come from the last matching license when the file
                                // holds more than one.
                                if (license.LicenseId == appLicenseId && license.HardwareCode == appHardwareCode)
                                {
                                    // Description decodes the Base64 license_name, falling back to
                                    // the raw text when it is not valid Base64.
                                    result.LicenseName = license.Description;
                                    result.Packages = license.Packages;
                                    if (license.Modules != null)
                                    {
                                     
                                        foreach (var licenseModule in license.Modules)
                                        {
                                            if (licenseModule.Name == module.ToString())
                                            {
                                                moduleType.IsValid = licenseModule.IsValid;
                                                moduleType.SubscriptionDateTimeUtc = licenseModule.MaintenanceDtTmUtc;
                                                moduleType.ValidityDateTimeUtc = licenseModule.ValidityDtTmUtc;
                                                moduleType.ExpirationDateTimeUtc = licenseModule.ExpirationDtTmUtc;
                                                moduleType.NumberOfLicenses = licenseModule.NumberOfLicenses;
                                                moduleType.Status = licenseModule.Status;
                                            }
                                        }
                                    }
                                   
                                }
                            }
                        }                  
                    }
                }

                // Declared outside the cloud branch because the final phase reads it too; it stays
                // null when the file has no cloud license.
                LicenseFile validatedCloudLicenseFile = null;
                // The cloud license is the first one whose hardware_code equals the client's
                // encoded email exactly and that lists a CloudServer module.
                if (GetCloudLicenseID(licenseFileContent, out string cloudLicenseId, out string cloudHardwareCode))
                {
                    result.CloudLicenseID = cloudLicenseId;
                    result.CloudHardwareCode = cloudHardwareCode;
                    // A second, independent deserialization and validation with the cloud ID and
                    // code, so cloud module flags are stamped on separate objects from the app
                    // pass; status is overwritten but LicenseStatus already holds the app result.
                    _ = await Task.Run(() => ValidateLicenseFile(cloudLicenseId, cloudHardwareCode, licenseFileContent, default(DateTime), out validatedCloudLicenseFile, out status));
                    result.CloudLicenseStatus = status;
                    // Here cloud modules are copied whenever the file parsed, even if the cloud
                    // status is not OK, unlike ValidateCloudLicenseAsync.
                    if (validatedCloudLicenseFile != null)
                    {                            
                        // add license modules
                        LicenseType.CloudModules[] appModues = (LicenseType.CloudModules[])Enum.GetValues(typeof(LicenseType.CloudModules));
                        for (int i = 0; i < appModues.Length; i++)
                        {
                            LicenseType.CloudModules module = appModues[i];
                            ModuleType moduleType = new ModuleType();
                            result.GetCloudModules().Add(module, moduleType);
                            result.GetModulesByName().Add(module.ToString(), moduleType);

                            if (validatedCloudLicenseFile.Licenses != null)
                            {
                                foreach (var license in validatedCloudLicenseFile.Licenses)
                                {
                                    if (license.LicenseId == cloudLicenseId)
                                    {
                                        if (license.Modules != null)
                                        {
                                            foreach (var licenseModule in license.Modules)
                                            {
                                                if (licenseModule.Name == module.ToString())
                                                {
                                                    moduleType.IsValid = licenseModule.IsValid;
                                                    moduleType.SubscriptionDateTimeUtc = licenseModule.MaintenanceDtTmUtc;
                                                    moduleType.ValidityDateTimeUtc = licenseModule.ValidityDtTmUtc;
                                                    moduleType.ExpirationDateTimeUtc = licenseModule.ExpirationDtTmUtc;
                                                    moduleType.NumberOfLicenses = licenseModule.NumberOfLicenses;
                                                    moduleType.Status = licenseModule.Status;
                                                }
                                            }
                                        }                                          
                                    }
                                }          
                            }                   
                        }
                        // Same CloudServer override as in ValidateCloudLicenseAsync: an invalid
                        // CloudServer module's status replaces CloudLicenseStatus.
                        if (result.GetCloudModules()[LicenseType.CloudModules.CloudServer].IsValid == false)
                            result.CloudLicenseStatus = result.GetCloudModules()[LicenseType.CloudModules.CloudServer].Status;
                    }
                }
                // add additional license modules
                if (validatedLicenseFile != null)
                {                      
                    if (validatedLicenseFile.Licenses != null)
                    {
                        foreach (var license in validatedLicenseFile.Licenses)
                        {
                            if (license.LicenseId == appLicenseId && license.HardwareCode == appHardwareCode)
                            {
                                {
                                    // Every license's Modules list was already dereferenced by
                                    // ValidateLicenseFile's duplicate pass, so any file reaching
                                    // this point has a list for each license.
                                    foreach (var licenseModule in license.Modules)
                                    {
                                        // Names already present, including every AppModules and
                                        // CloudModules value added above, are skipped, so enum
                                        // entries are never replaced here.
                                        if (!result.GetModulesByName().ContainsKey(licenseModule.Name))
                                        {
                                            ModuleType moduleType = new ModuleType();
                                            moduleType.IsValid = licenseModule.IsValid;
                                            moduleType.SubscriptionDateTimeUtc = licenseModule.MaintenanceDtTmUtc;
                                            moduleType.ValidityDateTimeUtc = licenseModule.ValidityDtTmUtc;
                                            moduleType.ExpirationDateTimeUtc = licenseModule.ExpirationDtTmUtc;
                                            moduleType.NumberOfLicenses = licenseModule.NumberOfLicenses;
                                            moduleType.Status = licenseModule.Status;
                                            result.GetModulesByName().Add(licenseModule.Name, moduleType);
                                        }
                                    }
                                }                              
                            }
                        }
                    }
                }

                // Null-conditional access covers both a file with no cloud license and one whose
                // cloud pass returned no file.
                if (validatedCloudLicenseFile?.Licenses != null)
                {                     
                    foreach (var license in validatedCloudLicenseFile.Licenses)
                    {
                        if (license.LicenseId == cloudLicenseId)
                        {
                            if (license.Modules != null)
                            {
                                foreach (var licenseModule in license.Modules)
                                {
                                   
                                    if (!result.GetModulesByName().ContainsKey(licenseModule.Name))
                                    {
                                        ModuleType moduleType = new ModuleType();
                                        moduleType.IsValid = licenseModule.IsValid;
                                        moduleType.SubscriptionDateTimeUtc = licenseModule.MaintenanceDtTmUtc;
                                        moduleType.ValidityDateTimeUtc = licenseModule.ValidityDtTmUtc;
                                        moduleType.ExpirationDateTimeUtc = licenseModule.ExpirationDtTmUtc;
                                        moduleType.NumberOfLicenses = licenseModule.NumberOfLicenses;
                                        moduleType.Status = licenseModule.Status;
                                        result.GetModulesByName().Add(licenseModule.Name, moduleType);
                                    }
                                }
                            }                            
                        }
                    }                 
                }
            }

            return result;
        }
        
        /// <summary>
        /// Convenience overload that reports the local machine name as the device name.
        /// </summary>
        public static bool DownloadLicenseFile(string licenseId, string hardwareCode, string versionNumber, out string licenseFileContent, out Statuses status, bool onlyOneLicenseAndCloud = false)
        {
            return DownloadLicenseFile(licenseId, hardwareCode, Environment.MachineName, versionNumber, out licenseFileContent, out status, onlyOneLicenseAndCloud);
        }

        /// <summary>
        /// Rejects blank license IDs and hardware codes before any network call, with a distinct
        /// status for each; on success licenseFileContent holds the server's text, otherwise it
        /// stays empty.
        /// </summary>
        public static bool DownloadLicenseFile(string licenseId, string hardwareCode, string deviceName, string versionNumber, out string licenseFileContent, out Statuses status, bool onlyOneLicenseAndCloud = false)
        {
            licenseFileContent = string.Empty;
            if (string.IsNullOrWhiteSpace(licenseId))
            {
                status = Statuses.LicenseIdIsEmpty;
                return false;
            }
           
            if (string.IsNullOrWhiteSpace(hardwareCode))
            {
                status = Statuses.HardwareCodeIsEmpty;
                return false;
            }
            
            DMSHelper.DMSLibrary _DMSLibrary = new DMSHelper.DMSLibrary(_licenseServerTimeoutMs);
            // The same onlyOneLicenseAndCloud flag fills both trailing parameters of
            // GetLicenseFile; any false result maps to DownloadLicenseFileError without further
            // detail.
            if (!_DMSLibrary.GetLicenseFile(_licenseServerUrl, licenseId, hardwareCode, ref licenseFileContent, deviceName, versionNumber, onlyOneLicenseAndCloud, onlyOneLicenseAndCloud))
            {
                status = Statuses.DownloadLicenseFileError;
                return false;
            }

            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Async counterpart of the status-returning overload, again defaulting the device name to
        /// the machine name.
        /// </summary>
        public static async Task<string> DownloadLicenseFileAsync(string licenseId, string hardwareCode, string versionNumber, bool onlyOneLicenseAndCloud = false)
        {
            string result = await DownloadLicenseFileAsync(licenseId, hardwareCode, Environment.MachineName, versionNumber, onlyOneLicenseAndCloud);
            return result;
        }

        /// <summary>
        /// Signals every failure with null instead of a status, so callers cannot tell an empty ID
        /// or hardware code from a failed download.
        /// </summary>
        public static async Task<string> DownloadLicenseFileAsync(string licenseId, string hardwareCode, string deviceName, string versionNumber, bool onlyOneLicenseAndCloud = false)
        {
            string licenseFileContent = String.Empty;
            if (string.IsNullOrWhiteSpace(licenseId))
            {
                return null;
            }
           
            if (string.IsNullOrWhiteSpace(hardwareCode))
            {
                return null;
            }

            DMSHelper.DMSLibrary _DMSLibrary = new DMSHelper.DMSLibrary(_licenseServerTimeoutMs);
            bool result = false;
            // The captured local is filled through the ref argument on the worker thread and read
            // after the await completes.
            result = await Task.Run(() => _DMSLibrary.GetLicenseFile(_licenseServerUrl, licenseId, hardwareCode, ref licenseFileContent, deviceName, versionNumber, onlyOneLicenseAndCloud, onlyOneLicenseAndCloud));
            if (result == false)
                return null;

            return licenseFileContent;
        }

        /// <summary>
        /// Deserializes the content independently of validation, so the IDs it returns are not yet
        /// checked. Content that deserializes to null, or holds no cloud license, returns false
        /// with both outputs empty.
        /// </summary>
        public static bool GetCloudLicenseID(string licenseFileContent, out string cloudLicenseId, out string cloudHardwareCode)
        {
            cloudLicenseId = String.Empty;
            cloudHardwareCode = String.Empty;
            LicenseFile licenseFile = JsonConvert.DeserializeObject<LicenseFile>(licenseFileContent);

            if (licenseFile != null)
            {
                if (licenseFile.GetCloudLicenseID(out string id, out string hardwareCode))
                {
                    cloudLicenseId = id;
                    cloudHardwareCode = hardwareCode;
                    return true;
                }
            }
           
            return false;
        }

        /// <summary>
        /// Posts fixed form values to the license server. Only a NotFound reply counts as
        /// available; any other status code, including success, and any exception such as a DNS,
        /// connection or timeout failure, yields false.
        /// </summary>
        public static async Task<bool> CheckIfOLMAvailableAsync()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    var parameters = new Dictionary<string, string>
                    {
                        { "serialNumber", "ABC12345678901234567" },
                        { "deviceName", "ABC12345678901234567" }
                    };

                    var content = new FormUrlEncodedContent(parameters);
                    var response = await httpClient.PostAsync(_licenseServerUrl, content);
                    if(response.StatusCode == HttpStatusCode.NotFound)
                        return true;
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region Hardware Code
        public static bool GenerateHardwareCodePublicServer(string emailAddress, out string hardwareCode, out Statuses status)
        {
            hardwareCode = string.Empty;
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                status = Statuses.EmailAddressIsEmpty;
                return false;
            }
        
            hardwareCode = EncodeEmailAddress(emailAddress);
            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Succeeds when either serial is available and fails only when both are blank. A WMI
        /// failure surfaces as the exception thrown by the helpers, not as a false return.
        /// </summary>
        public static bool GenerateHardwareCode(out string hardwareCode, out Statuses status)
        {         
            hardwareCode = string.Empty;
            string cpuID = GetCPUHwKey();
            string hddID = GetHDDHwKey();
            if (string.IsNullOrWhiteSpace(cpuID) && string.IsNullOrWhiteSpace(hddID))
            {
                status = Statuses.GenerateHardwareCodeError;
                return false;
            }
            // The fixed prefix and the concatenation order are part of the code, so changing
            // either changes every machine's hardware code and breaks matches with issued
            // licenses.
            string key = "deprecated" + cpuID + hddID;
            hardwareCode = GenerateSHA256Hash(key);         
            status = Statuses.OK;
            return true;
        }

        #region Private Methods
        /// <summary>
        /// ASCII encoding turns any non-ASCII character into '?' before hashing. A SHA-256 digest
        /// is 32 bytes, which Base64 renders as 44 characters, so the 50-character cut never
        /// shortens it.
        /// </summary>
        private static string GenerateSHA256Hash(string rawData)
        {
            // Create a SHA256   
            byte[] bytes = Encoding.ASCII.GetBytes(rawData);
            bytes = new SHA256Managed().ComputeHash(bytes);

            // Convert byte array to a string   
            string result = Convert.ToBase64String(bytes);
            if (result.Length > 50)
                result = result.Remove(50);

            return result;
        }

        /// <summary>
        /// Returns the processorid of the first processor WMI lists, or an empty string when there
        /// is none. The query timeout TimeSpan(1, 1, 5) is one hour, one minute and five seconds.
        /// </summary>
        private static string GetCPUHwKey()
        {
            try
            {             
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_processor");
                searcher.Options.Timeout = new TimeSpan(1, 1, 5);
                ManagementObjectCollection results = searcher.Get();

                foreach (ManagementObject wmi_HD in results)
                {
                    return wmi_HD["processorid"].ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error in GetCPUHwKey!");
                // Any WMI error, including a null processorid, is logged and rethrown wrapped, so
                // GenerateHardwareCode throws rather than returning false.
                throw new NotImplementedException("Get cpu info failed." + Environment.NewLine + ex.Message, ex);
            }         
            return String.Empty;
        }

        /// <summary>
        /// Takes the serial of the first drive whose InterfaceType is 'IDE'; when no drive reports
        /// that type the result is empty and the hardware code relies on the CPU ID alone.
        /// </summary>
        private static string GetHDDHwKey()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_DiskDrive where InterfaceType='IDE'");
                ManagementObjectCollection results = searcher.Get();

                foreach (ManagementObject wmi_HD in results)
                {
                    return wmi_HD["SerialNumber"].ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error in GetHDDHwKey!");
                throw new NotImplementedException("Get hdd info failed." + Environment.NewLine + ex.Message, ex);
            }            
            return string.Empty;
        }
        private static string EncodeEmailAddress(string emailAddress)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(emailAddress));
        }
        /// <summary>
        /// Shared decoder for every Base64 field in the file. Text that is not valid Base64 is
        /// returned unchanged, so plain-text values pass through; a null input is caught as well
        /// and comes back as null.
        /// </summary>
        private static string DecodeEncodedEmailAddress(string encodedEmailAddress)
        {
            try
            {
                byte[] data = System.Convert.FromBase64String(encodedEmailAddress);
                string decodedString = System.Text.Encoding.UTF8.GetString(data);
                return decodedString;
            }
            catch
            {          
                return encodedEmailAddress;
            }
        }
        #endregion

        #endregion

        #region License File
        /// <summary>
        /// Root of the JSON license file; property names map to the server's snake_case keys
        /// through JsonProperty.
        /// </summary>
        public class LicenseFile
        {
            [JsonProperty("client")]
            public ClientProperties Client { get; set; }

            [JsonProperty("license_codes")]
            public List<LicenseProperties> Licenses { get; set; }

            [JsonProperty("generatedDtTm")]
            public DateTime GeneratedTimeUtc { get; set; }

            /// <summary>
            /// List.Find returns the first license with the exact ID, or null when none matches.
            /// </summary>
            public LicenseProperties GetLicenseById(string licenseID)
            {
                return Licenses.Find(x => x.LicenseId == licenseID);
            }

            /// <summary>
            /// Returns the first license whose hardware code equals the client's encoded email
            /// exactly and that contains a CloudServer module; both outputs stay empty when none
            /// qualifies.
            /// </summary>
            public bool GetCloudLicenseID(out string licenseID,  out string hardwareCode)
            {
                licenseID = String.Empty;
                hardwareCode = String.Empty;
                foreach (var license in Licenses)
                {
                    ModuleProperties module = license.GetModuleByName(LicenseType.CloudModules.CloudServer.ToString());
                    if (Client.EmailAddressEncoded == license.HardwareCode && module != null)
                    {
                        licenseID = license.LicenseId;
                        hardwareCode = license.HardwareCode;
                        return true;
                    }
                }
                return false;
            }
        }
      
        /// <summary>
        /// Client block of the file; email, username and license names are stored Base64-encoded
        /// and exposed decoded through read-only properties.
        /// </summary>
        public class ClientProperties
        {
            /// <summary>
            /// No JsonProperty, so Json.NET binds it by name; ValidateLicenseFile then overwrites
            /// it with the ID that ModuleReader reports.
            /// </summary>
            public string Id { get; set; }

            [JsonProperty("email")]
            public string EmailAddressEncoded { get; set; }
            public string EmailAddress
            {
                get
                {                 
                    return DecodeEncodedEmailAddress(EmailAddressEncoded);
                }
            }

            [JsonProperty("company_name")]
            public string CompanyName { get; set; }

            [JsonProperty("username")]
            public string UsernameEncoded { get; set; }

            public string Username
            {
                get
                {
                    return DecodeEncodedEmailAddress(UsernameEncoded);
                }
            }
        }
       
        /// <summary>
        /// One license code in the file: ID, target hardware code, package list and the modules it
        /// grants.
        /// </summary>
        public class LicenseProperties
        {
            [JsonProperty("license_id")]
            public string LicenseId { get; set; }

            [JsonProperty("license_name")]
            public string DescriptionEncoded { get; set; }

            public string Description
            {
                get
                {
                    return DecodeEncodedEmailAddress(DescriptionEncoded);
                }
            }

            [JsonProperty("hardware_code")]
            public string HardwareCode { get; set; }

            [JsonProperty("packages")]
            public List<string> Packages { get; set; }
           
            [JsonProperty("dms_modules")]
            public List<ModuleProperties> Modules { get; set; }

            /// <summary>
            /// Exact-name lookup returning the first module or null.
            /// </summary>
            public ModuleProperties GetModuleByName(string moduleName)
            {
                return Modules.Find(x => x.Name == moduleName);
            }
        }
       
        /// <summary>
        /// One module grant with its dates in UTC; start time also identifies which signed code the
        /// module must match.
        /// </summary>
        public class ModuleProperties
        {
            [JsonProperty("dms_module")]
            public string Name { get; set; }

            [JsonProperty("start_date_time")]
            public DateTime StartDtTmUtc { get; set; }

            [JsonProperty("validity_date_time")]
            public DateTime ValidityDtTmUtc { get; set; }

            [JsonProperty("expiration_date_time")]
            public DateTime ExpirationDtTmUtc { get; set; }

            [JsonProperty("maintenance_date_time")]
            public DateTime MaintenanceDtTmUtc { get; set; }

            [JsonProperty("number_of_licenses")]
            public int NumberOfLicenses { get; set; }

            /// <summary>
            /// Set for each module by ValidateLicenseFile's checking loop once validation reaches
            /// it; before that, it holds whatever deserialization left.
            /// </summary>
            public bool IsValid { get; set; }

            public Statuses Status { get; set; }
        }
        #region License validation
        /// <summary>
        /// Returns false with NoValidLicense or LisenseFileEmpty before any parsed file is handed
        /// back. Later failures (clock, validator error) return false but still hand back the
        /// parsed file. OK means validation ran to the end; each module's own IsValid and Status
        /// carry the verdict.
        /// </summary>
        private static bool ValidateLicenseFile(string softwareLicenseId, string softwareHardwareCode, string licenseFileContent, DateTime softwareVersionDateUtc, out LicenseFile validatedLicenseFile, out Statuses status)
        {
            validatedLicenseFile = null;
            DMSHelper.ClientDetails clientDetails = default;
            if (string.IsNullOrWhiteSpace(licenseFileContent))
            {
                status = Statuses.LisenseFileEmpty;
                return false;
            }

            LicenseFile licenseFile = JsonConvert.DeserializeObject<LicenseFile>(licenseFileContent);
            if (licenseFile.Licenses == null)
            {
                status = Statuses.NoValidLicense;
                return false;
            }

            if (licenseFile.Licenses.Count == 0)
            {
                status = Statuses.NoValidLicense;
                return false;
            }

            // remove duplicates
            foreach (var licenseProperty in licenseFile.Licenses)
            {               
                // Walks backwards and drops module i when another module with the same name starts
                // later, so only the latest start per name survives. Example: [A Jan, A Mar, B
                // Feb] becomes [A Mar, B Feb]. Modules with equal start times are both kept.
                for (int i = licenseProperty.Modules.Count - 1; i >= 0; i--)
                {
                    for (int j = 0; j < licenseProperty.Modules.Count; j++)
                        if (i != j)
                            if (licenseProperty.Modules[i].Name == licenseProperty.Modules[j].Name && licenseProperty.Modules[i].StartDtTmUtc < licenseProperty.Modules[j].StartDtTmUtc)
                            {                              
                                licenseProperty.Modules.RemoveAt(i);
                                break;
                            }
                }            
            }

            // Assigned before the remaining checks so that callers get the parsed file even when
            // the clock check or the validator fails.
            validatedLicenseFile = licenseFile;

            // Allows 12 hours of skew: a file generated at 20:00 UTC on a machine reading 06:00
            // UTC gives 18:00 < 20:00, so the local clock is judged wrong.
            if (validatedLicenseFile.GeneratedTimeUtc > DateTime.UtcNow.AddHours(12))
            {
                _logger.Error($"Warning: Generated Time Utc '{validatedLicenseFile.GeneratedTimeUtc}' of license file is invalid. Date of user's computer is set at instance '{DateTime.UtcNow}");
                status = Statuses.ComputerDateAndTimeInvalid;
                return false;
            }

            try
            {
                var moduleReader = new DMSHelper.ModuleReader(_dmsLibraryPath, _moduleReaderPath, softwareLicenseId, String.Empty);
                // ModuleReader extracts the signed codes from the same raw text and fills
                // clientDetails by reference; a null codes list reaches the foreach below and ends
                // in LicenseValidatorError through the catch.
                var codes = moduleReader.CodesFromContent(licenseFileContent, ref clientDetails);

                if (codes != null)
                {
                    if (codes.Count > 0)
                    {
                        // Removes null entries from the end backwards so that a removal does not
                        // shift indexes still to be visited.
                        for (int i = codes.Count - 1; i >= 0; i--)
                        {
                            if (codes[i] == null)
                                codes.RemoveAt(i);
                        }
                    }
                }                           

                // remove duplicates
                var filteredCodes = new DMSHelper.ModuleReader.ModuleList();
                validatedLicenseFile.Client.Id = clientDetails.Id;
                foreach (var code in codes)
                {
                    // Keeps one code per license ID and module name, replacing it only with a
                    // strictly later StartDateTime; on a tie the first code seen stays.
                    var index = filteredCodes.FindIndex(p => p.Id == code.Id && p.DmsModule == code.DmsModule);
                    if (index == -1)
                        filteredCodes.Add(code);
                    else
                    {
                        if (code.StartDateTime > filteredCodes[index].StartDateTime)
                            filteredCodes[index] = code;
                    }

                }

                // Each module is judged by the first rule that fires, in this order: a matching
                // signed code, the hardware code, the start date, the software version, the
                // CloudServer email, expiration, then validity.
                foreach (var license in validatedLicenseFile.Licenses)
                {
                    for (int i = 0; i < license.Modules.Count; i++)
                    {
                        if (filteredCodes == null)
                        {
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.Null;
                        }
                                                 
                        else if (!filteredCodes.Exists(p => p.Id == license.LicenseId && p.HardwareCode == license.HardwareCode && p.DmsModule == license.Modules[i].Name && p.StartDateTime == license.Modules[i].StartDtTmUtc))
                        {
                            // No filtered code matches this module's license ID, hardware code,
                            // name and exact start time, so a JSON entry without a corresponding
                            // signed code is marked invalid with status Null.
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.Null;
                        }                           
                        else if (license.LicenseId == softwareLicenseId && (string.IsNullOrWhiteSpace(softwareHardwareCode) || license.HardwareCode != softwareHardwareCode))
                        {
                            // Only licenses carrying the requested ID are tied to the hardware
                            // code; other licenses in the file skip this rule. With an empty
                            // requested code and a license code "X", the second check overwrites
                            // HardwareCodeIsEmpty with InvalidHardwareCode.
                            license.Modules[i].IsValid = false;                          
                            if (string.IsNullOrWhiteSpace(softwareHardwareCode))
                            {
                                _logger.Warn("Hardware code is empty for license '" + license.LicenseId);
                                license.Modules[i].Status = Statuses.HardwareCodeIsEmpty;
                            }
                             
                            if (license.HardwareCode != softwareHardwareCode)
                            {
                                _logger.Warn($"Invalid harware code, PC license '{license.LicenseId}', module '{license.Modules[i].Name}', license file hardware code '{license.HardwareCode}', software hardware code '{softwareHardwareCode}");
                                license.Modules[i].Status = Statuses.InvalidHardwareCode;
                            }
                               
                        }
                        else if (license.Modules[i].StartDtTmUtc > DateTime.UtcNow)
                        {
                            // A module whose start lies in the future is not yet valid.
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.InvalidLicense;
                        }
                        else if (softwareVersionDateUtc > license.Modules[i].MaintenanceDtTmUtc)
                        {
                            // Rejects builds dated after the maintenance end; MinValue passed as
                            // the version date never trips this rule.
                            _logger.Warn($"Invalid license software version: Software Version Date Utc '{softwareVersionDateUtc}' is greater than License Maintenance Date Time '{license.Modules[i].MaintenanceDtTmUtc}");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.InvalidSoftwareVersion;
                        }                
                        else if (license.Modules[i].Name == LicenseType.CloudModules.CloudServer.ToString() && DecodeEncodedEmailAddress(softwareHardwareCode).ToLower() != validatedLicenseFile.Client.EmailAddress.ToLower())
                        {
                            // Decodes the hardware code passed for this call and compares it,
                            // lowercased, with the client email. The rule therefore passes only
                            // when validation runs with the Base64 email code, as the cloud paths
                            // do.
                            _logger.Warn("Invalid client email address");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.EmailAddressMatchingError;
                        }
                        else if (DateTime.UtcNow > license.Modules[i].ExpirationDtTmUtc)
                        {
                            // Expiration is tested before validity, so a module past both dates
                            // reports ExpirationTimeExpired.
                            _logger.Warn("Invalid license, module is expired!");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.ExpirationTimeExpired;
                        }
                        else if (DateTime.UtcNow > license.Modules[i].ValidityDtTmUtc)
                        {
                            _logger.Warn("Invalid license, module validity is expired!");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.ValidityTimeExpired;
                        }            
                        else
                        {
                            // Reached only after every rule above passed for this module.
                            license.Modules[i].IsValid = true;
                            license.Modules[i].Status = Statuses.OK;                            
                        }                
                    }                 
                }
            }
            catch(Exception validateException)
            {
                // Any exception from the reader or the checking loop is reduced to
                // LicenseValidatorError; modules already processed keep their new flags and the
                // rest keep their earlier values.
                Debug.WriteLine(validateException.Message);
                status = Statuses.LicenseValidatorError;
                return false;
            }

            status = Statuses.OK;
            return true;
        }
        #endregion
        #endregion

        #region Statuses
        /// <summary>
        /// Shared by file-level results, the download calls and each module's Status; Null also
        /// marks modules without a matching signed code.
        /// </summary>
        public enum Statuses
        {
            Null,
            OK,
            ValidityTimeExpired,
            DmsFolderDoesNotExist,
            FileWithLicenseIdDoesNotExist,
            LicenseIdIsEmpty,
            LisenseFileDoesNotExists,
            LisenseFileEmpty,
            HardwareCodeIsEmpty,
            GenerateHardwareCodeError,
            InvalidHardwareCode,
            EmailAddressIsEmpty,
            DownloadLicenseFileError,
            InvalidLicenseFile,
            InvalidSoftwareVersion,
            ParseLicenseFileError,
            EmailAddressMatchingError,
            NoValidLicense,
            InvalidLicense,
            ExpirationTimeExpired,
            ComputerDateAndTimeInvalid,
            Error,
            LicenseValidatorError
        }
        #endregion
    }
}
