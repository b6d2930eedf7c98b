namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// The active days of a group (a user, or a user on one computer) with the average start and
    /// end times of those days; null averages when there is no day.
    /// </summary>
    public record GetActiveTimeGroup(string GroupId, string GroupName, TimeSpan? ActiveAverageStartTime, TimeSpan? ActiveAverageEndTime, GetActiveTimeDay[] ActiveDays);
}
