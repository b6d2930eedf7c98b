/*
 * Maps the saved JSON deployment file onto the legacy CyveTorSettings shape.
 * CreateCyveTorSettingsFromJson copies each section into the matching legacy element and leaves an
 * element null or empty when its source section or value is missing. The user-facing options are
 * copied into one UserSettingsDto.
 */
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.Obsolete.DeploymentFile
{
    /// <summary>
    /// The deployment file that ui-api/setup-obsolete saves; the sections the form always sets
    /// start empty, the others null.
    /// </summary>
    public class JsonDeploymentFile
    {
        /// <summary>
        /// Paths, Database and Server are null until set, so the conversion checks them before use.
        /// </summary>
        public PathsSettings Paths { get; set; }
        public PrivacyAndNotificationsSettings PrivacyAndNotifications { get; set; } = new PrivacyAndNotificationsSettings();
        public DatabaseSettings Database { get; set; }
        public GeneralSettings General { get; set; } = new GeneralSettings();
        public LicensingSettings Licensing { get; set; } = new LicensingSettings();
        public AutomaticVersionCheckSettings AutomaticVersionCheck { get; set; } = new AutomaticVersionCheckSettings();
        public SettingsServer Server { get; set; }
        public TrackingSettings Tracking { get; set; } = new TrackingSettings();
        public ScreenshotsSettings Screenshots { get; set; } = new ScreenshotsSettings();

        /// <summary>
        /// The legacy XML settings of the file: every section that the legacy settings hold.
        /// </summary>
        public static CyveTorSettings CreateCyveTorSettingsFromJson(JsonDeploymentFile file)
        {
            return new CyveTorSettings
            {
                License = file.Licensing?.License == null ? null : new CyveTorSettingsValue { Value = file.Licensing.License },
                Password = string.IsNullOrEmpty(file.Database?.Password) ? null : new CyveTorSettingsValue { Value = file.Database.Password },
                DataDirectory = file.Paths == null ? null : new CyveTorSettingsPath { Path = file.Paths.DataDir },
                TrayIcon = new CyveTorSettingsTrayIcon { Show = file.PrivacyAndNotifications?.ShowTrayIcon ?? true },
                Upgrade = new CyveTorSettingsUpgrade { Check = file.AutomaticVersionCheck?.Enabled },
                TimelinePublisher = file.Server?.SyncInterval == null ? null : new CyveTorSettingsTimelinePublisher { PublishInterval = file.Server.SyncInterval },
                UserSettings = new UserSettingsDto
                {
                    ShowTrayIcon = file.PrivacyAndNotifications?.ShowTrayIcon,
                    ComingFromAwayNotification = file.PrivacyAndNotifications?.ComingFromAwayNotification,
                    AllowEdit = file.General?.AllowEdit,
                    AllowExit = file.General?.AllowExit,
                    EnableScreenshots = file.Screenshots?.EnableScreenshots,
                    AllowOffTheRecord = file.Tracking?.AllowOffTheRecord,
                    AwayWhenInactiveFor = file.Tracking?.AwayWhenInactiveFor,
                    TrackPrivateBrowsing = file.Tracking?.TrackPrivateBrowsing,
                    TrackingLists = file.Tracking?.TrackingLists,
                    TrackingSchedule = LegacyTrackingScheduleDto.ToLegacyTrackingSchedule(file.Tracking?.Schedule)
                },
                Servers = file.Server == null
                    ? []
                    : [
                        new CyveTorSettingsServer
                        {
                            Url = file.Server.Url,
                            Username = file.Server.Username,
                            Password = file.Server.Password,
                            PublishedTimelines = file.Server.Timelines?
                                .Select(a => new CyveTorSettingsServerTimeline { TimelineType = a.SchemaName, TimelineHome = a.Home })
                                .ToArray(),
                            PublishScreenshots = file.Server.PublishScreenshots
                        }
                    ]
            };
        }
    }
}
