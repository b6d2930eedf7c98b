/*
 * Converts a plugin connection action into a display record. Its action type goes through
 * ToConnectionActionTypeModel, and each of its form errors is copied into a
 * ConnectionFormErrorModel.
 */
using System.Linq;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Connections;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Connections;

public record ConnectionActionModel(
    string Name,
    string Url,
    ConnectionActionTypeModel? Type,
    string? Warning = null,
    string? ToastMessage = null,
    ConnectionFormErrorModel[]? ErrorModels = null)
{
    public static ConnectionActionModel FromAction(ConnectionAction action)
    {
        // A null ErrorModels list stays null rather than becoming an empty array, and Type becomes
        // null when the type mapping finds no match.
        return new ConnectionActionModel(
            action.Name,
            action.Url,
            action.Type.ToConnectionActionTypeModel(),
            action.Warning,
            action.ToastMessage,
            action.ErrorModels?.Select(em => new ConnectionFormErrorModel(em.FieldId, em.Error)).ToArray());
    }
}
