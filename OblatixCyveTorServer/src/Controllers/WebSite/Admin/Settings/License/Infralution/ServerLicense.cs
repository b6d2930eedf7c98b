namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    public record ServerLicense(ActiveLicense ActiveLicense, TrialLicense TrialLicense);

    public record ActiveLicense(bool HasLicense, string? LicensedTo, string? LicenseKey)
    {
        public static readonly ActiveLicense None = new ActiveLicense(false, null, null);
    }

    public record TrialLicense(DateOnly? FreeUpgradeExpirationDate, int? Quantity, string? LicenseKeyHash)
    {
        /// <summary>
        /// Without a licence the server counts one user.
        /// </summary>
        public static readonly TrialLicense Trial = new TrialLicense(null, 1, null);
    }

    /// <summary>
    /// What a verified licence key says.
    /// </summary>
    public record LicenseData(bool IsExpired, DateOnly? Expires, int? Quantity);
}
