/*
 * Maps a reporting query row of group users into a UI model holding id, name and total hours.
 */
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroupUsers;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Groups.Single.All;

public record SingleGroupByUserUsageModel(string Id, string Name, double TotalHours)
{
    /// <summary>
    /// Copies the three fields unchanged.
    /// </summary>
    public static SingleGroupByUserUsageModel FromTopGroupUserViewModel(TopGroupUserViewModel topGroupUserViewModel)
        => new(topGroupUserViewModel.Id, topGroupUserViewModel.Name, topGroupUserViewModel.TotalHours);
}
