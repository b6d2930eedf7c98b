/*
 * Display row for a timeline in the admin list, with flags telling the UI whether delete and merge
 * are offered.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    public class TimelineViewModel
    {
        /// <summary>
        /// The null! initialisers leave these properties null until set, even though they are
        /// declared non-nullable.
        /// </summary>
        public string Username { get; set; } = null!;
        public string TimelineKey { get; set; } = null!;
        public string SchemaName { get; set; } = null!;
        public string DisplayName { get; set; } = null!;
        public DateTime UpdatedUtcTime { get; set; }
        public int CurrentChangeId { get; set; }
        public string Version { get; set; } = null!;
        public string DeviceDisplayName { get; set; } = null!;
        public bool CanDelete { get; set; }
        public bool CanMerge { get; set; }
    }
}
