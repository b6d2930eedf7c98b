/*
 * Handles requests to the site root that the API helper classifies as API calls, answering with a
 * home resource whose shape depends on the requested API version. Unauthenticated API root calls
 * get an authentication challenge instead. Every other request, including non-API root requests,
 * passes unchanged to the next middleware.
 */
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Resources.V3;
using Oblatix.CyveTor.Server.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server
{
    public class HomeMiddleware
    {
        private readonly RequestDelegate _next;

        public HomeMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext context, IWebRequest request, IUris uris, RequestStore requestStore)
        {
            // Only an empty path or "/" counts as the root; "/index" or "/api", for example, go
            // straight to the next middleware.
            if (string.IsNullOrEmpty(context.Request.Path) || context.Request.Path == "/")
            {
                if (ApiHelper.IsApiRequest(context.Request))
                {
                    // The challenge uses the default authentication scheme and ends the pipeline
                    // here without calling the next middleware.
                    if (requestStore.User == null)
                        return context.ChallengeAsync();

                    // Only version 2 gets the older resource. Any other value, such as 1 or 4,
                    // falls through to the V3 home resource.
                    if (request.ApiVersion == 2)
                    {
                        return context.WriteResultAsync(new ObjectResult(HomeResource.Create(uris)));
                    }

                    return context.WriteResultAsync(new ObjectResult(V3HomeResource.Create(uris)));
                }
            }

            return _next(context);
        }
    }
}
