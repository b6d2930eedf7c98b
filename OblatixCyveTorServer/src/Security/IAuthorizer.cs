using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security
{
    public interface IAuthorizer
    {
        Task<bool> IsAuthorizedAsync(Operation operation, CancellationToken cancellationToken);

        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/>, which the server answers with 403.
        /// </summary>
        Task AssertAuthorizationAsync(Operation operation, CancellationToken cancellationToken);
    }
}
