using Microsoft.AspNetCore.Authentication.Cookies;

namespace Oblatix.CyveTor.Server.Authentication
{
    public static class ServerAuthenticationSchemes
    {
        public const string Cookies = CookieAuthenticationDefaults.AuthenticationScheme;

        /// <summary>
        /// The bearer tokens of the resource-owner password grant.
        /// </summary>
        public const string OAuth = "OAuth";
    }
}
