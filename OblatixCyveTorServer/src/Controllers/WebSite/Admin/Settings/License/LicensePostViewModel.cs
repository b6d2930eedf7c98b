/*
 * Request body for Post, selecting trial or full license and supplying the name and key.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License
{
    public class LicensePostViewModel
    {
        public string? LicenseType { get; set; }
        public string? LicenseName { get; set; }
        public string? LicenseKey { get; set; }
    }
}
