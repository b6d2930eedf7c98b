using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Shared.Reporting.CommonQueries
{
    /// <summary>
    /// What a report groups by and whose timelines it reads.
    /// </summary>
    public record CommonReportQuery(ReportGroupType? GroupType, Func<Timeline, bool> TimelineFilter);
}
