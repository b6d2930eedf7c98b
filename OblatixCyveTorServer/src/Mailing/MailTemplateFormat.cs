/*
 * The two formats a mail template may be written in: HTML or MJML.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public enum MailTemplateFormat
{
    Html,
    Mjml
}
