namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// Relative URLs of the web site's pages.
    /// </summary>
    public static class ServerUrls
    {
        /// <summary>
        /// The page that shows a message, with the page to return to when one is given.
        /// </summary>
        public static string Message(string message, UrlMessageType messageType, string? returnUrl = null)
        {
            var url = $"message?message={Uri.EscapeDataString(message)}&type={messageType}";
            return returnUrl == null ? url : $"{url}&returnUrl={Uri.EscapeDataString(returnUrl)}";
        }
    }
}
