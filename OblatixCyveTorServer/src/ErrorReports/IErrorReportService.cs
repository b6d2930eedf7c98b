namespace Oblatix.CyveTor.Server.ErrorReports
{
    public interface IErrorReportService
    {
        /// <summary>
        /// Keeps the report and returns what to forward, or null when nothing is to be sent.
        /// </summary>
        ErrorReportPost? Save(string email, string comment, string errorDetails);
    }

    public record ErrorReportPost(string Url, string Content, string ContentType);
}
