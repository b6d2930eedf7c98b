using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.OfficeRemote;

/// <summary>
/// Record representing activities classification by the workplace
/// </summary>
/// <param name="RemoteActivities">List of activities done remotely</param>
/// <param name="OfficeActivities">List of activities done in the office</param>
public record WorkplaceActivities(
    List<ActivityReportActivity> RemoteActivities,
    List<ActivityReportActivity> OfficeActivities);
