using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// One row of a usage report: a group, or a server folder, with its hours and their share.
/// </summary>
public class GroupReportViewModel
{
    public string DisplayKey { get; set; }
    public string DisplayKeyId { get; set; }
    public string DisplayName { get; set; }
    public string? Color { get; set; }
    public ReportGroupType GroupType { get; set; }
    public double TotalHours { get; set; }
    /// <summary>
    /// 0 to 100.
    /// </summary>
    public double HourPercentage { get; set; }
    /// <summary>
    /// The server folder the group is in, or null.
    /// </summary>
    public int? FolderId { get; set; }

    public GroupReportViewModel()
    {
    }

    /// <summary>
    /// Without totalHours the share is the group's share of its own report; with it, the share of
    /// totalHours.
    /// </summary>
    public GroupReportViewModel(GroupReportResult group, int? folderId, ReportGroupType groupType, double? totalHours = null)
    {
        DisplayKey = group.Key;
        DisplayKeyId = ReportHelper.CreateKeyHash(group.Key);
        DisplayName = group.DisplayName;
        GroupType = groupType;
        TotalHours = group.TotalHours;
        HourPercentage = totalHours == null ? group.HourPercentage : group.TotalHours / totalHours.Value * 100;
        FolderId = folderId;
    }
}
