/*
 * Image formats that client settings allow for screenshots.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public enum ClientSettingsScreenshotsImageFormat
    {
        Png,
        Jpg,
        Webp
    }
}
