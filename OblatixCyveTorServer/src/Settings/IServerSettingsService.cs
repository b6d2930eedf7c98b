/*
 * Asynchronous, cancellable contract for loading and saving the server-wide settings.
 */
namespace Oblatix.CyveTor.Server.Settings;

public interface IServerSettingsService
{
    Task<ServerSettings> GetAsync(CancellationToken cancellationToken);
    Task SaveAsync(ServerSettings settings, CancellationToken cancellationToken);
}
