/*
 * Holds the same five members, in the same order, as ConnectionActionType.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

public enum ConnectionActionTypeModel
{
    Redirect,
    RedirectNewTab,
    Get,
    Post,
    Refresh
}
