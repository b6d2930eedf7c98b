namespace Oblatix.CyveTor.Server.Handlers.Api
{
    public static class ApiHelper
    {
        /// <summary>
        /// The header by which a client marks an API request and names the API version it wants.
        /// </summary>
        public const string ApiVersionHeader = "Api-Version";

        /// <summary>
        /// A request under /api, or one that carries the Api-Version header.
        /// </summary>
        public static bool IsApiRequest(HttpRequest request)
        {
            return request.Path.StartsWithSegments("/api") || request.Headers.ContainsKey(ApiVersionHeader);
        }
    }
}
