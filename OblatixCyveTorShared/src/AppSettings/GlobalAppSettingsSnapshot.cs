/*
 * Reads typed values from a JSON settings object by a dotted key, stepping one object level per
 * part.
 */
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    internal class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        public GlobalAppSettingsSnapshot(JObject settings)
        {
            Settings = settings;
        }

        public JObject Settings { get; }

        public T Get<T>(string key)
        {
            JToken? token = Settings;
            foreach (var part in key.Split('.'))
                token = (token as JObject)?[part];

            // A missing path, a step through a non-object value or a JSON null all return
            // default(T), so callers supply their own fallback with ??.
            return token == null || token.Type == JTokenType.Null
                ? default!
                : token.ToObject<T>(GlobalAppSettings.Serializer)!;
        }
    }
}
