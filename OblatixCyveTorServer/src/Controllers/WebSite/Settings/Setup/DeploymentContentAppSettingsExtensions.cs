/*
 * Reads and writes the deployment file through one setting key, so GetDeploymentContent looks up
 * the value that SetDeploymentContent stores with UpdateOptions.Persist.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Setup
{
    /// <summary>
    /// The tracker deployment file that ui-api/setup saves, under the key "deployment.content".
    /// </summary>
    public static class DeploymentContentAppSettingsExtensions
    {
        public static DeploymentFileDto GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
        {
            // Unlike GetClientSettings, this supplies no default, so callers get whatever Get
            // returns for an unset key.
            return snapshot.Get<DeploymentFileDto>("deployment.content");
        }

        public static void SetDeploymentContent(this IGlobalAppSettingsUpdater updater, DeploymentFileDto value)
        {
            updater.Update("deployment.content", value, UpdateOptions.Persist);
        }
    }
}
