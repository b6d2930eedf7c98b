using Oblatix.CyveTor.Shared.Reporting.ReportQueries;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports;

/// <summary>
/// Provides logic for including the leave type.
/// </summary>
public static class IncludeLeaveHelper
{
    /// <summary>
    /// Determines if the leave type should be included.
    /// </summary>
    /// <param name="groupBy">The group by unit.</param>
    /// <returns>True if the leave type should be included; otherwise, false.</returns>
    public static bool ShouldIncludeLeaveType(GroupByUnit? groupBy)
        => groupBy is GroupByUnit.Day or GroupByUnit.Week;
}
