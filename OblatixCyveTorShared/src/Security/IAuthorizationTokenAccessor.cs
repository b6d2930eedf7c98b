namespace Oblatix.CyveTor.Shared.Security
{
    public interface IAuthorizationTokenAccessor
    {
        /// <summary>
        /// The authorization of the current request's user.
        /// </summary>
        AuthorizationToken Token { get; }
    }
}
