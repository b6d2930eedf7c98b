namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    /// <summary>
    /// A change of the stored licence, in the form the setting licensing.license holds: "trial",
    /// or the name and key joined by a newline.
    /// </summary>
    public record LicenseModificationResult(string License)
    {
        public static readonly LicenseModificationResult DowngradeToTrialLicense = new LicenseModificationResult("trial");

        public static LicenseModificationResult UpgradeToActiveLicense(string licenseName, string licenseKey)
        {
            return new LicenseModificationResult(licenseName + "\n" + licenseKey);
        }
    }
}
