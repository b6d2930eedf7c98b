/*
 * Reads and writes the deployment file as one app setting. Both directions use the same key, and
 * writes ask for the value to be persisted.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete.DeploymentFile
{
    /// <summary>
    /// The deployment file that ui-api/setup-obsolete saves, under the key "deployment.file".
    /// </summary>
    public static class JsonDeploymentFileAppSettingsExtensions
    {
        public static JsonDeploymentFile GetDeploymentFile(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<JsonDeploymentFile>("deployment.file");
        }

        public static void SetDeploymentFile(this IGlobalAppSettingsUpdater updater, JsonDeploymentFile value)
        {
            updater.Update("deployment.file", value, UpdateOptions.Persist);
        }
    }
}
