/*
 * Holds an environment id and its visibility, both plain strings set once in the constructor and
 * never checked for null.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

public class EnvironmentDisplayItem
{
    public string EnvironmentId { get; }
    public string Visibility { get; }

    public EnvironmentDisplayItem(string environmentId, string visibility)
    {
        EnvironmentId = environmentId;
        Visibility = visibility;
    }
}
