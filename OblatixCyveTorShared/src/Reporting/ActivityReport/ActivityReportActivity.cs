namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    /// <summary>
    /// One activity of a timeline: from StartTime to EndTime (local times with their offset) in a
    /// group, such as an application, a document or the ComputerUsage state "Active"; Title only
    /// where the schema has one.
    /// </summary>
    public record ActivityReportActivity(DateTimeOffset StartTime, DateTimeOffset EndTime, ActivityReportActivityGroup Group, string? Title = null);

    public record ActivityReportActivityGroup(string Key, string DisplayName);
}
