/*
 * Each call reads the work-free dates anew through the injected WorkFreeDayService, so nothing is
 * cached between RangeService instances. The synchronous Create wraps CreateAsync.
 */
using Oblatix.CyveTor.Server.WorkFreeDays;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Makes a <see cref="RangeService"/> with the current work-free days.
/// </summary>
public class RangeServiceProvider
{
    private readonly WorkFreeDayService _workFreeDayService;

    public RangeServiceProvider(WorkFreeDayService workFreeDayService)
    {
        _workFreeDayService = workFreeDayService;
    }

    /// <summary>
    /// Blocks the caller until the read ends, and it cannot be cancelled.
    /// </summary>
    public RangeService Create() => CreateAsync(CancellationToken.None).GetAwaiter().GetResult();

    public async Task<RangeService> CreateAsync(CancellationToken cancellationToken)
    {
        return new RangeService(await _workFreeDayService.GetWorkFreeDatesAsync(cancellationToken).ConfigureAwait(false));
    }
}
