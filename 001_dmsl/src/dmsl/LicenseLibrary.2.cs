/*
 * Reads a JSON license file from disk or from a supplied string, deserializes it into nested
 * client, license and module objects, and annotates modules with a validity flag and a status.
 * Signature checking is handed to LicenseValidator with public key files from the application's
 * Keys folder; the surviving entries are then matched to modules and run through hardware code,
 * date and email rules. The annotated file is kept in validatedLicenseFile, which CheckModule and
 * the _CheckModule overloads search using the license id and hardware code fixed at construction.
 * Static helpers derive hardware codes, and download methods fetch files through DMSLibrary.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using DMSHelper;
using NLog;
using DMSL.Extensions;

namespace DMSL
{
    /// <summary>
    /// Instance state is set once in the constructor apart from validatedLicenseFile, which each
    /// parse replaces; CheckModule only reads what the most recent parse left there.
    /// </summary>
    public class LicenseLibrary
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Compared against ModuleProperties.Name; CLOUD_SERVER_MODULE_NAME also triggers the email
        /// check during validation and marks the cloud license in GetCloudLicenseID.
        /// </summary>
        public static string CLOUD_SERVICE_MODULE_NAME = "CloudExport";
        public static string CLOUD_SERVER_MODULE_NAME = "CloudServer";
        public static string SERVER_USER_MODULE_NAME = "CloudServerUser";

        /// <summary>
        /// Filled by Newtonsoft.Json from the JSON keys named in the attributes; validation later
        /// edits its module lists and module flags in place, so one object holds both the parsed
        /// data and the results.
        /// </summary>
        public class LicenseFile
        {
            [JsonProperty("client")]
            public ClientProperties Client { get; set; }
            [JsonProperty("license_codes")]
            public List<LicenseProperties> Licenses { get; set; }
            [JsonProperty("generatedDtTm")]
            public DateTime GeneratedTimeUtc { get; set; }

            public LicenseProperties GetLicenseById(string licenseID)
            {
                // List.Find gives null when no license has the id; if ids repeat, the first one
                // wins.
                return Licenses.Find(x => x.LicenseId == licenseID);
            }

            /// <summary>
            /// Picks the first license whose hardware code equals the client's encoded email field
            /// and that has a cloud server module; licenseID stays empty when false is returned.
            /// </summary>
            public bool GetCloudLicenseID(out string licenseID)
            {
                licenseID = "";

                foreach (var licenseProp in this.Licenses)
                {
                    var p = licenseProp.GetModuleByName(CLOUD_SERVER_MODULE_NAME);

                    // Both sides are in encoded form, the same Base64 form
                    // GenerateHardwareCodePublicServer produces from an email.
                    if (this.Client.EmailAddressEncoded == licenseProp.HardwareCode && p != null)
                    {
                        licenseID = licenseProp.LicenseId;
                        return true;
                    }
                }

                return false;
            }
        }

        public class ClientProperties
        {
            [JsonProperty("email")]
            public string EmailAddressEncoded { get; set; }
            /// <summary>
            /// Decoded on each read; PrivateDataDecode returns the stored text unchanged when it is
            /// not valid Base64, so null stays null.
            /// </summary>
            public string EmailAddress { get => PrivateDataDecode(EmailAddressEncoded); }
            [JsonProperty("company_name")]
            public string CompanyName { get; set; }
            [JsonProperty("username")]
            public string UsernameEncoded { get; set; }
            public string Username { get => PrivateDataDecode(UsernameEncoded); }
        }

        public class LicenseProperties
        {
            [JsonProperty("license_id")]
            public string LicenseId { get; set; }
            [JsonProperty("license_name")]
            public string DescriptionEncoded { get; set; }
            public string Description { get => PrivateDataDecode(DescriptionEncoded); }
            [JsonProperty("hardware_code")]
            public string HardwareCode { get; set; }

            [JsonProperty("dms_modules")]
            public List<ModuleProperties> Modules { get; set; }

            public ModuleProperties GetModuleByName(string moduleName)
            {
                return Modules.Find(x => x.Name == moduleName);
            }
        }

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
            /// Not bound by a JsonProperty attribute; ParseAndValidateLicenseFile sets this and
            /// Status for every module of every license when its validation pass completes.
            /// </summary>
            public bool IsValid { get; set; }

            public Statuses Status { get; set; }
        }

        /// <summary>
        /// Null = 0 is also what a module gets when no signed entry matches it; OK is 1 and the
        /// rest follow in declaration order, so reordering changes their numeric values.
        /// </summary>
        public enum Statuses
        {
            Null = 0,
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

        private string licenseFilepath = string.Empty;
        private string licenseId = string.Empty;
        private string hardwareCode = string.Empty;
        private string emailAddress = string.Empty;

        /// <summary>
        /// Null until a parse deserializes a file, and cleared at the start of every parse.
        /// </summary>
        private LicenseFile validatedLicenseFile = null;

        private string urlLicFiles = @"https://www.license-portal.example/api/license-files-v2/";
        /// <summary>
        /// Milliseconds; the property setter raises values below 1000 to 1000, but this starting
        /// value goes to DMSLibrary as is.
        /// </summary>
        private int downloadFileTimeout = 3000;

        /// <summary>
        /// Key paths are resolved against the application base directory and passed to
        /// LicenseValidator; their existence is not checked here.
        /// </summary>
        private string publicLicenseKey = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Keys", "LicPubKey.pem");
        private string publicInstanceKey = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Keys", "InstPubKey.pem");

        /// <summary>
        /// Stores the identifiers that validation and module lookup compare against; nothing is
        /// checked here, so empty values only show up later as HardwareCodeIsEmpty or
        /// LicenseIdIsEmpty.
        /// </summary>
        public LicenseLibrary(string licenseId, string hardwareCode, string licenseFilepath = @"C:\ProgramData\DMS\cfg\license.json")
        {
            this.licenseId = licenseId;
            this.hardwareCode = hardwareCode;
            this.licenseFilepath = licenseFilepath;
        }

        public int DownloadFileTimeoutMs
        {
            get => downloadFileTimeout;
            // Example: setting 500 stores 1000, setting 2500 stores 2500.
            set { if (value < 1000) downloadFileTimeout = 1000; else downloadFileTimeout = value; }
        }

        public string LicenseFilepath { get => licenseFilepath; }
        public string LicenseId { get => licenseId; }
        public string HardwareCode { get => hardwareCode; }
        public LicenseFile ValidatedLicenseFile { get => validatedLicenseFile; }

        /// <summary>
        /// Passes empty content, so the file at licenseFilepath is read, and an empty module name,
        /// so the validator is filtered only by licenseId unless validateAllLicenses is set.
        /// </summary>
        public bool ParseAndValidateLicenseFile(DateTime versionDateUtc, out Statuses status, bool validateAllLicenses = false)
        {
            return ParseAndValidateLicenseFile(versionDateUtc, "", out status, validateAllLicenses, "");
        }

        /// <summary>
        /// Content that is empty or whitespace falls back to reading licenseFilepath.
        /// </summary>
        public bool ParseAndValidateLicenseFile(DateTime versionDateUtc, string licenseFileContent, out Statuses status, bool validateAllLicenses = false)
        {
            return ParseAndValidateLicenseFile(versionDateUtc, licenseFileContent, out status, validateAllLicenses, "");
        }


        /// <summary>
        /// True with OK means the pass completed, even if every module ended up invalid; per-module
        /// results live in IsValid and Status. False means the file was missing or empty, held no
        /// licenses, had a generation time too far ahead, or validation threw.
        /// </summary>
        private bool ParseAndValidateLicenseFile(DateTime versionDateUtc, string licenseFileContent, out Statuses status, bool validateAllLicenses = false, string moduleName = "")
        {
            // Cleared first so a call that fails early never leaves an earlier file visible to
            // CheckModule.
            validatedLicenseFile = null;

            var licenseFile = string.Empty;
            if (string.IsNullOrWhiteSpace(licenseFileContent))
            {
                if (!File.Exists(licenseFilepath)) { status = Statuses.LisenseFileDoesNotExists; return false; }
                licenseFile = File.ReadAllText(licenseFilepath);
            }
            else licenseFile = licenseFileContent;

            // Only file text can be whitespace here, because whitespace content would already have
            // caused a file read.
            if (string.IsNullOrWhiteSpace(licenseFile)) { status = Statuses.LisenseFileEmpty; return false; }

            // Malformed JSON throws from JsonConvert outside the try below, so it reaches the
            // caller instead of becoming a status.
            LicenseFile licFileObj = JsonConvert.DeserializeObject<LicenseFile>(licenseFile);

            if (licFileObj.Licenses == null ) { status = Statuses.NoValidLicense; return false; }
            if (licFileObj.Licenses.Count == 0) { status = Statuses.NoValidLicense; return false; }

            // Within each license, when two modules share a name, the one with the earlier start
            // is removed; i walks downward so removals do not shift indexes still to visit, and
            // break moves on after a removal. Example: A(start 1), B, A(start 5): i=2 A(5) against
            // A(1) is not earlier and stays; i=1 B has no twin; i=0 A(1) against A(5) is earlier
            // and goes, leaving B, A(5). Equal starts remove neither.
            foreach (var license in licFileObj.Licenses)
            {
                for (int i = license.Modules.Count - 1; i >= 0; i--)
                {
                    for(int j=0; j< license.Modules.Count; j++)
                    {
                        if (i != j)
                        {
                            if (license.Modules[i].Name == license.Modules[j].Name)
                            {
                                if (license.Modules[i].StartDtTmUtc < license.Modules[j].StartDtTmUtc)
                                {
                                    license.Modules.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                }

            }


            // Stored before the time check and signature validation, so a false return from the
            // checks below still leaves this parsed file in place, with its modules not yet
            // annotated.
            validatedLicenseFile = licFileObj;

            // Allows 12 hours of clock skew. Example: generated at 20:00 UTC, a clock reading
            // 07:00 gives 19:00 and fails, while 09:00 gives 21:00 and passes.
            if (validatedLicenseFile.GeneratedTimeUtc > DateTime.UtcNow.AddHours(12))
            {
                logger.Error($"License validation error: Comuter time invalid. License creation time UTC: {validatedLicenseFile.GeneratedTimeUtc}, DateTime.UtcNow: {DateTime.UtcNow}");
                status = Statuses.ComputerDateAndTimeInvalid; return false;
            }

            List<LicenseValidator.ValidatedLicense> validLicenses = null;

            try
            {
                // With validateAllLicenses the validator gets empty id and module filters;
                // otherwise it gets this instance's licenseId and the module name passed down.
                // Both paths hand it the original file text, not the de-duplicated object.
                if (validateAllLicenses)
                {
                    var licValidator = new LicenseValidator(publicInstanceKey, publicLicenseKey, "", "");

                    validLicenses = licValidator.ValidateLicenseCodesFromContent(licenseFile);
                }
                else
                {
                    var licValidator = new LicenseValidator(publicInstanceKey, publicLicenseKey, licenseId, moduleName);
                    validLicenses = licValidator.ValidateLicenseCodesFromContent(licenseFile);
                }
            
                // Null entries from the validator are dropped, walking backward so RemoveAt does
                // not skip an entry.
                if (validLicenses != null)
                {
                    if (validLicenses.Count > 0)
                    {
                        for (int i = validLicenses.Count - 1; i >= 0; i--)
                        {
                            if (validLicenses[i] == null) validLicenses.RemoveAt(i); 
                        }
                    }
                }

                // Keeps one entry per license id and module pair, preferring the latest start
                // time, in the same way as the duplicate removal on parsed modules. Example:
                // entries for one pair starting at 3 and 7 collapse to the 7 one; a further entry
                // also starting at 7 does not replace it.
                var validLicenseCodesList = new LicenseValidator.ValidatedLicenseList();

                foreach (var validLicense in validLicenses)
                {
                    var uniqueIndex = validLicenseCodesList.FindIndex(x => x.LicenseId == validLicense.LicenseId && x.DmsModule == validLicense.DmsModule);
                    if (uniqueIndex == -1) validLicenseCodesList.Add(validLicense);
                    else
                    {
                        if (validLicense.StartDateTime > validLicenseCodesList[uniqueIndex].StartDateTime) validLicenseCodesList[uniqueIndex] = validLicense;
                    }
                }

                // Each module takes the first matching branch of this chain, so order decides the
                // reported status: signed entry, hardware code, start time, maintenance date
                // against the software date, cloud email, expiration, validity. Example: a module
                // past both expiration and validity reports ExpirationTimeExpired.
                foreach (var license in validatedLicenseFile.Licenses)
                {
                    for (int i = 0; i < license.Modules.Count; i++)
                    {
                        if(validLicenseCodesList == null)
                        {
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.Null;
                        }
                        else if (!validLicenseCodesList.Exists(x => x.LicenseId == license.LicenseId &&
                                                        x.HardwareCode == license.HardwareCode &&
                                                        x.DmsModule == license.Modules[i].Name &&
                                                        x.StartDateTime == license.Modules[i].StartDtTmUtc))
                        {
                            // A module only counts as signed when the validator returned an entry
                            // with the same license id, hardware code, module name and start time;
                            // otherwise it stays Null.
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.Null;
                        }
                        else if (license.LicenseId == licenseId &&
                                    (string.IsNullOrWhiteSpace(hardwareCode) ||
                                        license.HardwareCode != hardwareCode))
                        {
                            // Only the license whose id equals this instance's licenseId is held
                            // to the stored hardware code. When hardwareCode is empty both blocks
                            // below can run, and a non-empty code in the file leaves
                            // InvalidHardwareCode as the final status.
                            license.Modules[i].IsValid = false;

                            if(string.IsNullOrWhiteSpace(hardwareCode))
                            {
                                logger.Warn("Invalid license: hardware code empty. LicenseID: " + license.LicenseId);
                                license.Modules[i].Status = Statuses.HardwareCodeIsEmpty;
                            }
                            
                            if(license.HardwareCode != hardwareCode)
                            {
                                logger.Warn("Invalid license: hardware code doesn't match. " + license.LicenseId + "/" + license.Modules[i].Name + ". " + license.HardwareCode + " / " + hardwareCode);
                                license.Modules[i].Status = Statuses.InvalidHardwareCode; continue;
                            }
                        }
                        else if (DateTime.UtcNow < license.Modules[i].StartDtTmUtc) 
                        {
                            // A start time still in the future gives InvalidLicense rather than a
                            // status of its own.
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.InvalidLicense; continue;
                        }
                        else if (versionDateUtc > license.Modules[i].MaintenanceDtTmUtc)
                        {
                            // versionDateUtc is the caller's software release date; a release
                            // newer than the maintenance end is rejected even while the license
                            // itself runs. Example: maintenance to day 100 and release on day 120
                            // gives InvalidSoftwareVersion.
                            logger.Warn($"Invalid license: subscription expired. Software release date: {versionDateUtc}, subscription expired: {license.Modules[i].MaintenanceDtTmUtc}");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.InvalidSoftwareVersion;
                            continue;
                        }
                        else if (license.Modules[i].Name == CLOUD_SERVER_MODULE_NAME &&
                                    PrivateDataDecode(hardwareCode).ToLower() != validatedLicenseFile.Client.EmailAddress.ToLower())
                        {
                            // For the cloud server module the instance's hardware code is decoded
                            // and compared, ignoring case, with the client's decoded email; this
                            // applies to any license that reaches here, not only the one with
                            // licenseId.
                            logger.Warn("Invalid license. Email address doesn't match");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.EmailAddressMatchingError;
                            continue;
                        }
                        else if (DateTime.UtcNow > license.Modules[i].ExpirationDtTmUtc)
                        {
                            // Expiration and validity are measured against the current UTC clock,
                            // unlike the maintenance check, which uses the software date.
                            logger.Warn("Invalid license: expiration date expired");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.ExpirationTimeExpired;
                            continue;
                        }
                        else if (DateTime.UtcNow > license.Modules[i].ValidityDtTmUtc)
                        {
                            logger.Warn("Invalid license: validity date expired");
                            license.Modules[i].IsValid = false;
                            license.Modules[i].Status = Statuses.ValidityTimeExpired;
                            continue;
                        }
                        else
                        {
                            // Reached only when no earlier branch matched.
                            license.Modules[i].IsValid = true;
                            license.Modules[i].Status = Statuses.OK;
                            continue;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception in this block, including from the validator, becomes
                // LicenseValidatorError; the message goes only to debug output. Modules annotated
                // before the exception keep their results, and later ones keep what
                // deserialization gave them.
                Debug.WriteLine(ex.Message);
                status = Statuses.LicenseValidatorError;
                return false;
            }

            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Reads the file at licenseFilepath and discards the module output.
        /// </summary>
        public bool ParseAndValidateLicenseFile_CheckModule(DateTime versionDateUtc, string moduleName, out Statuses status)
        {
            return ParseAndValidateLicenseFile_CheckModule(versionDateUtc, "", moduleName, out status, out var module);
        }

        public bool ParseAndValidateLicenseFile_CheckModule(DateTime versionDateUtc, string moduleName, out Statuses status, out ModuleProperties module)
        {
            return ParseAndValidateLicenseFile_CheckModule(versionDateUtc, "", moduleName, out status, out module);
        }

        /// <summary>
        /// Validates the supplied content, falling back to the file when it is blank, and discards
        /// the module output.
        /// </summary>
        public bool ParseAndValidateLicenseFile_CheckModule(DateTime versionDateUtc, string licenseFileContent, string moduleName, out Statuses status)
        {
            return ParseAndValidateLicenseFile_CheckModule(versionDateUtc, licenseFileContent, moduleName, out status, out var module);
        }

        /// <summary>
        /// Validation is filtered to licenseId and moduleName; the result is the IsValid and Status
        /// of the first module with that name under a license matching both licenseId and
        /// hardwareCode. If the parse fails, status keeps the parse failure and module is a new
        /// empty ModuleProperties; if it succeeds but nothing matches, status is InvalidLicense.
        /// </summary>
        public bool ParseAndValidateLicenseFile_CheckModule(DateTime versionDateUtc, string licenseFileContent, string moduleName, out Statuses status, out ModuleProperties module)
        {
            status = Statuses.InvalidLicense;

            if (ParseAndValidateLicenseFile(versionDateUtc, licenseFileContent, out status, false, moduleName))
            {
                status = Statuses.InvalidLicense;

                if (validatedLicenseFile != null)
                {
                    if (validatedLicenseFile.Licenses != null)
                    {
                        foreach (var license in validatedLicenseFile.Licenses)
                        {
                            if (license.Modules != null)
                            {
                                foreach (var mod in license.Modules)
                                {
                                    // Hardware code must match exactly, so a module rejected for a
                                    // mismatching hardware code is not found here and is reported
                                    // as InvalidLicense.
                                    if (license.LicenseId == licenseId && license.HardwareCode == hardwareCode && mod.Name == moduleName)
                                    {
                                        status = mod.Status;
                                        module = mod;
                                        return mod.IsValid;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            module = new ModuleProperties();
            return false;
        }

        /// <summary>
        /// Discards the status and returns only the validity and the matched module.
        /// </summary>
        public bool CheckModule(string moduleName, out ModuleProperties moduleProperties)
        {
            return CheckModule(moduleName, out var status, out moduleProperties);
        }
        /// <summary>
        /// Discards the matched module and returns only the validity and the status.
        /// </summary>
        public bool CheckModule(string moduleName, out Statuses status)
        {
            return CheckModule(moduleName, out status, out var moduleProps);
        }
        /// <summary>
        /// Does not parse; searches whatever the last ParseAndValidateLicenseFile call stored,
        /// using the same match rule as the _CheckModule overloads. With no stored file or no match
        /// it returns false, InvalidLicense and a null module, unlike the _CheckModule path, which
        /// gives an empty ModuleProperties.
        /// </summary>
        public bool CheckModule(string moduleName, out Statuses status, out ModuleProperties moduleProperties)
        {
            if (validatedLicenseFile != null)
            {
                if (validatedLicenseFile.Licenses != null)
                {
                    foreach (var license in validatedLicenseFile.Licenses)
                    {
                        if (license.Modules != null)
                        {
                            foreach (var mod in license.Modules)
                            {
                                if (license.LicenseId == licenseId && license.HardwareCode == hardwareCode && mod.Name == moduleName)
                                {
                                    moduleProperties = mod;
                                    status = mod.Status;
                                    return mod.IsValid;
                                }
                            }
                        }
                    }
                }
            }

            status = Statuses.InvalidLicense;
            moduleProperties = null;
            return false;
        }

        /// <summary>
        /// Requires licenseId and hardwareCode, creates the folder of licenseFilepath if it is
        /// missing, and passes the target path, machine name and versionNumber to DMSLibrary. The
        /// downloaded file is neither parsed nor validated here; ParseAndValidateLicenseFile must
        /// be called afterwards.
        /// </summary>
        public bool DownloadLicenseFile(out Statuses status, string versionNumber)
        {
            if (string.IsNullOrWhiteSpace(licenseId)) { status = Statuses.LicenseIdIsEmpty; return false; }
            if (string.IsNullOrWhiteSpace(hardwareCode)) { status = Statuses.HardwareCodeIsEmpty; return false; }

            var licFolder = Path.GetDirectoryName(licenseFilepath);
            if (!Directory.Exists(licFolder)) Directory.CreateDirectory(licFolder);

            var dmsLibrary = new DMSLibrary(downloadFileTimeout);
            if (!dmsLibrary.GetLicenseFile(urlLicFiles, licenseId, hardwareCode, licenseFilepath, Environment.MachineName, versionNumber)) 
            {
                status = Statuses.DownloadLicenseFileError; return false;
            }

            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Same checks, but the content comes back in licenseFileContent for the content overloads
        /// of ParseAndValidateLicenseFile, and no folder is created.
        /// </summary>
        public bool DownloadLicenseFile(out Statuses status, out string licenseFileContent, string versionNumber)
        {
            licenseFileContent = string.Empty;

            if (string.IsNullOrWhiteSpace(licenseId)) { status = Statuses.LicenseIdIsEmpty; return false; }
            if (string.IsNullOrWhiteSpace(hardwareCode)) { status = Statuses.HardwareCodeIsEmpty; return false; }

            var dmsLibrary = new DMSLibrary(downloadFileTimeout);

            if (!dmsLibrary.GetLicenseFile(urlLicFiles, licenseId, hardwareCode, out licenseFileContent, Environment.MachineName, versionNumber))
            {
                status = Statuses.DownloadLicenseFileError; return false;
            }

            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Reads licenseFilepath without validating it, finds the cloud license through
        /// LicenseFile.GetCloudLicenseID, and derives the hardware code from the client's decoded
        /// email. Returns false if the file is missing, no cloud license exists, or the email is
        /// blank, but licenseFileContent is still filled whenever the file existed. The
        /// hardwareCode parameter shadows the field, so the instance's own code is not changed.
        /// </summary>
        public bool GetCloudLicenseID(out string cloudLicenseId, out string hardwareCode, out string licenseFileContent)
        {
            cloudLicenseId = "";
            hardwareCode = "";
            licenseFileContent = "";

            if (!File.Exists(licenseFilepath))
            {
                return false;
            }

            licenseFileContent = File.ReadAllText(licenseFilepath);
            var licFile = JsonConvert.DeserializeObject<LicenseFile>(licenseFileContent);

            string licId = "";
            if (licFile.GetCloudLicenseID(out licId))
            {
                Statuses status = Statuses.Null;

                if (GenerateHardwareCodePublicServer(licFile.Client.EmailAddress, out string hwCode, out status))
                {
                    cloudLicenseId = licId;
                    hardwareCode = hwCode;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the whole file text untrimmed, an empty string when the file is absent, and "-1"
        /// when reading throws, so callers can tell the three cases apart.
        /// </summary>
        public static string ReadLicenseIdFromFile(string licenseIdFilepath)
        {
            string licId = string.Empty;

            if (File.Exists(licenseIdFilepath))
            {
                try
                {
                    licId = File.ReadAllText(licenseIdFilepath);
                    return licId;
                }
                catch { return "-1"; }
            }
            else return "";
        }

        /// <summary>
        /// The cloud hardware code is the Base64 of the email's UTF-8 bytes, which
        /// PrivateDataDecode reverses; the email check in validation relies on that.
        /// </summary>
        public static bool GenerateHardwareCodePublicServer(string emailAddress, out string hardwareCode, out Statuses status)
        {
            hardwareCode = string.Empty;
            if (string.IsNullOrWhiteSpace(emailAddress)) { status = Statuses.EmailAddressIsEmpty; return false; }

            hardwareCode = PrivateDataEncode(emailAddress);
            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// Joins the BIOS serial and processor id from GDN and GPN behind a fixed prefix and hashes
        /// the result, so repeat reads on an unchanged machine give the same code. It fails only
        /// when both reads are blank; either alone is enough. Exceptions from GDN or GPN propagate
        /// to the caller rather than producing a false return.
        /// </summary>
        public static bool GenerateHardwareCode(out string hardwareCode, out Statuses status)
        {
            hardwareCode = string.Empty;
            string bsn = GDN();
            string psn = GPN();

            if (string.IsNullOrWhiteSpace(bsn) && string.IsNullOrWhiteSpace(psn))
            {
                status = Statuses.GenerateHardwareCodeError; return false;

            }

            var hc = "---" + bsn + psn;
            hardwareCode = Encode(hc);

            status = Statuses.OK;
            return true;
        }

        /// <summary>
        /// SHA-256 over the ASCII bytes, returned as Base64; non-ASCII characters become '?' before
        /// hashing.
        /// </summary>
        private static string Encode(string inputString)
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes(inputString);
            data = new SHA256Managed().ComputeHash(data);

            string result = Convert.ToBase64String(data);

            if (result.Length > 50) result = result.Remove(50);

            return result;
        }

        /// <summary>
        /// Returns the first SerialNumber WMI reports for Win32_BIOS, or empty when none comes
        /// back; errors are logged and rethrown wrapped, with the original as inner exception.
        /// </summary>
        private static string GDN()
        {
            try
            {
                var mos = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");
                // The WMI query timeout is one hour, one minute and five seconds.
                mos.Options.Timeout = new TimeSpan(1, 1, 5);
                var moc = mos.Get();
                foreach (ManagementObject mo in moc)
                {
                    return mo["SerialNumber"].ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Read GDN error");
                throw new NotImplementedException("Read BSN error!" + Environment.NewLine + ex.Message, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same pattern for the first ProcessorID reported; with several processors only the first
        /// is used, and no timeout is set.
        /// </summary>
        private static string GPN()
        {
            try
            {
                var mos = new ManagementObjectSearcher("SELECT ProcessorID FROM Win32_Processor");
                var moc = mos.Get();
                foreach (ManagementObject mo in moc)
                {
                    return mo["ProcessorID"].ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Read GPN error");
                throw new NotImplementedException("Read PSN error!" + Environment.NewLine + ex.Message, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes; it is reversible, not encryption.
        /// </summary>
        public static string PrivateDataEncode(string dataToEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(dataToEncode));
        }

        /// <summary>
        /// Inverse of PrivateDataEncode; input that is not valid Base64, or is null, comes back
        /// unchanged because the exception is swallowed. Plain text that happens to be valid
        /// Base64, such as any four letters, is decoded rather than returned as is.
        /// </summary>
        public static string PrivateDataDecode(string dataToDecode)
        {
            try
            {
                string decodedData = Encoding.UTF8.GetString(Convert.FromBase64String(dataToDecode));
                return decodedData;
            }
            catch { return dataToDecode; }
        }


    }
}
