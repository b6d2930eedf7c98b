/*
 * Keeps the client settings payload that is served to clients, together with its ETag, and
 * refreshes it whenever the global app settings change. When client settings are disabled, the
 * payload is reduced to the licensing section plus an _override value of "forbid". CachedSettings
 * is replaced only when the ETag changes, so unchanged content keeps the same object.
 */
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Settings
{
    public class ClientSettingsCache : IClientSettingsCache
    {
        public ClientSettingsCacheContent CachedSettings { get; private set; }
        
        public ClientSettingsCache(GlobalAppSettings globalAppSettings)
        {
            // Subscribes first and then computes once, so CachedSettings is already set when the
            // constructor returns, before any change arrives.
            globalAppSettings.SafeSubscribe(AppSettingsChanged);
            AppSettingsChanged(globalAppSettings.GetSnapshot());
        }

        private void AppSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
        {
            var settings = snapshot.GetClientSettings();
            // Licensing is parsed from the stored content even when settings are disabled, so the
            // disabled payload still carries the license.
            var licensing = JsonConvert.DeserializeObject<ClientSettingsDto>(settings.Content).Licensing;
            var content = settings.Enabled
                ? settings.Content
                : JsonConvert.SerializeObject(
                    new ClientSettingsDto
                    {
                        Licensing = licensing,
                        _override = "forbid",
                    }, JsonSettings.Default);
            
            var etag = CreateETag(content);

            // The hash comparison avoids allocating a new content object, and changing the
            // reference, when a settings change leaves the payload text identical.
            if (CachedSettings?.Etag != etag)
            {
                CachedSettings = new ClientSettingsCacheContent(content, etag);
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise the hash is wrapped in double quotes to form a
        /// valid HTTP entity tag.
        /// </summary>
        private static string CreateETag(string value)
        {
            if (value == null)
                return null;

            return "\"" + Shared.HashHelper.GetHashAsBase64String(value) + "\"";
        }
    }
}
