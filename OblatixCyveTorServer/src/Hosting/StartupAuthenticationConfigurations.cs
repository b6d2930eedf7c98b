/*
 * Extension methods that wire authentication and authorization into the service collection. One
 * sets up cookie sign-in plus an extra ROPCG scheme, and the other sets up Windows authentication.
 * Both register an IsNotCloud policy whose assertion always succeeds.
 */
using System;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Authentication.CookieAuthentication;
using Oblatix.CyveTor.Server.Authentication.OAuth;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Hosting
{
  public static class StartupAuthenticationConfigurations
  {
    public static void AddCyveTorAuthentication(
      this IServiceCollection services, Func<CookieValidator> createCookieValidator)
    {
      services.AddAuthorization(
        a =>
        {
          a.AddPolicy("IsNotCloud", f =>
          {
            f.RequireAssertion(c => true);
          });

          // Endpoints that use the default policy accept a user authenticated by either the OAuth
          // or the cookie scheme.
          a.DefaultPolicy = new AuthorizationPolicyBuilder()
            .AddAuthenticationSchemes(ServerAuthenticationSchemes.OAuth, ServerAuthenticationSchemes.Cookies)
            .RequireAuthenticatedUser()
            .Build();
        });

      services
        .AddAuthentication(a =>
        {
          a.DefaultScheme = ServerAuthenticationSchemes.Cookies;
          a.DefaultAuthenticateScheme = ServerAuthenticationSchemes.Cookies;
          a.DefaultChallengeScheme = ServerAuthenticationSchemes.Cookies;
        })
        .AddCookie(a =>
        {
          // The factory is called when the cookie options are configured, and its validator
          // handles principal validation and both redirects.
          var cookieValidator = createCookieValidator();
          a.LoginPath = "/login";
          a.Events.OnValidatePrincipal = cookieValidator.ValidateAsync;
          a.Events.OnRedirectToLogin = cookieValidator.RedirectToLoginAsync;
          a.Events.OnRedirectToAccessDenied = cookieValidator.RedirectToAccessDeniedAsync;
          // Sliding expiration renews the cookie during active use.
          a.SlidingExpiration = true;
        })
        .AddRopcgAuthentication(a => { });
    }

    public static void AddWindowsAuthentication(this IServiceCollection services)
    {
      services.AddAuthorization(a =>
      {
        a.AddPolicy("IsNotCloud", d =>
        {
          d.RequireAssertion(c => true);
        });
      });

      // Only the default scheme name is set here; this method adds no Windows handler itself.
      services.AddAuthentication("Windows");
    }
  }
}
