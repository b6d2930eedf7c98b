/*
 * Narrows a timelines result to the timelines the current user owns or that are not private,
 * carrying environments and users over unchanged.
 */
using System.Linq;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    
    public static class GetTimelinesForWebSiteHelper
    {
        public static GetTimelinesResult GetAllExceptOtherUsersExternalTimelines(this GetTimelinesResult timelineResult, int currentUserId)
        {
            // ToArray evaluates the filter once, so the new result holds a fixed array.
            var timelines = timelineResult.Timelines.Where(a => a.OwnerId == currentUserId || !a.IsTimelinePrivate()).ToArray();

            return new GetTimelinesResult(timelines, timelineResult.TimelineEnvironments, timelineResult.Users);
        }
    }
}
