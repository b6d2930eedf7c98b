/*
 * Stores a licence change; LicenseStore implements it in app settings.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    public interface ILicenseWriter
    {
        Task ModifyLicenseAsync(LicenseModificationResult modification, CancellationToken cancellationToken);
    }
}
