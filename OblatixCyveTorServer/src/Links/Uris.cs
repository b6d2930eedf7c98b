/*
 * Builds links from the current request's base URI. Relative paths replace its last segment unless
 * that segment ends with '/'.
 */
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Links
{
    public class Uris : IUris
    {
        private readonly IWebRequest _request;

        public Uris(IWebRequest request)
        {
            _request = request;
        }

        public Uri Home => _request.BaseUri;
        public Uri Token => new Uri(_request.BaseUri, "api/oauth/token");
        public Uri AuthenticationType => new Uri(_request.BaseUri, "ui-api/public/authenticationType");
    }
}
