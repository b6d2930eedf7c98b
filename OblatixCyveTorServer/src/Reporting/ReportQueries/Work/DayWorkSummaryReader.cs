/*
 * Produces grouped day work summaries for a query. It first awaits the grouped parameters from the
 * parameters reader, then builds the summaries from them with DayWorkSummary.CreateGrouped. One
 * profiler scope covers both steps.
 */
using Oblatix.CyveTor.Server.ActivityTimes.Timelines;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.Projections;
using Oblatix.CyveTor.Shared.Profiling;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public class DayWorkSummaryReader
{
    private readonly DayWorkSummaryParametersReader _parametersReader;

    public DayWorkSummaryReader(DayWorkSummaryParametersReader parametersReader)
    {
        _parametersReader = parametersReader;
    }

    public async Task<Dictionary<TGroup, DayWorkSummary[]>> GetAsync<TGroup>(DayWorkSummaryQuery<TGroup> query, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("DayWorkSummaryReader.GetAsync", null);

        // Only this loading step is awaited and receives the cancellation token. The grouping that
        // follows runs synchronously.
        DayWorkSummaryCreateGroupedParameters<TGroup> parameters = await _parametersReader.GetGroupedAsync(query, cancellationToken).ConfigureAwait(false);
        return DayWorkSummary.CreateGrouped(parameters);
    }
}
