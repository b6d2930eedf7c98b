/*
 * Translates plugin connection action types into their UI model counterparts by matching name.
 */
using Oblatix.CyveTor.Server.Plugins.Connections;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

public static class ConnectionActionTypeModelExtensions
{
    public static ConnectionActionTypeModel? ToConnectionActionTypeModel(this ConnectionActionType? type)
    {
        // Only the five listed values map, so Post gives Post, while null or any other value
        // yields null.
        return type switch
        {
            ConnectionActionType.Redirect => ConnectionActionTypeModel.Redirect,
            ConnectionActionType.RedirectNewTab => ConnectionActionTypeModel.RedirectNewTab,
            ConnectionActionType.Get => ConnectionActionTypeModel.Get,
            ConnectionActionType.Post => ConnectionActionTypeModel.Post,
            ConnectionActionType.Refresh => ConnectionActionTypeModel.Refresh,
            _ => null
        };
    }
}
