using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Workplace;

/// <summary>
/// Represents the summary of working days and time for a location.
/// </summary>
public record WorkplaceReportLocationSummaryModel(
    int WorkingDays,
    int WorkingDaysOnlyInOffice,
    int MultipleLocationDays,
    TimeSpanSeconds ActivityTime,
    TimeSpanSeconds ProductiveTime,
    TimeSpanSeconds UnproductiveTime,
    decimal ProductivityPercent);
