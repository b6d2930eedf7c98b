using Oblatix.CyveTor.Shared.Reporting.CommonQueries;

namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups
{
    /// <summary>
    /// The groups with the most hours from From to To, on the given days of week and hours of day
    /// (null: all), at most MaxResultCount of them.
    /// </summary>
    public record GetTopGroupsQuery(Date From, Date To, DayOfWeek[]? DaysOfWeek, int[]? HoursOfDay, int MaxResultCount, CommonReportQuery ReportQuery);
}
