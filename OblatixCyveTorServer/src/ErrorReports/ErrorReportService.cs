using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Json;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ErrorReports
{
    /// <summary>
    /// Keeps each error report as a JSON file in the errorReports folder of the data directory and
    /// forwards the same JSON to the URL of the setting errorReports.url, when it is set.
    /// </summary>
    public class ErrorReportService : IErrorReportService
    {
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly string _folder;

        public ErrorReportService(GlobalAppSettings globalAppSettings, string folder)
        {
            _globalAppSettings = globalAppSettings;
            _folder = folder;
        }

        public ErrorReportPost? Save(string email, string comment, string errorDetails)
        {
            var createdUtc = DateTime.UtcNow;
            var content = JsonConvert.SerializeObject(new { email, comment, errorDetails, createdUtc }, JsonSettings.Default);

            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, $"{createdUtc:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.json"), content);

            var url = _globalAppSettings.GetSnapshot().Get<string>("errorReports.url");
            return string.IsNullOrEmpty(url) ? null : new ErrorReportPost(url, content, MediaTypes.ApplicationJson);
        }
    }
}
