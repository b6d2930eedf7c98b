/*
 * Data classes that an HTML mail template renders for the summary report. The top-level model
 * carries the subject, links, day counts, period captions, groups of percentage items, tables of
 * current, previous and trend rows, and the translation. Only the group item holds logic: it turns
 * a group's hour share into a whole-number percentage and a one-decimal text.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail;

public class MailTemplateGroupViewModel
{
    public MailTemplateGroupItemViewModel[] Items { get; set; }
    public string Url { get; set; }
    public string Name { get; set; }
}

public class MailTemplateGroupItemViewModel
{
    public string DisplayName { get; set; }
    public string DisplayValue { get; set; }
    public double Percentage { get; set; }

    public MailTemplateGroupItemViewModel()
    { }

    /// <summary>
    /// Example: an HourPercentage of 0.125 gives 12.5, so Percentage is 12 and DisplayValue is
    /// "12.5%", or "12,5%" when the separator is ",". Convert.ToInt32 rounds half to even, so 13.5
    /// would give 14.
    /// </summary>
    public MailTemplateGroupItemViewModel(GroupReportViewModel groupReportItem, string decimalSeparator)
    {
        DisplayName = groupReportItem.DisplayName;
        // Only the decimal separator is customised. The "0.0" format has no thousands grouping, so
        // the other NumberFormatInfo defaults do not affect the text.
        var numberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator };
        Percentage = Convert.ToInt32(groupReportItem.HourPercentage * 100d);
        DisplayValue = (groupReportItem.HourPercentage * 100d).ToString("0.0", numberFormatInfo) + "%";
    }
}

public class MailTemplateTableViewModel
{
    public string Title { get; set; }
    public string TitleUrl { get; set; }

    public MailTemplatePeriodText Period { get; set; }
    public MailTemplateTableRowViewModel[] Rows { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Defaults to true, so a table has trends enabled unless the code building it sets this to
    /// false.
    /// </summary>
    public bool TrendEnabled { get; set; } = true;
}

public class MailTemplateTableRowViewModel
{
    public string Title { get; set; }
    public string Subtitle { get; set; }

    public string Current { get; set; }
    public string[] CurrentSubInfo { get; set; }
    public bool? CurrentOk { get; set; }
    public string CurrentUrl { get; set; }

    public string Previous { get; set; }
    public string[] PreviousSubInfo { get; set; }
    public string PreviousUrl { get; set; }
    public bool? PreviousOk { get; set; }

    public string Trend { get; set; }
    public bool TrendOk { get; set; }
    public string TrendSubInfo { get; set; }

    public bool AlignVertical { get; set; }
    public int Order { get; set; }
}

public class MailTemplatePeriodText
{
    public string InThisPeriod { get; set; }
    public string ThisPeriod { get; set; }
    public string PreviousPeriod { get; set; }
}

public class SummaryReportMailViewModel: IMailTemplateViewModel
{
    public string TemplateName => "MailTemplate";
    public string OkColor => "#46a800";
    public string WarningColor = "#da2929";
    public string NoValueCaption = "N/A";

    public string Subject { get; set; }
    /// <summary>
    /// This is an expression-bodied property, so MailAttachmentHelper.GetTemplateImages is called
    /// on every read instead of the list being stored once.
    /// </summary>
    public IReadOnlyList<Attachment> Attachments => MailAttachmentHelper.GetTemplateImages();
    public MailTemplateFormat TemplateFormat => MailTemplateFormat.Html;

    public string ServerUrl { get; set; }
    public string DashboardUrl { get; set; }

    public string Title { get; set; }
    public string Subtitle { get; set; }

    public int WorkTotalDays { get; set; }
    public int WeekendDays { get; set; }
    public int WorkFreeDays { get; set; }

    public MailTemplatePeriodText Period { get; set; }

    public MailTemplateGroupViewModel[] Groups { get; set; }
    public MailTemplateTableViewModel[] Tables { get; set; }

    public Translation Translation { get; set; }
}
