/*
 * Builds a user's settings scopes: global first, then a "User" scope keyed by the id.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.AppSettings;

public static class SettingsScopesFactory
{
    public static SettingsScope[] Create(int userId)
    {
        return [SettingsScope.Global, new SettingsScope("User", userId.ToString())];
    }
}
