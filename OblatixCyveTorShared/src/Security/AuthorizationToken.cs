namespace Oblatix.CyveTor.Shared.Security
{
    /// <summary>
    /// Answers which operations the request's user may do.
    /// </summary>
    public class AuthorizationToken
    {
        private readonly Func<Operation, bool> _isAuthorized;

        public AuthorizationToken(Func<Operation, bool> isAuthorized)
        {
            _isAuthorized = isAuthorized;
        }

        public bool IsAuthorized(Operation operation)
        {
            return _isAuthorized(operation);
        }

        /// <summary>
        /// Throws <see cref="UnauthorizedAccessException"/>, which the server answers with 403.
        /// </summary>
        public void AssertAuthorized(Operation operation)
        {
            if (!IsAuthorized(operation))
                throw new UnauthorizedAccessException($"The operation {operation} is not allowed.");
        }
    }
}
