using System.Collections.Concurrent;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging.Profiling
{
    /// <summary>
    /// Collects the duration of each profiled task between Start and Stop; Stop writes one log line
    /// per task name with its count and total time.
    /// </summary>
    public class ProfilerWriter
    {
        private readonly Stopwatch _stopwatch;
        private readonly ConcurrentDictionary<string, (int Count, TimeSpan Total)> _tasks = new();
        private volatile bool _running;

        public ProfilerWriter(Stopwatch stopwatch)
        {
            _stopwatch = stopwatch;
        }

        public void Start()
        {
            _running = true;
        }

        public void Add(string name, TimeSpan duration)
        {
            if (_running)
                _tasks.AddOrUpdate(name, (1, duration), (_, a) => (a.Count + 1, a.Total + duration));
        }

        public void Stop()
        {
            _running = false;

            foreach (var task in _tasks.OrderBy(a => a.Key))
                ApplicationLog.WriteInfo($"Profiler: {task.Key} ran {task.Value.Count}x in {task.Value.Total.TotalMilliseconds:0} ms");

            ApplicationLog.WriteInfo($"Profiler: process ran {_stopwatch.Elapsed.TotalSeconds:0.0} s");
            _tasks.Clear();
        }
    }
}
