/*
 * Builds the active days report in one pass. It loads the activity timelines the report query
 * allows, all users, and the work-day calendar, then groups the timelines by owner and,
 * optionally, by computer. Each group's Active activities become clipped per-day totals. Each
 * group then gets average start and end times, its first activity date, and its days split into
 * work days and work-free days. Groups are ordered by user id, then by computer.
 */
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// The active days of each user, or of each user on each computer, from the active time of the
/// CyveTor/ComputerUsage timelines.
/// </summary>
public class ActiveDaysReport
{
    /// <summary>
    /// The groupBy that makes a group per user and computer; any other value makes one per user.
    /// </summary>
    public const int GroupByUserEnvironment = 1;

    /// <summary>
    /// Only activities whose group key is this value count as active time.
    /// </summary>
    private const string ActiveGroupKey = "Active";

    private readonly AnalyticsService _analyticsService;
    private readonly ITimelineService _timelineService;
    private readonly IUserDatabase _userDatabase;
    private readonly RangeServiceProvider _rangeServiceProvider;

    public ActiveDaysReport(AnalyticsService analyticsService, ITimelineService timelineService, IUserDatabase userDatabase, RangeServiceProvider rangeServiceProvider)
    {
        _analyticsService = analyticsService;
        _timelineService = timelineService;
        _userDatabase = userDatabase;
        _rangeServiceProvider = rangeServiceProvider;
    }

    /// <summary>
    /// Counts the active time from..to on the given days of week and hours of day. A group's work
    /// days are the work days of the range up to today; its first activity date is that of its
    /// first active time ever.
    /// </summary>
    public async Task<ActiveDaysResult> GetAsync(string from, string to, int? teamId, string[] userIds, int groupBy, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        var fromDate = from.ToDate();
        var toDate = to.ToDate();
        // The filter limits time to the range and to the chosen days of week and hours of day;
        // Clip below applies it.
        var filter = new ReportTimeFilter(fromDate, toDate, AnalyticsService.ParseDaysOfWeek(daysOfWeek), AnalyticsService.ParseHoursOfDay(hoursOfDay));

        var query = await _analyticsService.CreateReportQueryAsync(ReportGroupType.Activity, teamId, userIds, cancellationToken).ConfigureAwait(false);
        var schemaName = ReportGroupTypeMap.GetSchemaName(ReportGroupType.Activity);
        // Timelines must be of the Activity schema and also pass the query's filter, which is
        // built from teamId and userIds.
        var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.Schema?.Type.Name == schemaName && query.TimelineFilter(a));
        // Users are keyed by id to supply names; a timeline owner missing here still gets a group,
        // named by its id.
        var users = (await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.UserId);
        var rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken).ConfigureAwait(false);

        var today = new Date(DateTime.Today);
        // Work days end at today, so a range from day 1 to day 31 viewed on day 10 lists only the
        // work days of days 1 to 10.
        var allWorkDays = fromDate.Through(toDate < today ? toDate : today).Where(rangeService.IsWorkDay).Select(a => a.StartDateTime()).ToArray();

        var groups = timelines
            .GroupBy(a => new UserEnvironment(a.OwnerId, groupBy == GroupByUserEnvironment ? a.EnvironmentId : null))
            .OrderBy(a => a.Key.UserId)
            .ThenBy(a => a.Key.EnvironmentId, StringComparer.Ordinal)
            .Select(timelineGroup =>
            {
                var (userId, environmentId) = timelineGroup.Key;
                // Activities are gathered over all of the group's timelines before clipping, so
                // the first activity date below is not limited to the range.
                var activities = timelineGroup.SelectMany(a => a.Activities).Where(a => a.Group?.Key == ActiveGroupKey).ToArray();
                var days = activities
                    .SelectMany(a => filter.Clip(a.StartTime, a.EndTime))
                    .GroupBy(a => new Date(a.Start))
                    .OrderBy(a => a.Key)
                    .Select(a => new GetActiveTimeDay(
                        a.Key,
                        a.Min(b => b.Start - a.Key.StartDateTime()),
                        a.Max(b => b.End - a.Key.StartDateTime()),
                        TimeSpan.FromTicks(a.Sum(b => (b.End - b.Start).Ticks)),
                        [userId]))
                    .ToArray();

                // A user missing from the database is shown as "User 42".
                var name = users.TryGetValue(userId, out var user) ? user.DisplayName : $"User {userId}";
                var group = new GetActiveTimeGroup(
                    environmentId == null ? $"{userId}" : $"{userId}/{environmentId}",
                    environmentId == null ? name : $"{name} ({environmentId})",
                    Average(days.Select(a => a.ActiveAverageStartTime)),
                    Average(days.Select(a => a.ActiveAverageEndTime)),
                    days);
                // Takes the date of the earliest Active start of all time, or null when the group
                // has none.
                var firstActivityDate = activities.Length == 0 ? (DateTime?)null : activities.Min(a => a.StartTime.DateTime).Date;

                return new ActiveDaysGroupViewModel(group)
                {
                    FirstActivityDate = firstActivityDate,
                    WasEverActiveBeforeRange = firstActivityDate < fromDate.StartDateTime(),
                    AllWorkDays = allWorkDays,
                    WorkedWorkDays = days.Where(a => rangeService.IsWorkDay(a.Day)).ToArray(),
                    WorkedWorkFreeDays = days.Where(a => !rangeService.IsWorkDay(a.Day)).ToArray()
                };
            })
            .ToArray();

        return new ActiveDaysResult { Groups = groups, FromDate = fromDate, ToDate = toDate };
    }

    private static TimeSpan? Average(IEnumerable<TimeSpan> times)
    {
        var ticks = times.Select(a => a.Ticks).ToArray();
        // Ticks are averaged as a double and truncated; an empty set gives null rather than zero.
        return ticks.Length == 0 ? null : TimeSpan.FromTicks((long)ticks.Average());
    }
}
