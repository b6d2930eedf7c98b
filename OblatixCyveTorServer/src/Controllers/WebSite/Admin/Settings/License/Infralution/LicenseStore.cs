/*
 * Reads and writes one global setting that holds the licence as two newline-separated parts. Read
 * parses and checks the value through LicenseDataProvider on each call and falls back to the trial
 * licence; ModifyLicenseAsync overwrites the whole value.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    /// <summary>
    /// Keeps the licence in the setting licensing.license.
    /// </summary>
    public class LicenseStore : ILicenseReader, ILicenseWriter
    {
        private const string LicenseKey = "licensing.license";

        private readonly GlobalAppSettings _globalAppSettings;
        private readonly LicenseDataProvider _licenseDataProvider;

        public LicenseStore(GlobalAppSettings globalAppSettings, LicenseDataProvider licenseDataProvider)
        {
            _globalAppSettings = globalAppSettings;
            _licenseDataProvider = licenseDataProvider;
        }

        public ServerLicense? Read()
        {
            // Split stops after the first newline, so "a\nb\nc" gives "a" and "b\nc". A value with
            // no newline gives one part and counts as no licence.
            var parts = _globalAppSettings.GetSnapshot().Get<string>(LicenseKey)?.Split('\n', 2);
            var data = parts?.Length == 2 ? _licenseDataProvider.ReadLicense(parts[0], parts[1]) : null;

            // A missing, unreadable or expired licence gives ActiveLicense.None with
            // TrialLicense.Trial. Only a current licence carries its expiry, its quantity and the
            // Base64 hash of the second part.
            return data is { IsExpired: false }
                ? new ServerLicense(
                    new ActiveLicense(true, parts![0], parts[1]),
                    new TrialLicense(data.Expires, data.Quantity, HashHelper.GetHashAsBase64String(parts[1])))
                : new ServerLicense(ActiveLicense.None, TrialLicense.Trial);
        }

        public async Task ModifyLicenseAsync(LicenseModificationResult modification, CancellationToken cancellationToken)
        {
            // The updater is disposed when the method ends, after the commit.
            using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
            // modification.License replaces the whole stored value and is marked to persist.
            updater.Update(LicenseKey, modification.License, UpdateOptions.Persist);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
