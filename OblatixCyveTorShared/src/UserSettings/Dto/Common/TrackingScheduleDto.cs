namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    /// <summary>
    /// When tracking runs: the listed days of week, each with its time ranges.
    /// </summary>
    public class TrackingScheduleDto
    {
        public Day[] Days { get; set; }
    }

    /// <summary>
    /// A day of week by number and the time ranges tracked on it.
    /// </summary>
    public record Day(int DayOfWeek, TrackingEnabledDto[] Enabled);

    /// <summary>
    /// A tracked time range of a day, "hh:mm" to "hh:mm".
    /// </summary>
    public record TrackingEnabledDto(string From, string To);
}
