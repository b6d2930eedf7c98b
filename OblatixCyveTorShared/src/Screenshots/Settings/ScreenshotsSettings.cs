namespace Oblatix.CyveTor.Shared.Screenshots.Settings
{
    /// <summary>
    /// The server's screenshots settings: a null Dir is the default folder, a null
    /// MaxEnvironmentDirSize or KeepDays sets no limit.
    /// </summary>
    public record ScreenshotsSettings(bool Enabled, string? Dir, int? MaxEnvironmentDirSize, int? KeepDays, bool PublishScreenshots)
    {
        public static readonly ScreenshotsSettings Disabled = new ScreenshotsSettings(false, null, null, null, false);
    }
}
