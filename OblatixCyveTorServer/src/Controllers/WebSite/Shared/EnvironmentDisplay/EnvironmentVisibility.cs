/*
 * Gives the two lowercase visibility strings, "visible" and "hidden".
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

public static class EnvironmentVisibility
{
    public static string Visible = "visible";
    public static string Hidden = "hidden";
}
