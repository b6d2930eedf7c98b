/*
 * Outcome of checking a license name and key: an error code string, or the free-upgrade expiry
 * date and licensed quantity when the check succeeds.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License
{
    public class LicenseCheckResult(string? errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
    {
        public string? ErrorMessage { get; } = errorMessage;
        public DateTime? FreeUpgradeExpirationDate { get; } = freeUpgradeExpirationDate;
        public int? Quantity { get; } = quantity;

        /// <summary>
        /// Shared instances for the fixed outcomes; Null has every field null, the same shape a
        /// successful check with no expiry or quantity would have.
        /// </summary>
        public static LicenseCheckResult Null = new(null, null, null);
        public static LicenseCheckResult InvalidLicenseKey = new("Invalid", null, null);
        public static LicenseCheckResult Expired = new("Expired", null, null);
        public static LicenseCheckResult SHA1NotSupported = new("SHA1NotSupported", null, null);
    }
}
