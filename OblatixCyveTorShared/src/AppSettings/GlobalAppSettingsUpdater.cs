/*
 * Edits a settings object in place by dotted key, creating intermediate objects on the way.
 * CommitAsync hands the whole object to the owning GlobalAppSettings. Dispose releases the updater
 * on the owner, and does so only once.
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    internal sealed class GlobalAppSettingsUpdater : GlobalAppSettingsSnapshot, IGlobalAppSettingsUpdater
    {
        private readonly GlobalAppSettings _owner;
        private bool _disposed;

        public GlobalAppSettingsUpdater(GlobalAppSettings owner, JObject settings) : base(settings)
        {
            _owner = owner;
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public void Update(string key, object? value, UpdateOptions options)
        {
            var parts = key.Split('.');
            var node = Settings;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                // A missing key, or a value at this step that is not an object, is replaced by a
                // new empty object, and any scalar there is discarded.
                if (node[part] is not JObject child)
                {
                    child = new JObject();
                    node[part] = child;
                }

                node = child;
            }

            if (value == null)
                node.Remove(parts[^1]);
            else
                node[parts[^1]] = JToken.FromObject(value, GlobalAppSettings.Serializer);
        }

        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            return _owner.CommitAsync(Settings, cancellationToken);
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls release the updater on the owner only once.
            if (_disposed)
                return;

            _disposed = true;
            _owner.ReleaseUpdater();
        }
    }
}
