namespace Oblatix.CyveTor.Server.ClientSettings
{
    public interface IClientSettingsCache
    {
        /// <summary>
        /// The client settings that devices get, with their ETag.
        /// </summary>
        ClientSettingsCacheContent CachedSettings { get; }
    }
}
