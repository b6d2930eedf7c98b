using System.Diagnostics;
using Oblatix.CyveTor.Shared.Logging.Profiling;

namespace Oblatix.CyveTor.Shared.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Times a task until the returned object is disposed and hands the duration to the
        /// process-wide profiler writer. The data is kept out of the task name.
        /// </summary>
        public static IDisposable Task(string name, object? data = null)
        {
            return new ProfilerTask(name);
        }

        private sealed class ProfilerTask : IDisposable
        {
            private readonly string _name;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public ProfilerTask(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                ProfilerFactory.ProfilerWriter.Add(_name, _stopwatch.Elapsed);
            }
        }
    }
}
