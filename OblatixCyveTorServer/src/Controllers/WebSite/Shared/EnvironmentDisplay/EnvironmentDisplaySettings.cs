/*
 * Holds stored environment display configuration: one array of per-environment visibility items
 * and one of settings for other users, a type from the day-view report namespace. Both arrays are
 * kept as passed, without null checks.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

public class EnvironmentDisplaySettings
{
    public EnvironmentDisplayItem[] Environments { get; }
    public EnvironmentDisplaySettingsForOtherUsers[] OtherUsers { get; }

    public EnvironmentDisplaySettings(
        EnvironmentDisplayItem[] environments,
        EnvironmentDisplaySettingsForOtherUsers[] otherUsers)
    {
        Environments = environments;
        OtherUsers = otherUsers;
    }
}
