/*
 * Display record for one connection: its text, optional type, icon and actions.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Connections;

public record ConnectionModel(
    string Name,
    string Description,
    string? ConnectionType,
    ConnectionActionModel[] Actions,
    string IconName);
