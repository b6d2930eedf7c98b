namespace Oblatix.CyveTor.Shared.Ui
{
    /// <summary>
    /// Who may send a UI request; both need a signed-in user.
    /// </summary>
    public enum UiRequestAccess
    {
        PrivateContent,
        Authenticated
    }
}
