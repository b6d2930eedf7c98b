using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging.Profiling
{
    /// <summary>
    /// Holds the process-wide <see cref="ProfilerWriter"/>; Initialize gives it the stopwatch that
    /// runs since the process started.
    /// </summary>
    public static class ProfilerFactory
    {
        public static ProfilerWriter ProfilerWriter { get; private set; } = new ProfilerWriter(Stopwatch.StartNew());

        public static void Initialize(Stopwatch stopwatch)
        {
            ProfilerWriter = new ProfilerWriter(stopwatch);
        }
    }
}
