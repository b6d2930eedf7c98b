namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// An action that a connection plugin offers, such as a redirect to its settings form.
/// </summary>
public record ConnectionAction(
    string Name,
    string Url,
    ConnectionActionType? Type,
    string? Warning = null,
    string? ToastMessage = null,
    ConnectionFormError[]? ErrorModels = null);

/// <summary>
/// A validation message for the form field FieldId.
/// </summary>
public record ConnectionFormError(string FieldId, string Error);
