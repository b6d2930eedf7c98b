namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    /// <summary>
    /// Verifies licence keys. Verifying a key needs the licensing key material, which this build
    /// does not hold, so no name and key verifies: every one is refused.
    /// </summary>
    public class LicenseDataProvider
    {
        /// <summary>
        /// The data of a verified licence, or null when the name and key do not verify.
        /// </summary>
        public LicenseData? ReadLicense(string? licenseName, string? licenseKey)
        {
            return null;
        }
    }
}
