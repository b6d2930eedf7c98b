using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security
{
    /// <summary>
    /// Answers for the request's user: an administrator may do every operation, any other user may
    /// view timelines. ModifyNotAllowed holds for a demo viewer: in demo mode (setting
    /// demo.enabled), unless the request is a demo admin's.
    /// </summary>
    public class Authorizer : IAuthorizer, IAuthorizationTokenAccessor
    {
        private readonly RequestStore _requestStore;
        private readonly GlobalAppSettings _globalAppSettings;

        public Authorizer(RequestStore requestStore, GlobalAppSettings globalAppSettings)
        {
            _requestStore = requestStore;
            _globalAppSettings = globalAppSettings;
        }

        public AuthorizationToken Token => new AuthorizationToken(IsAuthorized);

        public Task<bool> IsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
        {
            return Task.FromResult(IsAuthorized(operation));
        }

        public Task AssertAuthorizationAsync(Operation operation, CancellationToken cancellationToken)
        {
            Token.AssertAuthorized(operation);
            return Task.CompletedTask;
        }

        private bool IsAuthorized(Operation operation)
        {
            if (operation == Operation.ModifyNotAllowed)
                return _globalAppSettings.GetSnapshot().Get<bool>("demo.enabled") && _requestStore.IsDemoAdmin != true;

            var user = _requestStore.User;
            return user != null && (user.IsAdministrator || operation == Operation.ViewTimelines);
        }
    }
}
