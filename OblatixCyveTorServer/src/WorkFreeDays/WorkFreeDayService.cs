using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// The work-free days (holidays) of the setting workFreeDays, a list of yyyy-MM-dd days.
/// </summary>
public class WorkFreeDayService
{
    private readonly GlobalAppSettings _globalAppSettings;

    public WorkFreeDayService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    public Task<Date[]> GetWorkFreeDatesAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult((_globalAppSettings.GetSnapshot().Get<string[]>("workFreeDays") ?? []).Select(a => a.ToDate()).ToArray());
    }
}
