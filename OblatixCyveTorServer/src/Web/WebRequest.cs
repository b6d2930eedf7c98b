/*
 * Exposes facts about the current HTTP request: an API version taken from a header, and a base
 * URI.
 */
using Oblatix.CyveTor.Server.Handlers.Api;

namespace Oblatix.CyveTor.Server.Web
{
    public class WebRequest : IWebRequest
    {
        private readonly HttpRequest _request;

        public WebRequest(IHttpContextAccessor httpContextAccessor)
        {
            _request = httpContextAccessor.HttpContext!.Request;
        }

        /// <summary>
        /// A missing header or a non-integer value gives null rather than throwing.
        /// </summary>
        public int? ApiVersion => int.TryParse(_request.Headers[ApiHelper.ApiVersionHeader], out var version) ? version : null;

        public Uri BaseUri => new Uri($"{_request.Scheme}://{_request.Host}{_request.PathBase}/");
    }
}
