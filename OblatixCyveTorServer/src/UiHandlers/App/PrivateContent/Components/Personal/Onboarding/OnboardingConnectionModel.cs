/*
 * Onboarding card data for one connection: id, texts, icon, and one ConnectionActionModel with a
 * flag marking it disabled.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Connections;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Onboarding;

public record OnboardingConnectionModel(
    string Id,
    string Title,
    string Description,
    bool IsActionDisabled,
    ConnectionActionModel Action,
    string IconName);
