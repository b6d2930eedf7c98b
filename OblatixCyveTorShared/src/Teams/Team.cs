namespace Oblatix.CyveTor.Shared.Teams
{
    /// <summary>
    /// A team of the setting teams: its id, name and the user ids of its members.
    /// </summary>
    public record Team(int Id, string Name, int[] UserIds);
}
