namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// How the tracker shows time spans; the settings carry the device's own number.
    /// </summary>
    public enum TimeSpanFormat
    {
    }
}
