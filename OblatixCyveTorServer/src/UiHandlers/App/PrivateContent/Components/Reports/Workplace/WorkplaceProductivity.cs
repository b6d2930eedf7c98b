using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Workplace;

/// <summary>
/// Represents workplace productivity statistics for a given period of time.
/// </summary>
public record WorkplaceProductivity(
    WorkplaceProductivityDay[] Days,
    TimeSpanMinutes OfficeRangeProductive,
    TimeSpanMinutes OfficeRangeUnproductive,
    TimeSpanMinutes RemoteRangeProductive,
    TimeSpanMinutes RemoteRangeUnproductive);

/// <summary>
/// Represents workplace productivity statistics for a given calendar day.
/// </summary>
public record WorkplaceProductivityDay(
    DateOnly Date,
    double? OfficeProductivityPercentage,
    double? RemoteProductivityPercentage);
