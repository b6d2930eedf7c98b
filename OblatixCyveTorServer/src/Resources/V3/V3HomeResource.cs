using Oblatix.CyveTor.Server.Links;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    /// <summary>
    /// The home resource of API version 3: the version and the API's links as relations.
    /// </summary>
    public record V3HomeResource(int Version, V3Link[] Links)
    {
        public static V3HomeResource Create(IUris uris)
        {
            return new V3HomeResource(3,
            [
                new V3Link("self", uris.Home),
                new V3Link("token", uris.Token),
                new V3Link("authenticationType", uris.AuthenticationType)
            ]);
        }
    }

    public record V3Link(string Rel, Uri Href);
}
