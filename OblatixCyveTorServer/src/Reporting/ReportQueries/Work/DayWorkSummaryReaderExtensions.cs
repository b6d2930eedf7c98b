/*
 * Reads summaries for a query expected to yield at most one group and returns that group's per-day
 * summaries.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public static class DayWorkSummaryReaderExtensions
{
    public static async Task<DayWorkSummary[]?> GetSingleOrNullAsync<TGroup>(this DayWorkSummaryReader reader, DayWorkSummaryQuery<TGroup> query, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("DayWorkSummaryReaderExtensions.GetSingleOrNullAsync", null);

        var result = await reader.GetAsync(query, cancellationToken).ConfigureAwait(false);
        // An empty dictionary gives null. Single throws when more than one group comes back, so
        // the query must resolve to a single group.
        return result.Any() ? result.Single().Value : null;
    }
}
