/*
 * Carries a license's type, name and key as three settable strings, each null until assigned.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    public class LicensePostViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
    }
}
