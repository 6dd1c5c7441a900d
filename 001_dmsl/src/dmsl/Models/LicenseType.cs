/*
 * Holds one license record: its identity, status and hardware fields, plus three module tables
 * keyed by app-module enum, cloud-module enum and free-text name. Properties can only be written
 * from inside the assembly, and the module tables are replaced whole through the SetAppModules
 * overloads. The lookup methods never return null: a missing key yields a new, unstored ModuleType
 * whose IsValid is false. The warning getters scan only the app-module table and recompute on
 * every read, because ModuleType's warning flags depend on the current clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using static dmsl.Models.ModuleType;

namespace dmsl.Models
{
    public class LicenseType
    {

        #region readonly
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string? _id = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _Company = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _Email = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private List<string> _Packages = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LicenseLibrary.Statuses _LicenseStatus = LicenseLibrary.Statuses.Null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _LicenseId = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _HardwareCode = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _LicenseName = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LicenseLibrary.Statuses _CloudLicenseStatus = LicenseLibrary.Statuses.Null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _CloudLicenseID = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _CloudHardwareCode = string.Empty;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTime _ModificationDateUTC = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<AppModules, ModuleType> _AppModules = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<CloudModules, ModuleType> _CloudModules = new();
        /// <summary>
        /// Modules keyed by free-text name; read through GetModulesByName, so the string overload
        /// of Module searches this table rather than the enum-keyed ones.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Dictionary<string, ModuleType> _CustomModules = new();
        #endregion

        public string? Id { get => _id; internal set => _id = value; }
        public string Company { get => _Company; internal set => _Company = value; }
        public string Email { get => _Email; internal set => _Email = value; }
        public LicenseLibrary.Statuses LicenseStatus { get => _LicenseStatus; internal set => _LicenseStatus = value; }
        public string LicenseId { get => _LicenseId; internal set => _LicenseId = value; }
        public string HardwareCode { get => _HardwareCode; internal set => _HardwareCode = value; }
        public string LicenseName { get => _LicenseName; internal set => _LicenseName = value; }
        public LicenseLibrary.Statuses CloudLicenseStatus { get => _CloudLicenseStatus; internal set => _CloudLicenseStatus = value; }
        public string CloudLicenseID { get => _CloudLicenseID; internal set => _CloudLicenseID = value; }
        public string CloudHardwareCode { get => _CloudHardwareCode; internal set => _CloudHardwareCode = value; }
        public DateTime ModificationDateUTC { get => _ModificationDateUTC; internal set => _ModificationDateUTC = value; }
        public List<string> Packages { get => _Packages; internal set => _Packages = value; }
        /// <summary>
        /// Same value as Id; it has no setter and no field of its own.
        /// </summary>
        public string? State { get => Id; }

        public enum AppModules
        {
            DMS,
            ChartView,
            CloudExport,
            BHP,
            MultiPumpControl,
            MultiPumpControl_OtherPumps,
            ImpactControlModule,
            MPC3rdPartyControl_30,
            MPC3rdPartyControl_25,
            MPC3rdPartyControl_20,
            MPC3rdPartyControl_15,
            MPC3rdPartyControl_10,
            MPC3rdPartyControl_5,
            Autorate,
            Support,
        }

        public enum CloudModules
        {
            CloudServer,
            API,
            API_Plus,
        }

        #region setter
        /// <summary>
        /// The three SetAppModules overloads share one name and are told apart by the dictionary's
        /// key type: AppModules keys replace the app table, CloudModules keys the cloud table,
        /// string keys the custom table. The passed dictionary is stored by reference, so later
        /// changes to it show through here.
        /// </summary>
        internal Dictionary<AppModules, ModuleType> GetAppModules() => _AppModules;
        internal void SetAppModules(Dictionary<AppModules, ModuleType> value) => _AppModules = value;
        internal Dictionary<CloudModules, ModuleType> GetCloudModules() => _CloudModules;
        internal void SetAppModules(Dictionary<CloudModules, ModuleType> value) => _CloudModules = value;
        internal Dictionary<string, ModuleType> GetModulesByName() => _CustomModules;
        internal void SetAppModules(Dictionary<string, ModuleType> value) => _CustomModules = value;
        #endregion

        #region getter
        /// <summary>
        /// Only app modules count here; cloud and custom modules are never checked by these three
        /// flags.
        /// </summary>
        public Boolean AnyModuleValid => GetAppModules().Values.Any(e => e.IsValid == true);
        /// <summary>
        /// A module must be valid to raise a warning, so an invalid module past its dates adds
        /// nothing.
        /// </summary>
        public Boolean AnyExpirationWarnings => GetAppModules().Values.Any(e => e.IsValid == true && e.ExpirationWarning == true);
        public Boolean AnyValidityWarnings => GetAppModules().Values.Any(e => e.IsValid == true && e.ValidityWarning == true);

        /// <summary>
        /// Builds a new list on each read, with keys turned into enum names, e.g.
        /// AppModules.ChartView gives "ChartView"; order follows the dictionary's enumeration.
        /// </summary>
        public List<KeyValuePair<string, ModuleType>> ModulesWithExpirationWarning => GetAppModules()
            .Where(e => e.Value.IsValid == true && e.Value.ExpirationWarning == true)
            .Select(e => new KeyValuePair<string, ModuleType>(e.Key.ToString(), e.Value)).ToList();

        public List<KeyValuePair<string, ModuleType>> ModulesWithValidityWarning => GetAppModules()
            .Where(e => e.Value.IsValid == true && e.Value.ValidityWarning == true)
            .Select(e => new KeyValuePair<string, ModuleType>(e.Key.ToString(), e.Value)).ToList();

        #endregion

        #region methods
        /// <summary>
        /// False when no CloudServer entry exists, since CloudModule then returns a fresh
        /// ModuleType with IsValid false.
        /// </summary>
        public Boolean CloudServerModuleValid => CloudModule(CloudModules.CloudServer).IsValid;

        public ModuleType Module(string module)
        {
            // Uses the stored dictionary's key comparer. A missing name returns a new ModuleType
            // that is not added to the table, with zero licenses and default dates, so its
            // ExpirationWarning and ValidityWarning read true.
            return (GetModulesByName().ContainsKey(module)) ? GetModulesByName()[module] : new ModuleType();
        }

        public ModuleType Module(AppModules module)
        {
            return (GetAppModules().ContainsKey(module)) ? GetAppModules()[module] : new ModuleType();
        }

        public ModuleType CloudModule(CloudModules module)
        {
            return (GetCloudModules().ContainsKey(module)) ? GetCloudModules()[module] : new ModuleType();
        } 
        #endregion
    }
}
