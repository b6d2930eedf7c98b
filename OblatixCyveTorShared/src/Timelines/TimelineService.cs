using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// The timelines kept as one JSON file each in the timelines folder, read on first use.
    /// </summary>
    public class TimelineService : ITimelineService
    {
        private readonly Lazy<Timeline[]> _timelines;

        public TimelineService(string folder)
        {
            _timelines = new Lazy<Timeline[]>(() => Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*.json").Order().Select(JsonFile.Read<Timeline>).OfType<Timeline>().ToArray()
                : []);
        }

        public Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(_timelines.Value);
        }
    }
}
