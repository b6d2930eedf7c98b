/*
 * Lists five connection action kinds: two redirects, GET, POST and refresh.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections;

public enum ConnectionActionType
{
    Redirect,
    RedirectNewTab,
    Get,
    Post,
    Refresh
}
