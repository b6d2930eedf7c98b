/*
 * Builds one summary per day of a user's active time, split into office and remote parts. GetAsync
 * loads the user's timelines, the office location keys and a map from applications to
 * productivity. It then cuts the matching activities into pieces that lie inside the date range.
 * Office pieces are merged into sorted, disjoint intervals, so each active interval can be
 * intersected with them to get office time and have them subtracted to get remote time. Summarize
 * reduces each side of a day to its total, its first-to-last span and, when productivity is
 * defined, its productive and unproductive seconds.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Workplaces;

/// <summary>
/// Splits a user's active time (CyveTor/ComputerUsage, group "Active") per day into office time,
/// while a CyveTor/Locations activity whose key is in the setting workplaces.officeLocations
/// lasts, and remote time otherwise.
/// </summary>
public class DayWorkplaceSummaryReader
{
    private readonly ITimelineService _timelineService;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ProductivityAssignmentsReader _productivityAssignmentsReader;

    public DayWorkplaceSummaryReader(ITimelineService timelineService, GlobalAppSettings globalAppSettings, ProductivityAssignmentsReader productivityAssignmentsReader)
    {
        _timelineService = timelineService;
        _globalAppSettings = globalAppSettings;
        _productivityAssignmentsReader = productivityAssignmentsReader;
    }

    /// <summary>
    /// The days from..to with active time, oldest first.
    /// </summary>
    public async IAsyncEnumerable<DayWorkplaceSummary> GetAsync(int userId, DateOnly from, DateOnly to, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Timelines of other owners are dropped before any activity is read.
        var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(a => a.OwnerId == userId).ToArray();
        var filter = new ReportTimeFilter(new Date(from), new Date(to), null, null);
        // A missing setting gives an empty list, which makes all active time remote.
        var officeLocations = _globalAppSettings.GetSnapshot().Get<string[]>("workplaces.officeLocations") ?? [];
        var assignments = await _productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        // Only application groups that carry a productivity value enter the map. When no
        // productivity is defined, the map is null and both productivity times become null instead
        // of zero.
        var productivity = assignments.IsProductivityDefined
            ? assignments.All.Where(a => a.GroupType == ReportGroupType.Applications && a.Productivity != null).ToDictionary(a => a.Key, a => a.Productivity!.Value)
            : null;

        var active = Pieces(timelines, "CyveTor/ComputerUsage", filter, a => a.Group.Key == "Active");
        // Merging keeps overlapping office locations from counting the same time twice, and gives
        // Subtract the sorted, disjoint input it relies on.
        var office = Merge(Pieces(timelines, "CyveTor/Locations", filter, a => officeLocations.Contains(a.Group.Key)).Select(a => a.Interval));
        // The ContainsKey test guarantees that the map lookup on the next line finds its key.
        var applications = Pieces(timelines, "CyveTor/Applications", filter, a => productivity?.ContainsKey(a.Group.Key) == true)
            .Select(a => (a.Interval.Start, a.Interval.End, Productivity: productivity![a.Activity.Group.Key]))
            .ToArray();

        // Each piece goes to the day its start falls on; days without active time produce no
        // summary.
        foreach (var day in active.Select(a => a.Interval).GroupBy(a => DateOnly.FromDateTime(a.Start)).OrderBy(a => a.Key))
        {
            // Because office is merged, the office and remote parts of each active interval
            // together cover it exactly once.
            var officeTime = day.SelectMany(a => Overlap(a, office)).ToArray();
            var remoteTime = day.SelectMany(a => Subtract(a, office)).ToArray();

            // A side with no time gets a null summary rather than one with zeros.
            yield return new DayWorkplaceSummary(day.Key, Summarize(day.Key, officeTime, applications, productivity != null), Summarize(day.Key, remoteTime, applications, productivity != null));
        }
    }

    private static WorkplaceSummary? Summarize(DateOnly day, (DateTime Start, DateTime End)[] time, (DateTime Start, DateTime End, ProductivityType Productivity)[] applications, bool productivityDefined)
    {
        if (time.Length == 0)
            return null;

        // Each application interval of the given type is intersected with every interval of this
        // side, and the overlaps are summed.
        TimeSpanSeconds? Time(ProductivityType type) => productivityDefined
            ? Duration(applications.Where(a => a.Productivity == type).SelectMany(a => time.SelectMany(b => Overlap(b, [(a.Start, a.End)]))))
            : null;

        // The span is stored as offsets from the day's midnight; e.g. pieces from 08:30 to 17:10
        // give 8 h 30 min and 17 h 10 min.
        var midnight = day.ToDateTime(TimeOnly.MinValue);
        return new WorkplaceSummary(
            Duration(time),
            new TimeOnlyMinutesInterval(TimeOnlyMinutes.FromTimeSpan(time.Min(a => a.Start) - midnight), TimeOnlyMinutes.FromTimeSpan(time.Max(a => a.End) - midnight)),
            Time(ProductivityType.Productive),
            Time(ProductivityType.Unproductive));
    }

    /// <summary>
    /// The activities of the user's timelines of a schema that the predicate keeps, as local
    /// pieces in the days of the filter.
    /// </summary>
    private static ((DateTime Start, DateTime End) Interval, ActivityReportActivity Activity)[] Pieces(Timeline[] timelines, string schemaName, ReportTimeFilter filter, Func<ActivityReportActivity, bool> predicate) =>
        timelines
            .Where(a => a.Schema?.Type.Name == schemaName)
            .SelectMany(a => a.Activities)
            .Where(a => a.Group != null && predicate(a))
            .SelectMany(a => filter.Clip(a.StartTime, a.EndTime).Select(b => (b, a)))
            .ToArray();

    /// <summary>
    /// Ticks are summed before converting, so fractions of a second are cut once on the total, not
    /// on each interval.
    /// </summary>
    private static TimeSpanSeconds Duration(IEnumerable<(DateTime Start, DateTime End)> intervals) =>
        TimeSpanSeconds.FromTimeSpan(TimeSpan.FromTicks(intervals.Sum(a => (a.End - a.Start).Ticks)));

    /// <summary>
    /// The intervals sorted, with the overlapping ones joined.
    /// </summary>
    private static (DateTime Start, DateTime End)[] Merge(IEnumerable<(DateTime Start, DateTime End)> intervals)
    {
        var merged = new List<(DateTime Start, DateTime End)>();
        foreach (var interval in intervals.OrderBy(a => a.Start))
        {
            // Intervals that only touch are joined too; e.g. 9–10, 10–11 and 10:30–12 become 9–12.
            if (merged.Count > 0 && interval.Start <= merged[^1].End)
                merged[^1] = (merged[^1].Start, interval.End > merged[^1].End ? interval.End : merged[^1].End);
            else
                merged.Add(interval);
        }

        return merged.ToArray();
    }

    /// <summary>
    /// Clamps each of the others to the interval and keeps the non-empty results, in the order of
    /// others.
    /// </summary>
    private static IEnumerable<(DateTime Start, DateTime End)> Overlap((DateTime Start, DateTime End) interval, (DateTime Start, DateTime End)[] others) =>
        others
            .Select(a => (Start: a.Start > interval.Start ? a.Start : interval.Start, End: a.End < interval.End ? a.End : interval.End))
            .Where(a => a.Start < a.End);

    /// <summary>
    /// The parts of the interval outside the merged, sorted others.
    /// </summary>
    private static IEnumerable<(DateTime Start, DateTime End)> Subtract((DateTime Start, DateTime End) interval, (DateTime Start, DateTime End)[] others)
    {
        // Walks the clamped overlaps in order. It yields the gap before each one, then moves start
        // to that overlap's end. E.g. 8–17 minus 9–12 gives 8–9 and 12–17.
        var start = interval.Start;
        foreach (var other in Overlap(interval, others))
        {
            if (start < other.Start)
                yield return (start, other.Start);
            start = other.End;
        }

        if (start < interval.End)
            yield return (start, interval.End);
    }
}
