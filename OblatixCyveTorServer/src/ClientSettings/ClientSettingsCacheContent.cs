/*
 * Pairs cached client settings content with its ETag value.
 */
namespace Oblatix.CyveTor.Server.ClientSettings
{
    public record ClientSettingsCacheContent(string Content, string Etag);
}
