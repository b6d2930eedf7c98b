using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Screenshots.Settings
{
    /// <summary>
    /// The screenshots settings under the key "screenshots"; unset they are disabled.
    /// </summary>
    public static class ScreenshotsSettingsAppSettingsExtensions
    {
        public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<ScreenshotsSettings>("screenshots") ?? ScreenshotsSettings.Disabled;
        }

        public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings value)
        {
            updater.Update("screenshots", value, UpdateOptions.Persist);
        }

        /// <summary>
        /// Keeps the other screenshots settings as they are.
        /// </summary>
        public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
        {
            updater.SetScreenshotsSettings(updater.GetScreenshotsSettings() with { Enabled = enabled });
        }
    }
}
