/*
 * Bundles timelines, their environments and an int-keyed user lookup, set only through the
 * constructor; the website helper builds a fresh instance instead of altering one.
 */
using Oblatix.CyveTor.Shared.Timelines;
using System.Collections.ObjectModel;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Handlers.Api
{

    public class GetTimelinesResult
    {
        public Timeline[] Timelines { get; }
        public TimelineEnvironment[] TimelineEnvironments { get; }
        public ReadOnlyDictionary<int, ServerUser> Users { get; }

        /// <summary>
        /// Stores the references as given, without null checks or copies, so anyone sharing those
        /// arrays sees later changes.
        /// </summary>
        public GetTimelinesResult(Timeline[] timelines, TimelineEnvironment[] timelineEnvironments, ReadOnlyDictionary<int, ServerUser> users)
        {
            Timelines = timelines;
            TimelineEnvironments = timelineEnvironments;
            Users = users;
        }
    }
}
