/*
 * Fills the per-request RequestStore for demo mode before the rest of the pipeline runs. For
 * non-API requests it reads the cookie identity to set the demo-admin flag. It then takes the demo
 * role from a request header and makes the first cached user the request's user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Demo
{
  public class DemoUserMiddleware
  {
    private readonly RequestDelegate _next;

    public DemoUserMiddleware(RequestDelegate next)
    {
      _next = next;
    }

    public async Task Invoke(HttpContext context, RequestStore requestStore, UserCache userCache)
    {
      // Runs before the next delegate so that handlers further down the pipeline see the populated
      // store.
      await SetDemoRequestStore(context, requestStore, userCache);

      await _next.Invoke(context);
    }

    private async Task SetDemoRequestStore(HttpContext context, RequestStore requestStore, UserCache userCache)
    {
      if (!ApiHelper.IsApiRequest(context.Request))
      {
        var authenticateResult = await context.AuthenticateAsync(ServerAuthenticationSchemes.Cookies);

        if (authenticateResult.Succeeded)
        {
          requestStore.IsDemoAdmin = authenticateResult.Principal.HasClaim(
            a => a.Type == "isDemoAdmin" && a.Value == "1");
        }
      }

      var demoUserRole = (string)context.Request.Headers["DemoUserRole"];
      // A missing header gives role 1, and a non-numeric value makes Convert.ToInt32 throw, which
      // fails the request.
      requestStore.DemoUserRole = demoUserRole == null ? 1 : Convert.ToInt32(demoUserRole);

      var user = userCache.Users.FirstOrDefault();

      if (user == null)
      {
        throw new Exception("No users found on server.");
      }

      requestStore.User = user;
    }
  }
}
