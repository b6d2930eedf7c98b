using Microsoft.AspNetCore.Authentication;

namespace Oblatix.CyveTor.Server.Authentication.OAuth
{
    public static class RopcgAuthenticationExtensions
    {
        /// <summary>
        /// Adds the OAuth scheme of the resource-owner password grant: its token endpoint issues
        /// bearer tokens, which the scheme accepts on later requests.
        /// </summary>
        public static AuthenticationBuilder AddRopcgAuthentication(this AuthenticationBuilder builder, Action<RopcgAuthenticationOptions> configureOptions)
        {
            return builder.AddScheme<RopcgAuthenticationOptions, RopcgAuthenticationHandler>(ServerAuthenticationSchemes.OAuth, configureOptions);
        }
    }
}
