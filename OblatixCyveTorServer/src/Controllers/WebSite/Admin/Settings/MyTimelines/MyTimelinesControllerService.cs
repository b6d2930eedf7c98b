/*
 * Merges a user's timeline into that same owner's server tag timeline and then deletes the source
 * timeline. After checking the ManageTimelines permission, the source is loaded by key, the
 * owner's server tag timeline is found, and merging a timeline into itself is refused. Tags are
 * imported by id while the target is locked, and only after that lock is released is the source
 * locked and deleted. The two locks are never held together, each is waited for up to 10 seconds,
 * and an exception during import stops the method before the source is deleted.
 */
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.ServerTagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Tagging;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    public class MyTimelinesControllerService(
        ITimelineService timelineService,
        ServerTagTimelineService serverTagTimelineService,
        TagImportService tagImportService,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor
    )
    {
        private readonly ITimelineService _timelineService = timelineService;
        private readonly ServerTagTimelineService _serverTagTimelineService = serverTagTimelineService;
        private readonly TagImportService _tagImportService = tagImportService;
        private readonly TimelineLockService _timelineLockService = timelineLockService;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;

        public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ManageTimelines);

            // The lookup receives CancellationToken.None, so the caller's token only takes effect
            // from the server tag lookup onward.
            var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey, CancellationToken.None)
                .ConfigureAwait(false);

            if (sourceTimeline is null)
            {
                throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");
            }

            // The target is chosen by the source's owner, so a timeline always merges into its own
            // owner's server tag timeline.
            var serverTagTimeline = await _serverTagTimelineService
                .GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken)
                .ConfigureAwait(false);

            if (serverTagTimeline is null)
            {
                throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");
            }

            // Without this check the tags would be imported into the same timeline and that
            // timeline would then be deleted.
            if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey)
            {
                throw new OperationValidationException("Cannot merge same timeline!");
            }

            // The target stays locked only for the import; the lock is released when the using
            // block ends.
            using (await _timelineLockService
                .LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, System.TimeSpan.FromSeconds(10), cancellationToken)
                .ConfigureAwait(false))
            {
                await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.IdBased, cancellationToken)
                    .ConfigureAwait(false);
            }

            // The source is locked separately after the import, so the delete waits for any other
            // update holding that timeline.
            using (await _timelineLockService
                .LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, System.TimeSpan.FromSeconds(10), cancellationToken)
                .ConfigureAwait(false))
            {
                await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
