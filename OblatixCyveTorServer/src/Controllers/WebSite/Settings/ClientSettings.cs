/*
 * Holds the stored client settings JSON with an enabled flag, plus plain setting shapes whose
 * properties are mostly nullable so that an unset value can be told apart from false or zero.
 * ClientSettings keeps the raw text, and DeserializeSettings turns it into a ClientSettingsDto on
 * demand. The other classes and enums are data holders with no behaviour of their own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    /// <summary>
    /// Raw settings text paired with the flag that says whether it should be used; both are
    /// settable after construction.
    /// </summary>
    public class ClientSettings
    {
        public string Content { get; set; }
        public bool Enabled { get; set; }

        public ClientSettings(string settings, bool enabled)
        {
            Content = settings;
            Enabled = enabled;
        }

        /// <summary>
        /// Parses Content on every call, with no caching, so each call returns a new
        /// ClientSettingsDto and repeats the JSON cost.
        /// </summary>
        public ClientSettingsDto DeserializeSettings()
        {
            return JsonConvert.DeserializeObject<ClientSettingsDto>(Content);
        }
    }
    
    /// <summary>
    /// Each nullable property here is null when no value is given, which differs from an explicit
    /// false, zero or first enum member.
    /// </summary>
    public class DisplaySettings
    {
        public TimeSpanFormat? StatisticsTimeSpanFormat { get; set; }
        public TimeSpanFormat? DaySummaryTimeSpanFormat { get; set; }
        /// <summary>
        /// Nullable int with no unit or range checked anywhere in this code.
        /// </summary>
        public int? DayStartShift { get; set; }
    }

    public class ExportSettings
    {
        public ExportDateTimeFormat? DateTimeFormat { get; set; }
    }

    public class TrackingSettings
    {
        public bool? TrackWindowTitles { get; set; }
        public TrackingListsDto TrackingLists { get; set; }
        public TrackingScheduleDto Schedule { get; set; }
        public bool? AllowOffTheRecord { get; set; }
        public bool? TrackPrivateBrowsing { get; set; }
        /// <summary>
        /// Plain ints with no unit enforced here; a null means unset, not zero.
        /// </summary>
        public int? AwayWhenInactiveFor { get; set; }
        public bool? TrackAwayWithIdleTime { get; set; }
        public bool? TreatSoundAsActive { get; set; }
        public int? MinActivityDuration { get; set; }
        public bool? TrackFavicons { get; set; }
        public TrackingScreenshots Screenshots { get; set; }
        public bool? ShowOvernightInactivity { get; set; }
        public bool? ShowAwayViewAlwaysAfterUnlock { get; set; }
    }

    public class GeneralSettings
    {
        public bool? AllowEditSettings { get; set; }
        public bool? AllowExit { get; set; }
        public bool? KeepUiRunningWhenClosed { get; set; }
        public bool? AlwaysRunMinimized { get; set; }
        public bool? StartWhenWindowsStarts { get; set; }
        public bool? ProcessMonitorEnabled { get; set; }
        
        /// <summary>
        /// Uses the System.DayOfWeek enum, unlike ScheduledBackupSettings.DayOfWeek, which is a
        /// plain int.
        /// </summary>
        public DayOfWeek? FirstDayOfWeek { get; set; }
    }

    public class PrivacyAndNotificationsSettings
    {
        public bool? ShowTrayIcon { get; set; }
        public bool? ComingFromAwayNotification { get; set; }
        public bool? ShowAwayViewIfStopwatchIsRunning { get; set; }
        public TrackOnClose? TrackOnClose { get; set; }
        public LockOnClose? LockOnClose { get; set; }
    }

    public class ScreenshotsSettings
    {
        public bool? Enabled { get; set; }
        public string Dir { get; set; }
        public int? MaxEnvironmentDirSize { get; set; }
        public int? KeepDays { get; set; }
    }

    /// <summary>
    /// Wraps the screenshot options in a Settings object, so a reader must check both
    /// TrackingSettings.Screenshots and its Settings for null.
    /// </summary>
    public class TrackingScreenshots
    {
        public TrackingScreenshotsSettings Settings { get; set; }
    }
    
    /// <summary>
    /// Members take the implicit values 0, 1 and 2 in declaration order. Reordering them changes
    /// the number that stands for each mode wherever numbers are stored.
    /// </summary>
    public enum ScreenCaptureMode
    {
        AllScreens,
        ActiveScreen,
        ActiveWindow
    }
    
    /// <summary>
    /// As with ScreenCaptureMode, Png is 0, Jpg is 1 and Ico is 2, so the member order must stay
    /// fixed.
    /// </summary>
    public enum ImageFormat
    {
        Png,
        Jpg,
        Ico
    }
    
    public class TrackingScreenshotsSettings
    {
        public ScreenCaptureMode? CaptureMode { get; set; }
        public ImageFormat? Format { get; set; }
        public int? Quality { get; set; }
        public int? ResolutionScale { get; set; }
        public int? Interval { get; set; }
        public bool? DoNotObserveApplicationChange { get; set; }
        public bool? TooltipDisplay { get; set; }
        /// <summary>
        /// Null arrays and empty arrays are distinct states here; no code in this class merges
        /// them.
        /// </summary>
        public string[] ProcessWhitelist { get; set; }
        public string[] ProcessBlacklist { get; set; }
    }

    public class DatabaseSettings
    {
        public string ForcedPassword { get; set; }
    }

    public class LicensingSettings
    {
        public string License { get; set; }
    }

    public class AutomaticVersionCheckSettings
    {
        public bool? Enabled { get; set; }
    }

    public class PathsSettings
    {
        public string DataDir { get; set; }
    }

    public class TaggingSettings
    {
        public bool? LoginRequired { get; set; }
        public int? ReminderInterval { get; set; }
    }

    /// <summary>
    /// Implicit values run from None = 0 up to Strict = 2, so default(ApproveServerTagsType) is
    /// None.
    /// </summary>
    public enum ApproveServerTagsType
    {
        None,
        Warn,
        Strict
    }

    public class ScheduledBackupSettings
    {
        public bool? Enabled { get; set; }
        /// <summary>
        /// An int rather than System.DayOfWeek, so no range is enforced by the type.
        /// </summary>
        public int? DayOfWeek { get; set; }
        /// <summary>
        /// Nullable TimeSpan; a null means no time of day was given.
        /// </summary>
        public TimeSpan? TimeOfDay { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string[] Features { get; set; }
        public int? KeepCount { get; set; }
    }

    public class ConnectionSettings
    {
        public ProxySettings Proxy { get; set; }
    }

    public class ProxySettings
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
