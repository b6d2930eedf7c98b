/*
 * Plain property classes that mirror the tracker's XML settings document element by element, each
 * nested class standing for one child element. Nullable bool and int properties let an element
 * that was never set stay distinct from false or zero. The whole tree is written and read as one
 * XML document.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    /// <summary>
    /// The legacy XML settings file of the tracker (CyveTorSettings.xml).
    /// </summary>
    public class CyveTorSettings
    {
        /// <summary>
        /// As the setup-obsolete endpoint fills it, Value holds the license name and key joined by
        /// a newline.
        /// </summary>
        public CyveTorSettingsValue License { get; set; }
        public CyveTorSettingsValue Password { get; set; }
        public CyveTorSettingsPath DataDirectory { get; set; }
        public CyveTorSettingsTrayIcon TrayIcon { get; set; }
        public CyveTorSettingsUpgrade Upgrade { get; set; }
        public CyveTorSettingsTimelinePublisher TimelinePublisher { get; set; }
        public UserSettingsDto UserSettings { get; set; }
        /// <summary>
        /// Starts as an empty array, so code that builds settings in memory can enumerate the
        /// servers without a null check.
        /// </summary>
        public CyveTorSettingsServer[] Servers { get; set; } = [];
    }

    public class CyveTorSettingsValue
    {
        public string Value { get; set; }
    }

    public class CyveTorSettingsPath
    {
        public string Path { get; set; }
    }

    public class CyveTorSettingsTrayIcon
    {
        public bool? Show { get; set; }
    }

    public class CyveTorSettingsUpgrade
    {
        public bool? Check { get; set; }
    }

    public class CyveTorSettingsTimelinePublisher
    {
        /// <summary>
        /// Seconds between two publications.
        /// </summary>
        public int? PublishInterval { get; set; }
    }

    public class CyveTorSettingsServer
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public CyveTorSettingsServerTimeline[] PublishedTimelines { get; set; }
        public bool? PublishScreenshots { get; set; }
    }

    public class CyveTorSettingsServerTimeline
    {
        public string TimelineType { get; set; }
        public string TimelineHome { get; set; }
    }
}
