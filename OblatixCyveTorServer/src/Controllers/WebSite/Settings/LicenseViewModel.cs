/*
 * Holds the same three license strings as the post model, plus a free-upgrade expiration date and
 * a quantity.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    public class LicenseViewModel
    {
        public string LicenseType { get; set; }

        public string LicenseName { get; set; }

        public string LicenseKey { get; set; }
        /// <summary>
        /// Both this date and the quantity below are nullable, so either can stay unset.
        /// </summary>
        public DateTime? FreeUpgradeExpirationDate { get; set; }
        public int? Quantity { get; set; }
    }
}
