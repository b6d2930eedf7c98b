namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Workplace;

/// <summary>
/// Represents the office and remote activity of a calendar day.
/// </summary>
public record WorkplaceReportDaySummaryModel(
    DateOnly Date,
    WorkplaceReportDayLocationModel? Office,
    WorkplaceReportDayLocationModel? Remote);
