namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;

/// <summary>
/// How the environments of other users are shown; nothing reads its members yet.
/// </summary>
public class EnvironmentDisplaySettingsForOtherUsers
{
}
