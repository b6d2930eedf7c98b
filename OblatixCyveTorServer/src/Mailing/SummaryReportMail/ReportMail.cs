/*
 * Sends summary report emails, one message per requested report period. For each period it asks
 * the report mail builder for a model, skips periods that yield none, renders the model with the
 * sender address and recipients, and hands the message to the mail sender. Periods run one after
 * another, so an exception while building or sending stops the remaining periods.
 */
using Oblatix.CyveTor.Server.Mailing.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail;

public class ReportMail
{
    private readonly IMailSender _mailSender;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly MailGenerator _mailGenerator;
    private readonly ReportMailBuilder _reportMailBuilder;

    public ReportMail(
        IMailSender mailSender,
        GlobalAppSettings globalAppSettings,
        MailGenerator mailGenerator,
        ReportMailBuilder reportMailBuilder)
    {
        _mailSender = mailSender;
        _globalAppSettings = globalAppSettings;
        _mailGenerator = mailGenerator;
        _reportMailBuilder = reportMailBuilder;
    }

    public async Task SendAsync(DateOnly currentDate, EmailReportSettings emailReportSettings, bool forceCurrentPeriod, string recipients, CancellationToken cancellationToken, params MailReportPeriod[] mailReportPeriods)
    {
        var fromEmail = _globalAppSettings.GetSnapshot().GetFromMailAddress();
        foreach (var mailReportPeriod in mailReportPeriods)
        {
            var modelOrNull = await _reportMailBuilder.BuildAsync(currentDate, emailReportSettings, mailReportPeriod, forceCurrentPeriod, cancellationToken);
            
            // A null model means there is nothing to send for this period, so the loop moves on to
            // the next one instead of stopping.
            if( modelOrNull == null )
                continue;
            
            // Recipients arrive as one string and are split on newline characters only, giving one
            // address per line to the generator.
            var message = _mailGenerator.GenerateMailMessages(fromEmail, recipients.Split("\n"), modelOrNull);
            await _mailSender.SendAsync(message, true, cancellationToken).ConfigureAwait(false);
        }
    }
}
