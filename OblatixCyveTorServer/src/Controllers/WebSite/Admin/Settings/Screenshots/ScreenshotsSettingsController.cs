/*
 * Serves the admin UI's screenshot settings through a read endpoint and a write endpoint that
 * share one route. A read takes a fresh snapshot of the global app settings. A write opens a
 * global-scope updater, applies a single change and commits it. Under OpenIdConnect authentication
 * the read hides the directory and retention days, and the write changes nothing.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots;

[Route("ui-api/screenshotsSettings")]
[Authorize]
public class ScreenshotsSettingsController(
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    IGlobalAppSettingsSnapshot appSettingsSnapshot,
    GlobalAppSettings globalAppSettings)
    : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor = authorizationTokenAccessor;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot = appSettingsSnapshot;
    private readonly GlobalAppSettings _globalAppSettings = globalAppSettings;

    [HttpGet]
    [Route("")]
    public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
    {
        var appSettings = _globalAppSettings.GetSnapshot();
        // Reading needs only ViewScreenshots, while saving needs Administer.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.ViewScreenshots);
        var screenshotsSettings = appSettings.GetScreenshotsSettings();
        // Under OpenIdConnect only the enabled flag is returned, so Dir and KeepDays stay null in
        // the response.
        if (appSettings.AuthenticationType() == "OpenIdConnect")
        {
            return new ScreenshotsSettingsViewModel
            {
                Enabled = screenshotsSettings.Enabled
            };
        }

        return new ScreenshotsSettingsViewModel
        {
            Enabled = screenshotsSettings.Enabled,
            KeepDays = screenshotsSettings.KeepDays,
            Dir = screenshotsSettings.Dir
        };
    }

    [HttpPost]
    [Route("")]
    public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string? path, bool isPathDefault, int? daysLimitValue)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Administer);
        // The authentication type here comes from the injected snapshot rather than from
        // GetSnapshot. Under OpenIdConnect the request returns without writing anything.
        if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
        {
            if (screenshotsEnabled)
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
                // Replaces the whole screenshot settings. A default path is stored as null, so
                // isPathDefault true with path "D:\shots" saves null and ignores the path.
                updater.SetScreenshotsSettings(new ScreenshotsSettings(true, isPathDefault ? null : path, null,
                    daysLimitValue, true));
                await updater.CommitAsync();
            }
            else
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
                // Disabling sets only the enabled flag and passes no directory or day limit.
                updater.SetScreenshotsEnabled(screenshotsEnabled);
                await updater.CommitAsync();
            }
        }
    }
}

/// <summary>
/// Response of the read endpoint, where Dir and KeepDays are null when OpenIdConnect hides them.
/// </summary>
public class ScreenshotsSettingsViewModel
{
    public bool Enabled { get; set; }
    public string? Dir { get; set; }
    public int? KeepDays { get; set; }
}
