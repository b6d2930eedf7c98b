namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroupUsers
{
    /// <summary>
    /// A user's hours in one group.
    /// </summary>
    public record TopGroupUserViewModel(string Id, string Name, double TotalHours);
}
