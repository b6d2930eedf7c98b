namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    public interface ILicenseReader
    {
        /// <summary>
        /// The server's licence: the stored one when its key verifies, the trial otherwise.
        /// </summary>
        ServerLicense? Read();
    }
}
