/*
 * ValidateAsync runs as the cookie scheme's principal check and puts the found user in the
 * RequestStore. The two redirect hooks share RedirectOrAnswer and differ only in the status code
 * they pass.
 */
using System.Security.Claims;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace Oblatix.CyveTor.Server.Authentication.CookieAuthentication
{
    /// <summary>
    /// Checks each sign-in cookie against the stored users and gives the request its user; a ui-api
    /// or API request that is not allowed is answered 401 or 403 instead of being redirected.
    /// </summary>
    public class CookieValidator
    {
        public async Task ValidateAsync(CookieValidatePrincipalContext context)
        {
            var services = context.HttpContext.RequestServices;
            // A missing or non-numeric NameIdentifier skips the database and gives an empty list,
            // so such a cookie is rejected below just like one for an unknown user.
            var users = int.TryParse(context.Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var userId)
                ? await services.GetRequiredService<IUserDatabase>().GetAsync(UserDatabaseQuery.AllNotMarkedAsDeleted.WithUserIds(userId), context.HttpContext.RequestAborted)
                : [];
            // Only an unlocked user counts; a user with a LockSecret is treated as absent and
            // signed out.
            var user = users.SingleOrDefault(a => a.LockSecret == null);

            if (user == null)
            {
                // Rejecting only fails this request; signing out also removes the cookie so the
                // browser stops sending it.
                context.RejectPrincipal();
                await context.HttpContext.SignOutAsync(ServerAuthenticationSchemes.Cookies);
                return;
            }

            // Stores the user for the rest of this request, as the bearer handler does for tokens.
            services.GetRequiredService<RequestStore>().User = user;
        }

        public Task RedirectToLoginAsync(RedirectContext<CookieAuthenticationOptions> context)
        {
            return RedirectOrAnswer(context, StatusCodes.Status401Unauthorized);
        }

        public Task RedirectToAccessDeniedAsync(RedirectContext<CookieAuthenticationOptions> context)
        {
            return RedirectOrAnswer(context, StatusCodes.Status403Forbidden);
        }

        private static Task RedirectOrAnswer(RedirectContext<CookieAuthenticationOptions> context, int statusCode)
        {
            // StartsWithSegments matches whole segments, so /ui-api/setup gets only the status
            // code while /ui-apix is redirected.
            if (context.Request.Path.StartsWithSegments("/ui-api") || ApiHelper.IsApiRequest(context.Request))
                context.Response.StatusCode = statusCode;
            else
                context.Response.Redirect(context.RedirectUri);

            return Task.CompletedTask;
        }
    }
}
