/*
 * Reads and writes environment display settings in the global app settings under the key
 * "environmentDisplay". The setter uses UpdateOptions.Persist.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

public static class EnvironmentDisplayAppSettingsExtensions
{
    public static EnvironmentDisplaySettings GetEnvironmentDisplay(this IGlobalAppSettingsSnapshot snapshot)
    {
        return snapshot.Get<EnvironmentDisplaySettings>("environmentDisplay");
    }

    public static void SetEnvironmentDisplay(this IGlobalAppSettingsUpdater updater, EnvironmentDisplaySettings value)
    {
        // This key must match the one in GetEnvironmentDisplay, or saved values would not be read
        // back.
        updater.Update("environmentDisplay", value, UpdateOptions.Persist);
    }
}
