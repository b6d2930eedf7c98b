namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete
{
    public class ScreenshotsSettings
    {
        /// <summary>
        /// Null means the setting was not supplied.
        /// </summary>
        public bool? EnableScreenshots { get; set; }
    }
}
