using System.Globalization;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Turns the analytics request parameters into report queries.
/// </summary>
public class AnalyticsService
{
    private readonly GlobalAppSettings _globalAppSettings;

    public AnalyticsService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// A query of that group type over the timelines of the team's members (setting teams) when a
    /// team is given, else of the listed users, else of all users. An unknown team keeps none.
    /// </summary>
    public Task<CommonReportQuery> CreateReportQueryAsync(ReportGroupType type, int? teamId, string[] userIds, CancellationToken cancellationToken)
    {
        int[]? owners = null;
        if (teamId != null)
            owners = (_globalAppSettings.GetSnapshot().Get<Team[]>("teams") ?? []).FirstOrDefault(a => a.Id == teamId)?.UserIds ?? [];
        else if (userIds is { Length: > 0 })
            owners = userIds.Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray();

        return Task.FromResult(new CommonReportQuery(type, a => owners == null || owners.Contains(a.OwnerId)));
    }

    /// <summary>
    /// Comma-separated numbers 0 (Sunday) to 6; null or empty: every day.
    /// </summary>
    public static DayOfWeek[]? ParseDaysOfWeek(string daysOfWeek)
    {
        return string.IsNullOrEmpty(daysOfWeek) ? null : ParseNumbers(daysOfWeek).Select(a => (DayOfWeek)a).ToArray();
    }

    /// <summary>
    /// Comma-separated hours 0 to 23; null or empty: every hour.
    /// </summary>
    public static int[]? ParseHoursOfDay(string hoursOfDay)
    {
        return string.IsNullOrEmpty(hoursOfDay) ? null : ParseNumbers(hoursOfDay);
    }

    private static int[] ParseNumbers(string text)
    {
        return text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(a => int.Parse(a, CultureInfo.InvariantCulture))
            .ToArray();
    }
}
