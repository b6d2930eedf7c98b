/*
 * Pairs a form field id with its error message.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Connections;

public record ConnectionFormErrorModel(string FieldId, string Error);
