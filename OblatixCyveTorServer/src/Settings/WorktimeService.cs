/*
 * Sums durations over a set of days, in seconds. Expected time is the number of days times a fixed
 * per-day figure. Worked time adds up RangeService's total for each day from the chosen active
 * time source.
 */
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;

namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// Expected and worked time over several days, in seconds.
/// </summary>
public static class WorktimeService
{
    /// <summary>
    /// Counts every day in workDays, whatever it holds; e.g. 5 days at 28800 s give 144000 s.
    /// </summary>
    public static int GetExpectedWorkTime(IEnumerable<GetActiveTimeDay> workDays, int expectedUserWorkHoursInSeconds) =>
        workDays.Count() * expectedUserWorkHoursInSeconds;

    public static int GetTotalWorkTime(IEnumerable<GetActiveTimeDay> days, ActiveTimeSource activeTimeSource) =>
        days.Sum(a => RangeService.GetTotalWorkTime(a, activeTimeSource));
}
