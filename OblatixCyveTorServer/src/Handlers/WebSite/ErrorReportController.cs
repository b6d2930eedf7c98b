/*
 * Accepts an error report from an authenticated UI user and stores it through the error-report
 * service. When the service returns forwarding data, the content is posted to the URL it gives.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ErrorReports;
using Oblatix.CyveTor.Shared.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
  [Route("ui-api/errorReport")]
  public class ErrorReportController : Controller
  {
    private readonly IErrorReportService _errorReportService;

    public ErrorReportController(IErrorReportService errorReportService)
    {
      _errorReportService = errorReportService;
    }

    [Authorize]
    [HttpPost]
    [Route("")]
    public async Task Post(string email, string comment, string errorDetails)
    {
      var data = _errorReportService.Save(email, comment, errorDetails);

      if (data == null)
      {
        // A null result from Save means there is nothing to forward.
        return;
      }

      try
      {
        using (var httpClient = new HttpClient())
        {
          var r = await httpClient.PostAsync(data.Url, new StringContent(data.Content, Encoding.UTF8, data.ContentType));
          r.EnsureSuccessStatusCode();
        }
      }
      catch (Exception exception)
      {
        ApplicationLog.WriteError(exception);
      }
    }
  }
}
