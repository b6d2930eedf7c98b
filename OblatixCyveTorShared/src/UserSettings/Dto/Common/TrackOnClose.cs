namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// Whether the tracker keeps tracking when it is closed; the settings carry the device's own
    /// number.
    /// </summary>
    public enum TrackOnClose
    {
    }
}
