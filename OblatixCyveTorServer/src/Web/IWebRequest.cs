namespace Oblatix.CyveTor.Server.Web
{
    public interface IWebRequest
    {
        /// <summary>
        /// The number in the request's Api-Version header, or null.
        /// </summary>
        int? ApiVersion { get; }

        /// <summary>
        /// The scheme, host and path base of the request, ending with a slash.
        /// </summary>
        Uri BaseUri { get; }
    }
}
