/*
 * Fails authorization whenever the per-request store holds no user. It never calls Succeed, so it
 * can only block a request and never grants access on its own.
 */
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Microsoft.AspNetCore.Authorization;

namespace Oblatix.CyveTor.Server.Authentication
{
    public class RequestUserRequiredAuthorizationHandler : IAuthorizationHandler
    {
        private readonly RequestStore _requestStore;

        public RequestUserRequiredAuthorizationHandler(RequestStore requestStore)
        {
            _requestStore = requestStore;
        }
        
        public Task HandleAsync(AuthorizationHandlerContext context)
        {
            if (_requestStore.User == null)
            {
                context.Fail();
            }

            return Task.CompletedTask;
        }
    }
}
