/*
 * Ranks the groups of one type by the time they take inside a date, weekday and hour filter. The
 * query's group type picks the timeline schema, and the query's own timeline filter narrows the
 * timelines further. Each activity is clipped by ReportTimeFilter before its hours count. The top
 * groups come back with their hours and their share of the overall total.
 */
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups
{
    /// <summary>
    /// Sums the hours per group of the query's group type over the timelines that its filter
    /// keeps.
    /// </summary>
    public class TopGroupsReports
    {
        private readonly ITimelineService _timelineService;

        public TopGroupsReports(ITimelineService timelineService)
        {
            _timelineService = timelineService;
        }

        public async Task<TopGroupsReportsResult> GetAsync(GetTopGroupsQuery query, CancellationToken cancellationToken)
        {
            // A query without a group type is rejected before any timeline is loaded.
            var groupType = query.ReportQuery.GroupType ?? throw new ArgumentException("The query has no group type.", nameof(query));
            var schemaName = ReportGroupTypeMap.GetSchemaName(groupType);
            var filter = new ReportTimeFilter(query.From, query.To, query.DaysOfWeek, query.HoursOfDay);

            var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                .Where(a => a.Schema?.Type.Name == schemaName && query.ReportQuery.TimelineFilter(a));

            // Applications and titles groups by the application and the title together.
            var groups = timelines
                .SelectMany(a => a.Activities)
                .Where(a => a.Group != null)
                .Select(a => groupType == ReportGroupType.ApplicationsAndTitles
                    ? (Key: a.Group.Key + "\n" + a.Title, DisplayName: a.Group.DisplayName + " - " + a.Title, Activity: a)
                    : (Key: a.Group.Key, DisplayName: a.Group.DisplayName, Activity: a))
                .GroupBy(a => a.Key)
                .Select(a => (a.Key, a.First().DisplayName, Hours: a.Sum(b => filter.Clip(b.Activity.StartTime, b.Activity.EndTime).Sum(c => (c.End - c.Start).TotalHours))))
                .Where(a => a.Hours > 0)
                .ToArray();

            // The total covers all groups, not only the returned ones, so the returned shares can
            // add up to less than 100. It is positive whenever any group exists, because groups
            // with zero hours were dropped.
            var totalHours = groups.Sum(a => a.Hours);

            // Ties in hours are broken by ordinal key order, so the ranking is stable; e.g. 3 h
            // out of a 12 h total gives 25.
            var results = groups
                .OrderByDescending(a => a.Hours)
                .ThenBy(a => a.Key, StringComparer.Ordinal)
                .Take(query.MaxResultCount)
                .Select(a => new GroupReportResult(a.Key, a.DisplayName, groupType, a.Hours, a.Hours / totalHours * 100))
                .ToArray();

            return new TopGroupsReportsResult(results, totalHours);
        }
    }
}
