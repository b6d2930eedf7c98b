using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources
{
    /// <summary>
    /// The home resource of API version 2: the API's links by name.
    /// </summary>
    public class HomeResource
    {
        public Uri Self { get; set; }
        public Uri Token { get; set; }
        public Uri AuthenticationType { get; set; }

        public static HomeResource Create(IUris uris)
        {
            return new HomeResource
            {
                Self = uris.Home,
                Token = uris.Token,
                AuthenticationType = uris.AuthenticationType
            };
        }
    }
}
