using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Workplace;

/// <summary>
/// Represents the activity at one location during a calendar day.
/// </summary>
public record WorkplaceReportDayLocationModel(
    TimeSpanSeconds ActivityTime,
    TimeOnlyMinutes StartTime,
    TimeOnlyMinutes EndTime,
    decimal? ProductivityPercent);
