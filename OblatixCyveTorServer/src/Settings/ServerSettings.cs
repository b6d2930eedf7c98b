namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The server's settings as one whole, as <see cref="IServerSettingsService"/> loads and saves
/// them; nothing reads its members yet.
/// </summary>
public class ServerSettings
{
}
