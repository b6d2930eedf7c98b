/*
 * Carries a current and a previous date range, an optional team id and user ids, and is sent
 * through the mediator for a GetTeamDashboardDayWorkSummaryResponse.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

[UiRequest(UiRequestAccess.Authenticated)]
public record GetTeamDashboardDayWorkSummaryRequest(
    DateOnly CurrentPeriodFrom,
    DateOnly CurrentPeriodTo,
    DateOnly PreviousPeriodFrom,
    DateOnly PreviousPeriodTo,
    int? TeamId,
    string[] UserIds) : IRequest<GetTeamDashboardDayWorkSummaryResponse>;
