namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups
{
    /// <summary>
    /// The top groups, largest first, and the hours of all groups of the report.
    /// </summary>
    public record TopGroupsReportsResult(GroupReportResult[] GroupReportResults, double TotalHours);

    /// <summary>
    /// A group's hours and their share (0 to 100) of the report's total hours.
    /// </summary>
    public record GroupReportResult(string Key, string DisplayName, ReportGroupType ReportGroupType, double TotalHours, double HourPercentage);
}
