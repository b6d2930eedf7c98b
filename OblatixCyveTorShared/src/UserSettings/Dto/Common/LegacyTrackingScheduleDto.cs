/*
 * Converts tracking schedules between the flat legacy form and the grouped form, in which each day
 * holds its enabled ranges. Both directions return null when the schedule or its days are null.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// The tracking schedule of the legacy XML settings: one entry per day of week and time range.
    /// </summary>
    public class LegacyTrackingScheduleDto
    {
        public LegacyTrackingScheduleDay[] Days { get; set; }

        public static TrackingScheduleDto FromLegacyTrackingSchedule(LegacyTrackingScheduleDto schedule)
        {
            // Entries that share a day of week are gathered into one day and keep their order.
            // Days appear in the order each first occurs.
            return schedule?.Days == null
                ? null
                : new TrackingScheduleDto
                {
                    Days = schedule.Days
                        .GroupBy(a => a.DayOfWeek)
                        .Select(a => new Day(a.Key, a.Select(b => new TrackingEnabledDto(b.From, b.To)).ToArray()))
                        .ToArray()
                };
        }

        public static LegacyTrackingScheduleDto ToLegacyTrackingSchedule(TrackingScheduleDto schedule)
        {
            // Each enabled range becomes its own entry, so converting back groups the entries by
            // day again.
            return schedule?.Days == null
                ? null
                : new LegacyTrackingScheduleDto
                {
                    Days = schedule.Days
                        .SelectMany(a => a.Enabled, (day, range) => new LegacyTrackingScheduleDay { DayOfWeek = day.DayOfWeek, From = range.From, To = range.To })
                        .ToArray()
                };
        }
    }

    public class LegacyTrackingScheduleDay
    {
        public int DayOfWeek { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
