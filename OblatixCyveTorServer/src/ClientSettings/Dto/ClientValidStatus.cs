namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The answer of checking the account a tracker signs in with; sent as its number.
    /// </summary>
    public enum ClientValidStatus
    {
        Success,
        Invalid,
        Locked
    }
}
