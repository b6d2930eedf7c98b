using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Tells work days from weekends (Saturday and Sunday) and work-free days, and measures days.
/// </summary>
public class RangeService
{
    private readonly HashSet<Date> _workFreeDays;

    public RangeService(IEnumerable<Date> workFreeDays)
    {
        _workFreeDays = workFreeDays.ToHashSet();
    }

    public Date[] GetAllDays(Date from, Date to) => from.Through(to).ToArray();

    public bool IsWorkFreeDay(Date day) => _workFreeDays.Contains(day);

    public bool IsWeekend(Date day) => day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;

    public bool IsWorkDay(Date day) => !IsWeekend(day) && !IsWorkFreeDay(day);

    /// <summary>
    /// Seconds from one time of day to a later one, both in seconds since midnight.
    /// </summary>
    public static int GetDuration(int startSeconds, int endSeconds) => endSeconds - startSeconds;

    /// <summary>
    /// The day's active time in seconds.
    /// </summary>
    public static int GetTotalWorkTime(GetActiveTimeDay day, ActiveTimeSource activeTimeSource) => (int)day.ActiveTime.TotalSeconds;

    /// <summary>
    /// The seconds the day's users are expected to work: each user's own expected seconds, or the
    /// given ones for a user without.
    /// </summary>
    public static int GetExpectedUserWorkHoursByActiveUsers(GetActiveTimeDay day, int expectedUserWorkHoursInSeconds, Dictionary<int, int> expectedWorkHoursByUser) =>
        day.UserIds.Sum(a => expectedWorkHoursByUser.TryGetValue(a, out var seconds) ? seconds : expectedUserWorkHoursInSeconds);
}
