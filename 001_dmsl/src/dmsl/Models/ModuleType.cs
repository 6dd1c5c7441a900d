/*
 * Per-module license state: a validity flag, three UTC dates, a seat count and a status, all
 * freely settable. The two warning flags are not stored but recomputed on each read against the
 * current UTC clock and the shared day thresholds.
 */
using System;
using System.Diagnostics;

namespace dmsl.Models
{
    public class ModuleType
    {
        /// <summary>
        /// Static and writable, so changing either threshold affects every ModuleType at once,
        /// including already-created ones.
        /// </summary>
        public static int EXPIRATION_LEVEL_DAYS = 30;
        public static int VALIDITY_WARNING_LEVEL_DAYS = 30;

        #region readonly
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _IsValid = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTime _ExpirationDateTimeUtc = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTime _ValidityDateTimeUtc = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTime _SubscriptionDateTimeUtc = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _NumberOfLicenses = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private LicenseLibrary.Statuses _Status = LicenseLibrary.Statuses.Null;
        #endregion
        public bool IsValid { get => _IsValid; set => _IsValid = value; }
        public DateTime ExpirationDateTimeUtc { get => _ExpirationDateTimeUtc; set => _ExpirationDateTimeUtc = value; }
        public DateTime ValidityDateTimeUtc { get => _ValidityDateTimeUtc; set => _ValidityDateTimeUtc = value; }
        public DateTime SubscriptionDateTimeUtc { get => _SubscriptionDateTimeUtc; set => _SubscriptionDateTimeUtc = value; }
        public int NumberOfLicenses { get => _NumberOfLicenses; set => _NumberOfLicenses = value; }
        /// <summary>
        /// True once the date falls within the threshold or is already past: with 30 days, an
        /// expiry 20 days away gives true and one 40 days away gives false.
        /// </summary>
        public bool ExpirationWarning => (DateTime.UtcNow.AddDays(EXPIRATION_LEVEL_DAYS) > ExpirationDateTimeUtc);
        public bool ValidityWarning => (DateTime.UtcNow.AddDays(VALIDITY_WARNING_LEVEL_DAYS) > ValidityDateTimeUtc);

        public LicenseLibrary.Statuses Status { get => _Status; set => _Status = value; }
    }
}
