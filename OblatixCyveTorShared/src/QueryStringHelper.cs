using System.Net;

namespace Oblatix.CyveTor.Shared
{
    public static class QueryStringHelper
    {
        /// <summary>
        /// Decodes %-escapes and '+' as a space; null stays null.
        /// </summary>
        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
