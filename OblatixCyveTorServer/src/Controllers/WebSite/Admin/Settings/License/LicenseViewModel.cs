/*
 * License state returned by Get; LicenseType is "license" or "trial", and fields not set for that
 * type stay null.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License
{
    public class LicenseViewModel
    {
        public string? LicenseType { get; set; }
        public string? LicenseName { get; set; }
        public string? LicenseKey { get; set; }
        public DateTime? FreeUpgradeExpirationDate { get; set; }
        public int? Quantity { get; set; }
        public string? LicenseKeyHash { get; set; }
    }
}
