/*
 * Supplies every timeline; callers filter by owner, schema and time themselves.
 */
namespace Oblatix.CyveTor.Shared.Timelines
{
    public interface ITimelineService
    {
        Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);
    }
}
