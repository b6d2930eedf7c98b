/*
 * Bundles the team dashboard's period comparison, violation, leave and missing-data lists with its
 * settings; Empty gives a fallback result.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record GetTeamDashboardDayWorkSummaryResponse(
    TeamDashboardDayWorkSummaryPeriodicalComparisonModel PeriodicalComparisonData,
    TeamDashboardStartEndViolationsModel[] StartEndViolations,
    TeamDashboardWorkTimeViolationsModel[] WorkTimeViolations,
    TeamDashboardOnLeaveModel[] UsersOnLeave,
    TeamDashboardMissingDataModel[] UsersMissingData,
    TeamDashboardUpcomingLeavesModel[] UpcomingLeaves,
    TeamDashboardSettingsModel Settings)
{
    /// <summary>
    /// Every list and the comparison are null here, not empty arrays, so readers must null-check
    /// them; only Settings is set, with all three flags false.
    /// </summary>
    public static GetTeamDashboardDayWorkSummaryResponse Empty => new(
        null,
        null,
        null,
        null,
        null,
        null,
        new TeamDashboardSettingsModel(false, false, false));
}
