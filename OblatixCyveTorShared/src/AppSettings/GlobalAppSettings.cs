using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The global app settings, kept in settings.json in the data directory. The file is read on
    /// first use and rewritten whole on each commit.
    /// </summary>
    public class GlobalAppSettings
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.Default);

        private readonly string _filePath;
        private readonly object _sync = new object();
        private readonly SemaphoreSlim _updaterLock = new SemaphoreSlim(1, 1);
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();
        private GlobalAppSettingsSnapshot? _snapshot;

        public GlobalAppSettings(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Only the global scope is stored, so every scope reads the global settings. With cached
        /// false the file is read again.
        /// </summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope[]? scopes = null, bool cached = true)
        {
            lock (_sync)
            {
                if (_snapshot == null || !cached)
                {
                    _snapshot = new GlobalAppSettingsSnapshot(File.Exists(_filePath)
                        ? JObject.Parse(File.ReadAllText(_filePath))
                        : new JObject());
                }

                return _snapshot;
            }
        }

        public async Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
        {
            await _updaterLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            var snapshot = (GlobalAppSettingsSnapshot)GetSnapshot();
            return new GlobalAppSettingsUpdater(this, (JObject)snapshot.Settings.DeepClone());
        }

        /// <summary>
        /// Calls the handler with each committed snapshot; an exception it throws is logged and
        /// does not stop the commit.
        /// </summary>
        public void SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            lock (_sync)
                _subscribers.Add(onChanged);
        }

        internal async Task CommitAsync(JObject settings, CancellationToken cancellationToken)
        {
            var snapshot = new GlobalAppSettingsSnapshot((JObject)settings.DeepClone());
            await File.WriteAllTextAsync(_filePath, settings.ToString(), cancellationToken).ConfigureAwait(false);

            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_sync)
            {
                _snapshot = snapshot;
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber(snapshot);
                }
                catch (Exception exception)
                {
                    ApplicationLog.WriteError(exception);
                }
            }
        }

        internal void ReleaseUpdater()
        {
            _updaterLock.Release();
        }
    }
}
