/*
 * Carries a license key, its hash and a numeric hash hint as a System.ComponentModel license
 * object that holds no resources.
 */
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    internal class HashedKeyLicense : System.ComponentModel.License
    {
        public HashedKeyLicense(string licenseKey, int hashHint, string licenseKeyHash)
        {
            LicenseKey = licenseKey;
            HashHint = hashHint;
            LicenseKeyHash = licenseKeyHash;
        }

        public override string LicenseKey { get; }
        public string LicenseKeyHash { get; }
        public int HashHint { get; }

        /// <summary>
        /// Empty because the object holds only strings and an int, so there is nothing to release.
        /// </summary>
        public override void Dispose() { }
    }
}
