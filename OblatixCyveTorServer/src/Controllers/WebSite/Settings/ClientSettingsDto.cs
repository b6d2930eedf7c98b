/*
 * Converts device client settings between the JSON shape (ClientSettingsDto with its nested
 * SettingsServer) and the legacy XML shape (CyveTorSettings), and supplies a default JSON
 * configuration. FromXmlStringDeploymentFileToJson deserializes a deployment XML string and maps
 * its sections into the DTO. It hands the first legacy server to
 * SettingsServer.CreateServerDtoFromLegacy, which routes each published timeline through
 * SettingsServerTimeline so that a missing home becomes "device". SettingsServerTimelineDto.Create
 * then writes that home back as null. CreateCyveTorSettingsFromJson goes the other way and uses
 * CreateCyveTorSettingsServerFromJsonServer for the server part. The types share no mutable state,
 * and each conversion builds new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.UserSettings.Dto;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.Xml;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Mirrors the device JSON settings file; the underscore members carry override policy strings
    /// such as "forbid" and "allow" and are serialized under those exact names.
    /// </summary>
    public class ClientSettingsDto
    {
        public string _override { get; set; }
        public PathsSettings Paths { get; set; }
        public AutomaticVersionCheckSettings AutomaticVersionCheck { get; set; }
        public GeneralSettings General { get; set; }
        public ScreenshotsSettings Screenshots { get; set; }
        public PrivacyAndNotificationsSettings PrivacyAndNotifications { get; set; }
        public TrackingSettings Tracking { get; set; }
        public DatabaseSettings Database { get; set; }
        public SettingsServer Server { get; set; }
        public ScheduledBackupSettings ScheduledBackup { get; set; }
        public TaggingSettings Tagging { get; set; }
        public ExportSettings Export { get; set; }
        public DisplaySettings Display { get; set; }
        public LicensingSettings Licensing { get; set; }
        public ConnectionSettings Connection { get; set; }

        /// <summary>
        /// Defaults forbid local overrides overall but let devices override the timeline list and
        /// screenshot publishing; only the Tags timeline is homed on the server.
        /// </summary>
        public static ClientSettingsDto CreateDefault()
        {
            // Null homes here read as device once wrapped in SettingsServerTimeline, so of these
            // six schemas only Tags is server-homed. A sync interval of 300 survives a legacy
            // round trip, whereas 60 would come back as null from CreateServerDtoFromLegacy.
            return new ClientSettingsDto
            {
                _override = "forbid",
                Server = new SettingsServer
                {
                    Timelines = new[]
                    {
                        new SettingsServerTimelineDto { Home = TimelineHome.Server, SchemaName = "CyveTor/Tags" },
                        new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/ComputerUsage" },
                        new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Applications" },
                        new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Documents" },
                        new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/PhoneCalls" },
                        new SettingsServerTimelineDto { Home = null, SchemaName = "CyveTor/Locations" },
                    },
                    PublishScreenshots = true,
                    SyncInterval = 300,
                    _overrideTimelines = "allow",
                    _overridePublishScreenshots = "allow"
                },
                Tracking = new TrackingSettings
                {
                    AllowOffTheRecord = true
                },
                General = new GeneralSettings
                {
                    AllowEditSettings = true
                }
            };
        }
        
        /// <summary>
        /// Builds legacy XML settings from JSON; only sync interval, forced password, tray icon and
        /// server URL and credentials carry over. Servers always holds one element, which is null
        /// when the JSON has no server.
        /// </summary>
        public static CyveTorSettings CreateCyveTorSettingsFromJson(ClientSettingsDto jsonSettings)
        {
            var setup = new CyveTorSettings();

            // A null Server also yields a null SyncInterval, so TimelinePublisher stays unset and
            // the legacy file keeps its own publish interval default.
            if (jsonSettings.Server?.SyncInterval != null)
            {
                setup.TimelinePublisher = new CyveTorSettingsTimelinePublisher
                {
                    PublishInterval = jsonSettings.Server?.SyncInterval
                };
            }

            // An empty forced password is treated the same as a missing one, so no Password
            // element is written.
            if (!string.IsNullOrEmpty(jsonSettings.Database?.ForcedPassword))
            {
                setup.Password = new CyveTorSettingsValue
                {
                    Value = jsonSettings.Database.ForcedPassword
                };
            }

            // UserSettings is always created; when the JSON has no PrivacyAndNotifications
            // section, ShowTrayIcon is simply null inside it.
            setup.UserSettings = new UserSettingsDto { ShowTrayIcon = jsonSettings.PrivacyAndNotifications?.ShowTrayIcon, };
            
            setup.Servers = new[] { SettingsServer.CreateCyveTorSettingsServerFromJsonServer(jsonSettings.Server) };
            
            return setup;
        }

        /// <summary>
        /// Null input yields null; malformed XML fails in the deserializer. Only the first legacy
        /// server is converted.
        /// </summary>
        public static ClientSettingsDto FromXmlStringDeploymentFileToJson(string setup)
        {
            // The null check runs before the serializer is built, so a missing deployment file
            // costs nothing and callers must handle a null result.
            if (setup == null)
                return null;
                
            var settingsSerializer = new MemoryXmlSerializer<CyveTorSettings>();

            var settings = settingsSerializer.Deserialize(setup);

            // Every section except Server is created even when the legacy file lacks the source
            // element, leaving null values inside. ShowTrayIcon is the one field given a fallback:
            // it is true when TrayIcon is absent.
            var jsonSettings = new ClientSettingsDto
            {
                AutomaticVersionCheck = new AutomaticVersionCheckSettings
                {
                    Enabled = settings.Upgrade?.Check,
                },
                Database = new DatabaseSettings
                {
                    ForcedPassword = settings.Password?.Value,
                },
                General = new GeneralSettings()
                {
                    AllowEditSettings = settings.UserSettings?.AllowEdit,
                    AllowExit = settings.UserSettings?.AllowExit,
                },
                Paths = new PathsSettings
                {
                    DataDir = settings.DataDirectory?.Path
                },
                PrivacyAndNotifications = new PrivacyAndNotificationsSettings
                {
                    ComingFromAwayNotification = settings.UserSettings?.ComingFromAwayNotification,
                    ShowTrayIcon = settings.TrayIcon?.Show ?? true,
                },
                Screenshots = new ScreenshotsSettings
                {
                    Enabled = settings.UserSettings?.EnableScreenshots
                },
                Server = settings.Servers.FirstOrDefault() != null
                    ? SettingsServer.CreateServerDtoFromLegacy(settings.Servers.FirstOrDefault(), settings.TimelinePublisher?.PublishInterval)
                    : null,
                Tracking = new TrackingSettings()
                {
                    AllowOffTheRecord = settings.UserSettings?.AllowOffTheRecord,
                    AwayWhenInactiveFor = settings.UserSettings?.AwayWhenInactiveFor,
                    TrackingLists = settings.UserSettings?.TrackingLists,
                    Schedule = LegacyTrackingScheduleDto.FromLegacyTrackingSchedule(settings.UserSettings?.TrackingSchedule),
                    TrackPrivateBrowsing = settings.UserSettings?.TrackPrivateBrowsing
                },
            };

            return jsonSettings;
        }
    }

    /// <summary>
    /// Holds the two accepted home strings as lowercase values; comparisons in
    /// SettingsServerTimeline ignore case, but SettingsServerTimelineDto.Create matches DefaultHome
    /// exactly.
    /// </summary>
    public static class TimelineHome
    {
        public static readonly string Device = "device";
        public static readonly string Server = "server";
    }

    /// <summary>
    /// A missing home is treated as device both when built and when compared, so null and "device"
    /// match each other.
    /// </summary>
    public class SettingsServerTimeline
    {
        /// <summary>
        /// Chosen home for timelines whose home is unspecified, used both in the constructor and in
        /// Includes.
        /// </summary>
        public static readonly string DefaultHome = TimelineHome.Device;

        public SettingsServerTimeline(string schemaName, string home)
        {
            SchemaName = schemaName;
            // Normalizing here means Home is never null, so Create and Includes can compare
            // against it directly.
            Home = home ?? DefaultHome;
        }

        public string SchemaName { get; }
        public string Home { get; }

        /// <summary>
        /// Schema and home compare case-insensitively; a schema mismatch is false whatever the
        /// home.
        /// </summary>
        public bool Includes(string timelineSchemaName, string home)
        {
            // Example: for a timeline built as ("CyveTor/Tags", "server"),
            // Includes("cyvetor/tags", "SERVER") is true. Includes("CyveTor/Tags", null) compares
            // "server" with "device" and is false.
            if (string.Equals(SchemaName, timelineSchemaName, StringComparison.OrdinalIgnoreCase))
            {
                return string.Equals(Home, home ?? DefaultHome, StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }

    public class SettingsServerTimelineDto
    {
        public string SchemaName { get; set; }
        public string Home { get; set; }

        /// <summary>
        /// Writes the default home back as null so the JSON stays minimal; null input gives null.
        /// </summary>
        public static SettingsServerTimelineDto Create(SettingsServerTimeline timeline)
        {
            // The home test is a plain case-sensitive string equality. So a home of "device"
            // becomes null, while "Device" is kept as written. Example: legacy home null becomes
            // "device" in the constructor and is written back as null here.
            return timeline == null
                ? null
                : new SettingsServerTimelineDto
                {
                    SchemaName = timeline.SchemaName,
                    Home = timeline.Home == SettingsServerTimeline.DefaultHome ? null : timeline.Home
                };
        }
    }

    /// <summary>
    /// JSON server section; the underscore members carry override policy strings for the timeline
    /// list and screenshot publishing, as set in CreateDefault.
    /// </summary>
    public class SettingsServer
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string AuthenticationType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int? SyncInterval { get; set; }
        public int? TagRefreshInterval { get; set; }
        public KeyValuePair<string, string>[] DefaultRequestHeaders { get; set; }
        public SettingsServerTimelineDto[] Timelines { get; set; }
        public bool? PublishScreenshots { get; set; }
        public ApproveServerTagsType? ApproveTagsType { get; set; }
        public string _overrideTimelines { get; set; }
        public string _overridePublishScreenshots { get; set; }

        /// <summary>
        /// The URL doubles as the server id, and authentication is always taken to be Windows for
        /// legacy servers.
        /// </summary>
        public static SettingsServer CreateServerDtoFromLegacy(
            CyveTorSettingsServer server,
            int? publishInterval)
        {
            var serverId = server.Url;

            // SyncInterval maps both null and 60 to null, so 60 is treated as the implicit value
            // and omitted; 300 stays 300. Timelines is null when the legacy server lists no
            // published timelines. Token, tag-refresh and header fields have no legacy source and
            // are left null.
            var js = new SettingsServer
            {
                Id = serverId,
                Url = server.Url,
                AuthenticationType = "Windows",
                Username = server.Username,
                Password = server.Password,
                AccessToken = null,
                RefreshToken = null,
                SyncInterval = (publishInterval == null || publishInterval == 60) ? null : publishInterval,
                TagRefreshInterval = null,
                DefaultRequestHeaders = null,
                Timelines = server.PublishedTimelines?.Select(a => SettingsServerTimelineDto.Create(new SettingsServerTimeline(a.TimelineType, a.TimelineHome))).ToArray(),
                PublishScreenshots = server.PublishScreenshots
            };

            return js;
        }

        /// <summary>
        /// Maps the setup form's option, "none", "warn" or "strict" in any letter case; any other
        /// value is None.
        /// </summary>
        public static ApproveServerTagsType ApprovedTagTypeMapper(string option)
        {
            // TryParse with ignoreCase also accepts numeric strings, and IsDefined then rejects
            // numbers outside the enum, so "7" falls to None unless 7 is defined. A null or empty
            // option fails TryParse and also gives None.
            return Enum.TryParse<ApproveServerTagsType>(option, true, out var type) && Enum.IsDefined(type)
                ? type
                : ApproveServerTagsType.None;
        }

        /// <summary>
        /// Only URL, username and password reach the legacy server. Authentication type, tokens,
        /// intervals, timelines and screenshot publishing are not carried over. A null server maps
        /// to null, which CreateCyveTorSettingsFromJson stores as the single Servers element.
        /// </summary>
        public static CyveTorSettingsServer CreateCyveTorSettingsServerFromJsonServer(SettingsServer server)
        {
            if (server == null)
                return null;

            var serverSetting = new CyveTorSettingsServer
            {
                Url = server.Url,
                Username = server.Username,
                Password = server.Password
            };

            return serverSetting;
        }
    }
}
