/*
 * Exposes the configured authentication type to UI clients as plain text; the value is read once,
 * in the constructor, from the settings snapshot taken at that moment.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
  [Route("ui-api/public")]
  public class PublicController : Controller
  {
    private readonly string _authenticationType;

    public PublicController(GlobalAppSettings globalAppSettings)
    {
      _authenticationType = globalAppSettings.GetSnapshot().AuthenticationType();
    }

    [HttpGet]
    [Route("authenticationType")]
    public IActionResult AuthenticationType()
    {
      return Content(_authenticationType);
    }
  }
}
