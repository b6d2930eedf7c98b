namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// Whether the tracker locks its data when it is closed; the settings carry the device's own
    /// number.
    /// </summary>
    public enum LockOnClose
    {
    }
}
