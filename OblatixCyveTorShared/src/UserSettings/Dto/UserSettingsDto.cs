using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Shared.UserSettings.Dto
{
    /// <summary>
    /// The user settings section of the legacy XML settings; null means not set.
    /// </summary>
    public class UserSettingsDto
    {
        public bool? ShowTrayIcon { get; set; }
        public bool? AllowEdit { get; set; }
        public bool? AllowExit { get; set; }
        public bool? ComingFromAwayNotification { get; set; }
        public bool? EnableScreenshots { get; set; }
        public bool? AllowOffTheRecord { get; set; }
        public int? AwayWhenInactiveFor { get; set; }
        public bool? TrackPrivateBrowsing { get; set; }
        public TrackingListsDto TrackingLists { get; set; }
        public LegacyTrackingScheduleDto TrackingSchedule { get; set; }
    }
}
