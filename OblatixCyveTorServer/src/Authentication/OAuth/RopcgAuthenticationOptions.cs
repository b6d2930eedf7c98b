/*
 * Settings for the password-grant scheme: where tokens are issued and how long each stays valid.
 */
using Microsoft.AspNetCore.Authentication;

namespace Oblatix.CyveTor.Server.Authentication.OAuth
{
    public class RopcgAuthenticationOptions : AuthenticationSchemeOptions
    {
        public PathString TokenPath { get; set; } = "/api/oauth/token";
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
    }
}
