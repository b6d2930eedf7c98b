namespace Oblatix.CyveTor.Shared.Security
{
    /// <summary>
    /// What a request's user may be asked to be allowed. ModifyNotAllowed is a restriction: it is
    /// granted to a demo viewer, who may look but change nothing.
    /// </summary>
    public enum Operation
    {
        ViewTimelines,
        ViewScreenshots,
        ManageTimelines,
        EditServerFolders,
        CreateSetup,
        Administer,
        SecurityAdministration,
        ModifyNotAllowed
    }
}
