using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;

namespace Oblatix.CyveTor.Server.Web
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Writes an MVC result outside of a controller, with the formatters MVC uses.
        /// </summary>
        public static Task WriteResultAsync(this HttpContext context, IActionResult result)
        {
            return result.ExecuteResultAsync(new ActionContext(context, context.GetRouteData(), new ActionDescriptor()));
        }
    }
}
