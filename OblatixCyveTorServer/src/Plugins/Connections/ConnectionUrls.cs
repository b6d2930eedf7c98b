/*
 * Builds relative route strings for one plugin by placing the plugin value captured at
 * construction between a fixed section root and a form, action or endpoint name. A non-null id is
 * appended as an id query parameter, and a null id leaves the path without a query.
 */
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Plugins.Connections;

public class ConnectionUrls(string plugin)
{
    private readonly string _plugin = plugin;
    public static readonly string MyConnections = "private/administration/connections-settings/my-connections";
    public static readonly string ConnectionsConfiguration = "private/administration/connections-settings/connections-configuration";

    /// <summary>
    /// For example, form "edit" with id "7" on plugin "x" gives
    /// private/administration/connections-settings/my-connections/x/edit?id=7.
    /// </summary>
    public string MyConnectionsForm(string form, string? id = null)
    {
        if (id != null)
        {
            return $"{MyConnections}/{_plugin}/{form}?id={id}";
        }
        return $"{MyConnections}/{_plugin}/{form}";
    }

    public string ConnectionsConfigurationForm(string form, string? id = null)
    {
        if (id != null)
        {
            return $"{ConnectionsConfiguration}/{_plugin}/{form}?id={id}";
        }
        return $"{ConnectionsConfiguration}/{_plugin}/{form}";
    }

    public const string UiApiRoot = "ui-api";

    public string ApiAction(string action, string? id = null)
    {
        if (id != null)
        {
            return $"{UiApiRoot}/{_plugin}/{action}?id={id}";
        }
        return $"{UiApiRoot}/{_plugin}/{action}";
    }

    /// <summary>
    /// Yields the same path as ApiAction with action "getoauthuri", since the no-id branch's
    /// literal root equals UiApiRoot.
    /// </summary>
    public string OAuthUri(string? id = null)
    {
        if (id != null)
        {
            return $"{UiApiRoot}/{_plugin}/getoauthuri?id={id}";
        }
        return $"ui-api/{_plugin}/getoauthuri";
    }

    public string EditConfiguration()
    {
        return $"ui-api/{_plugin}/editconfiguration";
    }

    /// <summary>
    /// Goes through ApiAction, so id "7" yields ui-api/{plugin}/callback?id=7.
    /// </summary>
    public string RedirectUriEndpoint(string? id = null)
    {
        return ApiAction("callback", id);
    }

    public string SyncReports(string? id = null)
    {
        if (id != null)
        {
            return $"private/administration/plugin-reports/{_plugin}/sync-reports?id={id}";
        }
        return $"private/administration/plugin-reports/{_plugin}/sync-reports";
    }

    /// <summary>
    /// Uses no plugin value and passes its arguments straight to ServerUrls.Message.
    /// </summary>
    public string Message(string message, UrlMessageType messageType, string? returnUrl = null)
    {
        return ServerUrls.Message(message, messageType, returnUrl);
    }
}
