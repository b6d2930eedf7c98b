/*
 * Builds the view model for a summary report email that compares a current period with the one
 * before it, for one team or for all users. BuildAsync works out both periods from the configured
 * report period and the given date, and gets dashboard figures for each through
 * GetDashboardViewModelAsync. It then turns each pair of figures into table rows with a current
 * value, a previous value, a trend and a good-or-bad flag. Formatting helpers turn seconds, day
 * counts, percentages and times of day into display strings, and return null where data is missing
 * so those cells stay empty. Every link points into the web site's analytics pages and carries the
 * period's dates and the team id. Display settings come from the one settings snapshot held by the
 * instance.
 */
using System.Globalization;
using System.Linq;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.Timelines.Filtering.User;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail;

/// <summary>
/// Each instance is tied to one report period kind and one optional team, both set at construction,
/// and is used through BuildAsync. All fields are readonly and set once in the constructor, so
/// repeated builds differ only in the date and force flag they are given.
/// </summary>
public class SummaryReportMailViewModelBuilderInstance
{
    private readonly TopGroupsReportService _topGroupsReportService;
    private readonly AnalyticsService _analyticsService;
    private readonly RangeServiceProvider _rangeServiceProvider;
    private readonly TeamDatabase _teamDatabase;
    private readonly TagReports _tagReports;
    private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
    private readonly Translation _translation;
    /// <summary>
    /// Decides which period pair MailPeriod computes, which wording GetPeriodName picks and how tag
    /// totals are grouped in GetTopTagsAsync.
    /// </summary>
    private readonly MailReportPeriod _reportPeriod;
    /// <summary>
    /// Team to report on. Null and 0 both leave the team out of links, the subject and the
    /// subtitle, and in the non-multitenant case they select every user's personal timeline.
    /// </summary>
    private readonly int? _teamId;
    /// <summary>
    /// Reads the per-user day work summaries that each dashboard is built from.
    /// </summary>
    private readonly DayWorkSummaryReader _dayWorkSummaryReader;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    /// <summary>
    /// When multitenancy is enabled, the tenant accessor supplies the single user id that the
    /// dashboard query is narrowed to.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;
    /// <summary>
    /// Builds the timeline filter function for the non-multitenant case, from either the team's
    /// timelines or every user's personal timeline.
    /// </summary>
    private readonly TimelineFilterFuncFactory _timelineFilterFactory;
    /// <summary>
    /// Format for the from and to query parameters of every link that GetUrl builds. Changing it
    /// changes the dates that the analytics pages receive.
    /// </summary>
    private readonly string _dateFormat;

    /// <summary>
    /// Only stores its arguments and checks none of them for null, so a missing service shows up
    /// only when BuildAsync first uses it.
    /// </summary>
    public SummaryReportMailViewModelBuilderInstance(
        TopGroupsReportService topGroupsReportService,
        AnalyticsService analyticsService,
        RangeServiceProvider rangeServiceProvider,
        TeamDatabase teamDatabase,
        TagReports tagReports,
        IGlobalAppSettingsSnapshot appSettingsSnapshot,
        Translation translation,
        MailReportPeriod reportPeriod,
        int? teamId,
        DayWorkSummaryReader dayWorkSummaryReader,
        IUserDatabase userDatabase,
        IMultitenancySettings multitenancySettings,
        ITenantAccessor tenantAccessor,
        TimelineFilterFuncFactory timelineFilterFactory)
    {
        _topGroupsReportService = topGroupsReportService;
        _analyticsService = analyticsService;
        _rangeServiceProvider = rangeServiceProvider;
        _teamDatabase = teamDatabase;
        _tagReports = tagReports;
        _appSettingsSnapshot = appSettingsSnapshot;
        _translation = translation;
        _reportPeriod = reportPeriod;
        _teamId = teamId;
        _dayWorkSummaryReader = dayWorkSummaryReader;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _tenantAccessor = tenantAccessor;
        _timelineFilterFactory = timelineFilterFactory;
        _dateFormat = "yyyy-MM-dd";
    }

    /// <summary>
    /// Builds the whole mail model in this order: period pair, the two dashboards, header fields,
    /// tables, then groups. forceCurrentPeriod goes to MailPeriod unchanged, and currentDate is
    /// also passed to each dashboard build. The caller's token reaches every await except the team
    /// subtitle lookup. An exception from any service, such as the missing-tenant error in
    /// GetDashboardViewModelAsync, reaches the caller and no partial model is returned.
    /// </summary>
    public async Task<SummaryReportMailViewModel> BuildAsync(DateOnly currentDate, bool forceCurrentPeriod, CancellationToken cancellationToken = default)
    {
        var rangeService = _rangeServiceProvider.Create();
        // MailPeriod gets the configured first day of the week along with the period kind and
        // date. Its Current and Previous intervals drive every query and link below.
        var mailPeriod = new MailPeriod(_reportPeriod, currentDate, _appSettingsSnapshot.GetGeneralFirstDayOfWeek(), forceCurrentPeriod);
        // Both periods use the same range service and the same currentDate, so the current and
        // previous figures are computed under the same rules and can be compared row by row.
        var currDashbrd = await GetDashboardViewModelAsync(mailPeriod.Current, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);
        // The two dashboards are awaited one after the other, not in parallel, so the previous
        // period's queries start only after the current period's have finished.
        var prevDashbrd = await GetDashboardViewModelAsync(mailPeriod.Previous, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);
        // Top achievers and the per-user breakdowns only make sense when more than one person is
        // in either period; a single user would just be compared with themselves.
        var multipleUsers = currDashbrd.NoOfAllUsers > 1 || prevDashbrd.NoOfAllUsers > 1;
        // This server URL feeds the main dashboard link and both group links. Each table method
        // reads the URL again from the snapshot on its own.
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        // GetSubjectAsync runs twice, once for Title and once for Subject, so with a team set the
        // team record is fetched twice and both strings are built the same way. The three day
        // counts come from the current period's dashboard only; they are array lengths, so an
        // empty array gives 0.
        var model = new SummaryReportMailViewModel
        {
            ServerUrl = serverUrl,
            DashboardUrl = GetDashboardUrl(mailPeriod.Current, serverUrl),
            Title = await GetSubjectAsync(mailPeriod, cancellationToken).ConfigureAwait(false),
            Subject = await GetSubjectAsync(mailPeriod, cancellationToken).ConfigureAwait(false),
            WeekendDays = currDashbrd.WeekendDays.Length,
            WorkFreeDays = currDashbrd.WorkFreeDays.Length,
            WorkTotalDays = currDashbrd.WorkTotalDays.Length,
            Period = GetPeriodName(mailPeriod),
            Translation = _translation
        };
        // A team id of 0 is treated the same as no team, here and in GetUrl and GetSubjectAsync.
        if (_teamId != null && _teamId != 0)
        {
            // This call uses CancellationToken.None rather than the caller's token, so the team
            // name lookup is not cancelled with the rest of the build.
            model.Subtitle = await GetSubtitleAsync(_teamId.Value, CancellationToken.None).ConfigureAwait(false);
        }

        // The attendance, work time and average workday tables are always present, whatever the
        // settings or the number of users.
        var tables = new List<MailTemplateTableViewModel>
        {
            GetAttendanceDetailsTable(mailPeriod, currDashbrd, prevDashbrd),
            GetWorktimeDetailsTable(mailPeriod, currDashbrd, prevDashbrd),
            GetAverageWorkdayTable(mailPeriod, currDashbrd, prevDashbrd)
        };
        if (multipleUsers)
        {
            tables.Add(GetTopAchieversTable(mailPeriod, currDashbrd, prevDashbrd));
        }
        // The alerts table is only added when at least one alert source is enabled; inside it,
        // each row group also checks its own setting.
        if (_appSettingsSnapshot.GetWorkTimeRequiredPresence().Enabled || _appSettingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
        {
            tables.Add(GetWorktimeAlertsTable(mailPeriod, currDashbrd, prevDashbrd, multipleUsers));
        }

        // The tables are built in a fixed order but shown by their Order value: attendance 1, work
        // time 2, alerts 3, average workday 4, top achievers 5.
        model.Tables = tables
            .OrderBy(x => x.Order)
            .ToArray();

        // Two groups follow the tables, tracked applications and tags, both for the current period
        // only and with no previous-period comparison. The second group's items are fetched only
        // after the first group's array is complete.
        model.Groups = new[]
        {
            new MailTemplateGroupViewModel
            {
                // Applications and application-plus-title groups are requested together, with at
                // most 10 results. The null-forgiving operator on the translated name only
                // silences the nullable warning and does nothing at run time.
                Url = GetApplicationsUrl(mailPeriod.Current, serverUrl),
                Name = _translation.Mapper.GetValueOrDefault("groups.tracked.title")!,
                Items = await GetTopGroupsAsync(
                    [ReportGroupType.Applications, ReportGroupType.ApplicationsAndTitles],
                    mailPeriod.Current.Start,
                    mailPeriod.Current.End,
                    10,
                    cancellationToken).ConfigureAwait(false)
            },
            new MailTemplateGroupViewModel
            {
                Url = GetTagsUrl(mailPeriod.Current, serverUrl),
                Name = _translation.Mapper.GetValueOrDefault("CyveTor/Tags")!,
                Items = await GetTopTagsAsync(
                    mailPeriod.Current,
                    cancellationToken).ConfigureAwait(false)
            }
        };

        // Subtitle stays unset when no team, or team 0, is given.
        return model;
    }

    /// <summary>
    /// Always formats with exactly one decimal place. For example, 12.345 with separator "," and
    /// unit "%" becomes "12,3%", and with displaySign it becomes "+12,3%". Zero and negative values
    /// get no plus sign; negatives keep the minus from ToString.
    /// </summary>
    private string? FormatDouble(double? value, string decimalSeparator, bool displaySign = false, string? unit = null)
    {
        // A missing value gives a null cell, even when a unit or a sign was asked for.
        if (!value.HasValue)
        {
            return null;
        }

        // Only the decimal separator is set; the rest of NumberFormatInfo keeps its invariant
        // defaults, so the output does not depend on the server thread's culture.
        var currentCulture = new NumberFormatInfo
        {
            NumberDecimalSeparator = decimalSeparator
        };
        // The custom format "0.0" rounds to one decimal and keeps at least one integer digit, so
        // 0.04 becomes "0,0" with separator ",". No group separator is ever inserted, so 1234.5
        // stays "1234,5".
        var sValue = value.Value.ToString("0.0", currentCulture);
        if (displaySign && value.Value > 0)
        {
            sValue = "+" + sValue;
        }
        // Null and empty units both add nothing; otherwise the unit follows the number directly,
        // with no space between them.
        if (!string.IsNullOrEmpty(unit))
        {
            sValue += unit;
        }

        return sValue;
    }

    /// <summary>
    /// Returns null for a null input, so a missing value in either period gives an empty cell
    /// rather than "0h".
    /// </summary>
    private string? FormatDuration(long? valueInSeconds, string decimalSeparator, TimeSpanFormat format, bool displaySign = false, bool forceNonDecimalFormat = false)
    {
        if (valueInSeconds == null)
        {
            return null;
        }

        // The seconds are wrapped in TimeSpanSeconds and written with the hour unit "h" and the
        // caller's format, sign and non-decimal flags. Two further options are fixed to the same
        // values for every call in this class.
        return new TimeSpanSeconds(valueInSeconds.Value)
            .ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, format, "h", displaySign, forceNonDecimalFormat, false, true));
    }

    /// <summary>
    /// The value is seconds from the start of the day. For example, 30600 is 08:30 in 24-hour
    /// format or "8:30 AM" otherwise. The 12-hour format works by turning the TimeSpan ticks into a
    /// DateTime on day one, so any value of 24 hours or more wraps onto a later date and only its
    /// time of day is shown.
    /// </summary>
    private string? FormatTime(long? valueInSeconds, bool hourFormat24)
    {
        if (valueInSeconds == null)
        {
            return null;
        }

        // A value within one day, such as 30600, becomes a TimeSpan of whole seconds, so the
        // minutes shown below are exact.
        var ts = TimeSpan.FromSeconds(valueInSeconds.Value);
        if (hourFormat24)
        {
            // "hh" here is the TimeSpan hours component, 0 to 23; a whole day beyond that is not
            // shown.
            return ts.ToString(@"hh\:mm");
        }
        // InvariantInfo fixes the AM and PM designators whatever the server culture, and "h" drops
        // the leading zero, so 3600 prints "1:00 AM" and 0 prints "12:00 AM". A negative value
        // gives negative ticks, which the DateTime constructor rejects with
        // ArgumentOutOfRangeException.
        return new DateTime(ts.Ticks).ToString("h:mm tt", DateTimeFormatInfo.InvariantInfo);
    }

    /// <summary>
    /// Lists the five users with the most days, in descending order, and folds the rest into one
    /// line. For example, seven users give five "Name (3d)" lines plus "2 &lt;otherUsers&gt; (4d)",
    /// where 4d is the sum of the last two users' days.
    /// </summary>
    private string[] FormatUserNoOfDays(UserNoOfDays[] userNoOfDays)
    {
        // Cap on named users; everyone past it goes into the single summary line.
        var noOfUsers = 5;
        // OrderByDescending is a stable sort, so users with equal day counts keep their input
        // order, and that order decides ties at the fifth place.
        var orderedDays = userNoOfDays.OrderByDescending(x => x.NoOfDays).ToArray();
        // Each count is formatted unsigned and abbreviated, so one day prints as "1d" and three as
        // "3d".
        var lines = orderedDays.Take(noOfUsers).Select(x => $"{x.Name} ({FormatDays(x.NoOfDays, false, true)})").ToList();
        // The tail line is added only when there are more than five users, so exactly five users
        // produce no summary line.
        if (userNoOfDays.Length > noOfUsers)
        {
            // The remainder is skipped twice, once to count the users and once to sum their days.
            // The translated label sits between the count and the bracketed total.
            lines.Add($"{orderedDays.Skip(noOfUsers).Count()} {_translation.Mapper.GetValueOrDefault("emailMessage.otherUsers")} ({FormatDays(orderedDays.Skip(noOfUsers).Sum(x => x.NoOfDays), false, true)})");
        }
        // An empty input gives an empty array, not null, so the sub-info is present but has no
        // lines.
        return lines.ToArray();
    }

    /// <summary>
    /// Shared by every link helper below; they differ only in the page path they pass in.
    /// </summary>
    private string GetUrl(string url, Interval<DateOnly> range, string serverUrl)
    {
        // Trailing slashes are removed from the server URL, then "/private", the path, a fixed
        // groupBy=2 and the range bounds as from and to are added. For example, team 7 appends
        // "&teamId=7", while a null or zero team leaves the parameter off. The values are inserted
        // with no URL encoding; the date format yields only digits and dashes.
        return $"{serverUrl.TrimEnd('/')}/private{url}?groupBy=2&from={range.Start.ToString(_dateFormat)}&to={range.End.ToString(_dateFormat)}{(_teamId == null || _teamId == 0 ? "" : $"&teamId={_teamId}")}";
    }

    /// <summary>
    /// Used for the attendance table title and for both period links of each of its three rows.
    /// </summary>
    private string GetAttendanceUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/attendance", range, serverUrl);
    }

    /// <summary>
    /// Used by the work time table title, the overtime and expected hours rows, and every alert
    /// row.
    /// </summary>
    private string GetOvertimeUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/overtime", range, serverUrl);
    }

    /// <summary>
    /// Used by the average start, end and duration rows and by the earliest and latest achiever
    /// rows.
    /// </summary>
    private string GetStartEndUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/startEnd", range, serverUrl);
    }

    /// <summary>
    /// Used for the mail's main dashboard link and for the titles of the alerts, average workday
    /// and top achievers tables.
    /// </summary>
    private string GetDashboardUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/dashboard", range, serverUrl);
    }

    /// <summary>
    /// Used by the average active, away and interruption rows and by the least idle achiever row.
    /// </summary>
    private string GetUsageUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/usage", range, serverUrl);
    }

    /// <summary>
    /// Used only for the tracked applications group link.
    /// </summary>
    private string GetApplicationsUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/groups/applications", range, serverUrl);
    }

    /// <summary>
    /// Used only for the tags group link.
    /// </summary>
    private string GetTagsUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/drill-down-tags", range, serverUrl);
    }

    /// <summary>
    /// Used by the total work hours row and by the most on the job achiever row.
    /// </summary>
    private string GetTotalHoursUrl(Interval<DateOnly> range, string serverUrl)
    {
        return GetUrl("/analytics/totalHours", range, serverUrl);
    }

    /// <summary>
    /// Exactly plus or minus 1 takes the singular text and every other count, including 0, takes
    /// the plural. The abbreviated form uses "d" for both.
    /// </summary>
    private string? FormatDays(int? number, bool displaySign = false, bool useAbbreviation = false)
    {
        // The unit texts are built before the null check, so the day and days translations are
        // looked up even when the result is null. The full words get a leading space, giving "3
        // days", while the abbreviation gives "3d".
        var texts = useAbbreviation ? new[] { "d", "d" } : new[] { " " + _translation.Mapper.GetValueOrDefault("day"), " " + _translation.Mapper.GetValueOrDefault("days") };
        if (number == null)
        {
            return null;
        }

        // The absolute value is used, so a trend of -1 is also singular, for example "-1d".
        var sNumber = Math.Abs(number.Value) == 1 ? $"{number}{texts[0]}" : $"{number}{texts[1]}";
        // Zero gets no sign, so an unchanged count prints as "0d" in a trend.
        if (displaySign && number.Value > 0)
        {
            sNumber = "+" + sNumber;
        }
        return sNumber;
    }

    /// <summary>
    /// Unlike FormatDays, only exactly 1 takes the singular here, so 0 gives "0" followed by the
    /// plural word. If a lookup returns null, the word is simply empty, because string
    /// concatenation treats null as empty.
    /// </summary>
    private string? FormatUser(int? number)
    {
        if (number == null)
        {
            return null;
        }

        if (number == 1)
        {
            return "1 " + _translation.Mapper.GetValueOrDefault("userLowercase");
        }

        return $"{number} " + _translation.Mapper.GetValueOrDefault("usersLowercase");
    }

    /// <summary>
    /// Daily, weekly, monthly and annual periods get translated wording; any other period value
    /// falls back to the fixed text "Period".
    /// </summary>
    private MailTemplatePeriodText GetPeriodName(MailPeriod period)
    {
        // Each branch builds a new MailTemplatePeriodText. The method runs once for the model and
        // once for each table, so every call repeats the translation lookups; the fallback text is
        // not translated.
        return period.ReportPeriod == MailReportPeriod.Daily
            ? new MailTemplatePeriodText
            {
                InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.onThisDay")!,
                ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.today")!,
                PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.yesterday")!
            }
            : period.ReportPeriod == MailReportPeriod.Annual
                ? new MailTemplatePeriodText
                {
                    InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisYear")!,
                    ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisYear")!,
                    PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousYear")!
                }
                : period.ReportPeriod == MailReportPeriod.Monthly
                    ? new MailTemplatePeriodText
                    {
                        InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisMonth")!,
                        ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisMonth")!,
                        PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousMonth")!
                    }
                    : period.ReportPeriod == MailReportPeriod.Weekly
                        ? new MailTemplatePeriodText
                        {
                            InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisWeek")!,
                            ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisWeek")!,
                            PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousWeek")!
                        }
                        : new MailTemplatePeriodText
                        {
                            InThisPeriod = "Period",
                            ThisPeriod = "Period",
                            PreviousPeriod = "Period"
                        };
    }

    private async Task<string> GetSubtitleAsync(int teamId, CancellationToken cancellationToken)
    {
        // The team comes from GetTeamNameAsync and is prefixed with the translated team label and
        // ": ". The null-forgiving operator has no effect at run time.
        var team = (await GetTeamNameAsync(teamId, cancellationToken).ConfigureAwait(false))!;
        return _translation.Mapper.GetValueOrDefault("links.team")! + ": " + team;
    }

    private async Task<string> GetTeamNameAsync(int teamId, CancellationToken cancellationToken)
    {
        // Shared by the subtitle and the subject; the team record's Name is returned as it is.
        var team = await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false);
        return team.Name;
    }

    /// <summary>
    /// The subject is the summary title, the formatted range of the current period, and the team
    /// name when a non-zero team is set, cut to at most 512 characters.
    /// </summary>
    private async Task<string> GetSubjectAsync(MailPeriod period, CancellationToken cancellationToken)
    {
        // The parts are joined with " - ". A null title translation adds nothing, because string
        // concatenation treats null as empty.
        var subject =
            _translation.Mapper.GetValueOrDefault("emailMessage.summaryTitle") +
            " - " +
            GetRange(period) +
            (_teamId == null || _teamId == 0 ? "" : " - " + await GetTeamNameAsync(_teamId.Value, cancellationToken).ConfigureAwait(false));
        // Truncation counts UTF-16 chars, so it can split a surrogate pair at the boundary.
        subject = subject[..Math.Min(subject.Length, 512)];

        return subject;
    }

    private string GetRange(MailPeriod period)
    {
        // Only the current interval is formatted, in the style given by the report period's
        // mailing date range type, so the previous period never appears in the subject.
        return DateRangeHelper.Format(
            period.ReportPeriod.ToMailingDateRangeType(),
            new Interval<DateOnly>(period.Current.Start, period.Current.End),
            _translation);
    }

    private async Task<MailTemplateGroupItemViewModel[]> GetTopGroupsAsync(ReportGroupType[] types,
        DateOnly from, DateOnly to, int maxResultCount, CancellationToken cancellationToken)
    {
        // Passes the team id, the date range and the requested maximum to the report service, with
        // the other filters null and a fixed 0 before the maximum. Each result item is wrapped
        // with the display decimal separator, which is read from the snapshot once per item.
        var result = (await _topGroupsReportService.GetReportAsync(types, _teamId, null, from, to, null, null, 0, maxResultCount, null, cancellationToken)
                .ConfigureAwait(false))
            .Select(gi => new MailTemplateGroupItemViewModel(gi, _appSettingsSnapshot.GetDisplayDecimalSeparator()))
            .ToArray();
        return result;
    }

    /// <summary>
    /// Builds the dashboard figures for one date range. The settings are read fresh on each call,
    /// so the current and previous periods use the same snapshot values.
    /// </summary>
    private async Task<DashboardViewModel> GetDashboardViewModelAsync(
        Interval<DateOnly> range,
        int? teamId,
        RangeService rangeService,
        DateOnly currentDate,
        CancellationToken cancellationToken)
    {
        var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
        var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
        // The day start shift is used twice: to convert the required presence times below, and as
        // its own argument to the dashboard factory.
        DayStartShift dayStartShift = _appSettingsSnapshot.GetDayStartShift();
        var expectedPresenceByUser = _appSettingsSnapshot.GetExpectedPresenceByUser();

        // Filled in either branch with a map from user id to user. It is later used to replace the
        // reader's integer keys with ServerUser keys.
        Dictionary<int, ServerUser> allUsers;
        // Grouped by user id with actual work time; the filter is replaced below depending on
        // whether multitenancy is enabled.
        DayWorkSummaryQuery<int> query = DayWorkSummaryQuery.GroupByUser(range.Start, range.End, timelineFilter: null, useActualWorkTime: true);

        if (_multitenancySettings.Enabled)
        {
            // With multitenancy enabled the report covers only the tenant's own user, so it cannot
            // run without a tenant user id; failing loudly is preferred to building an empty
            // report.
            if (_tenantAccessor.Tenant.UserId == null)
            {
                throw new InvalidOperationException("Tenant not set");
            }

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(_tenantAccessor.Tenant.UserId.Value), cancellationToken).ConfigureAwait(false);
            // ToDictionary throws ArgumentException if the query returns the same user id twice.
            allUsers = users.ToDictionary(u => u.UserId);

            // The filter reads the tenant id when it runs, not when it is built, so the tenant
            // must stay the same until the reader has finished.
            query = query with
            {
                Filter = t => _tenantAccessor.Tenant.UserId == t.OwnerId
            };
        }
        else
        {
            // Get all users, their personal & team timelines
            var users = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            // All users are loaded even for a team report, because every user id in the reader's
            // result must later be found in this dictionary.
            allUsers = users.ToDictionary(u => u.UserId);

            // Filters are collected in a HashSet, so equal timeline filters are requested only
            // once.
            var userTimelines = new HashSet<TimelineFilter>();
            // A team report asks for the team's timelines only; without a team (null or 0, as in
            // the rest of the class), every user's personal timeline is asked for, so the
            // company-wide report covers all users.
            if (teamId.HasValue && teamId != 0)
            {
                userTimelines.Add(new TimelineFilter(teamId: teamId.Value));
            }
            else
            {
                userTimelines.AddRange(allUsers.Keys.Select(userId => new TimelineFilter(userId: userId)));
            }

            // The factory combines the chosen timelines into the one filter function that the
            // query uses.
            var filterForTimelines = await _timelineFilterFactory.CreateForTimelineFiltersAsync(userTimelines, cancellationToken: cancellationToken).ConfigureAwait(false);

            // The record with-expression copies the query and replaces only its filter, keeping
            // the range, the grouping and the actual work time flag.
            query = query with
            {
                Filter = filterForTimelines
            };
        }

        // Returns the per-user day work summaries, keyed by user id, for the range given to the
        // query.
        var workSummaryDictionary = await _dayWorkSummaryReader.GetAsync(query, cancellationToken).ConfigureAwait(false);
        // Users are looked up by the summary key, so every user id the reader returns must be in
        // allUsers; an id outside it throws KeyNotFoundException here.
        var results = workSummaryDictionary.ToDictionary(kv => allUsers[kv.Key], kv => kv.Value);

        // Expected hours are passed only when that setting is enabled, otherwise null. The
        // presence start and end are turned into seconds with the day start shift applied, and the
        // shift itself, currentDate and the shared range service are passed through unchanged.
        return DashboardViewModel.CreateFromResult(
            range.Start,
            range.End,
            currentDate,
            results,
            expectedWorkHoursSettings.Enabled ? expectedWorkHoursSettings.Hours : null,
            requiredPresenceSettings.StartTimeOfDay.StartTimeSpanToSecondsWithDayStartShift(dayStartShift),
            requiredPresenceSettings.EndTimeOfDay.EndTimeSpanToSecondsWithDayStartShift(dayStartShift),
            dayStartShift,
            rangeService,
            expectedPresenceByUser);
    }

    private async Task<MailTemplateGroupItemViewModel[]> GetTopTagsAsync(
        Interval<DateOnly> dateRange,
        CancellationToken cancellationToken)
    {
        // Tag totals are grouped by month only for monthly reports; daily, weekly and annual
        // reports use weekly grouping. Below, only the grand sums are used.
        var tagReportTotalBy = _reportPeriod == MailReportPeriod.Daily
            ? TagReportTotalBy.DateByWeek
            : _reportPeriod == MailReportPeriod.Monthly
                ? TagReportTotalBy.DateByMonth
                : TagReportTotalBy.DateByWeek; // weekly, annual
        // Builds the timeline combination for a tags report of the team. _teamId is passed as it
        // is here, so a zero id is not turned into null.
        var timelineCombination =
            await _analyticsService.CreateReportQueryAsync(
                ReportGroupType.Tags, _teamId, null, cancellationToken).ConfigureAwait(false);
        // Covers the current period only, converted to dates, with the chosen total grouping;
        // every other filter is left null.
        var reportResult =
            await _tagReports.GetAsync(
                new GetTagsQuery(
                    dateRange.Start.ToDate(),
                    dateRange.End.ToDate(),
                    null,
                    null,
                    null,
                    tagReportTotalBy,
                    null,
                    timelineCombination),
                cancellationToken).ConfigureAwait(false);
        // With no rows, an empty list is returned early; this also prevents the division by a zero
        // total further down.
        if (reportResult.Rows.Length == 0)
        {
            return Array.Empty<MailTemplateGroupItemViewModel>();
        }
        // The total is the sum of every row's per-bucket seconds, and it is the base for each
        // tag's percentage.
        var total = reportResult.TotalSeconds.Select(d => d.Sum()).Sum();
        // Each row is keyed by the first single tag of its tag combination, in a single casing,
        // and takes its duration from the TotalSeconds entry at the same index, so TotalSeconds
        // must stay in step with Rows. Rows that share a first tag are merged case-insensitively
        // and ranked by summed duration, and only the top 10 groups are kept after ranking.
        var result = reportResult.Rows
                .Select((r, i) => new
                {
                    TopTag = r.Key.GetAllSingleTagsInSingleCasingFromTagCombination()[0],
                    Duration = reportResult.TotalSeconds[i].Sum()
                })
                .GroupBy(g => g.TopTag, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Sum(d => d.Duration))
                .Select(g =>
                {
                    // For example, two "dev" rows of 3600 and 1800 seconds, under a total of 8640,
                    // merge to 5400 seconds, which is 62.5%. Convert.ToInt32 rounds half to even,
                    // giving 62.
                    var duration = g.Sum(d => d.Duration);
                    // DisplayName is the group key, which keeps the casing of the group's first
                    // row. Each percentage is rounded on its own, so the ten shown may not add up
                    // to 100.
                    return new MailTemplateGroupItemViewModel
                    {
                        DisplayName = g.Key,
                        Percentage = Convert.ToInt32((double)duration / total * 100),
                        DisplayValue = FormatDuration(
                            duration,
                            _appSettingsSnapshot.GetDisplayDecimalSeparator(),
                            _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat(),
                            false,
                            false)
                    };
                })
                .Take(10)
                .ToArray();
        return result;
    }

    /// <summary>
    /// Attendance rows. A null PercentWorkdaysWorked is taken to mean there is nothing to report
    /// for that period, so the day counts and trends are blanked for it.
    /// </summary>
    private MailTemplateTableViewModel GetAttendanceDetailsTable(MailPeriod mailPeriod,
        DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
    {
        // Each table method reads the server URL and the decimal separator from the snapshot
        // itself rather than receiving them.
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        var serverDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
        // Three rows: attendance percentage, worked days and absent days. For absent days a fall
        // or no change counts as good, so TrendOk uses <= 0, while for worked days a rise or no
        // change is good. TrendOk is computed even when the Trend text is blanked.
        var model = new MailTemplateTableViewModel
        {
            Title = _translation.Mapper.GetValueOrDefault("attendance.title")!,
            TitleUrl = GetAttendanceUrl(mailPeriod.Current, serverUrl),
            Period = GetPeriodName(mailPeriod),
            Order = 1,
            Rows = [
                new MailTemplateTableRowViewModel
                {
                    // The percentage is shown even when it is null (FormatDouble returns null).
                    // The trend is null when either side is null, since the lifted subtraction
                    // gives null, and TrendOk is then false.
                    Title = _translation.Mapper.GetValueOrDefault("attendance.userAttendance")!,
                    Current = FormatDouble(currDashbrd.PercentWorkdaysWorked, serverDecimalSeparator, false, "%"),
                    CurrentUrl = GetAttendanceUrl(mailPeriod.Current, serverUrl),
                    Previous = FormatDouble(prevDashbrd.PercentWorkdaysWorked, serverDecimalSeparator, false, "%"),
                    PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, serverUrl),
                    Trend =
                        FormatDouble((currDashbrd.PercentWorkdaysWorked - prevDashbrd.PercentWorkdaysWorked),
                            serverDecimalSeparator, true, "%"),
                    TrendOk = (currDashbrd.PercentWorkdaysWorked - prevDashbrd.PercentWorkdaysWorked) >= 0d
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("attendance.totalWorkdays")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfWorkDaysWorked, false, true),
                    CurrentUrl = GetAttendanceUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(prevDashbrd.NoOfWorkDaysWorked, false, true),
                    PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(
                            currDashbrd.NoOfWorkDaysWorked - prevDashbrd.NoOfWorkDaysWorked, true, true)
                        : null,
                    TrendOk = (currDashbrd.NoOfWorkDaysWorked - prevDashbrd.NoOfWorkDaysWorked) >= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("attendance.absentWorkdays")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfWorkDaysNotWorked, false, true),
                    CurrentUrl = GetAttendanceUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(prevDashbrd.NoOfWorkDaysNotWorked, false, true),
                    PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(currDashbrd.NoOfWorkDaysNotWorked - prevDashbrd.NoOfWorkDaysNotWorked, true, true)
                        : null,
                    TrendOk = (currDashbrd.NoOfWorkDaysNotWorked - prevDashbrd.NoOfWorkDaysNotWorked) <= 0
                }]
        };

        return model;
    }

    /// <summary>
    /// The total work hours row is always shown. Overtime and expected hours are added only when
    /// expected work hours are enabled, and the Order values place them as overtime %, total
    /// overtime, total hours, expected hours.
    /// </summary>
    private MailTemplateTableViewModel GetWorktimeDetailsTable(MailPeriod mailPeriod,
        DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
    {
        // The display time span format is read once and used for every duration in this table.
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        var serverDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
        var timeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
        var rows = new List<MailTemplateTableRowViewModel>
        {
            new MailTemplateTableRowViewModel
            {
                // Total work time is shown unsigned in each period, while its trend uses the
                // signed form of the same duration format.
                Title = _translation.Mapper.GetValueOrDefault("emailMessage.totalWorkHours")!,
                Current = currDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(currDashbrd.ActualWorkTime, serverDecimalSeparator, timeSpanFormat),
                CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, serverUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(prevDashbrd.ActualWorkTime, serverDecimalSeparator, timeSpanFormat),
                PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, serverUrl),
                Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                    ? FormatDuration(
                        currDashbrd.ActualWorkTime - prevDashbrd.ActualWorkTime,
                        serverDecimalSeparator,
                        timeSpanFormat,
                        true,
                        false)
                    : null,
                TrendOk = (currDashbrd.ActualWorkTime - prevDashbrd.ActualWorkTime) >= 0,
                Order = 2
            }
        };

        // Read again here rather than passed in; BuildAsync and the alerts method check the same
        // setting.
        if (_appSettingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
        {
            // Overtime durations and their trend are formatted with a sign, while expected hours
            // are unsigned and only their trend carries one. At exactly 100% of expected hours,
            // the overtime percentage prints as "0,0%" with no sign.
            rows.AddRange(new[]
            {
                new MailTemplateTableRowViewModel
                {
                    // Overtime is shown as the percentage above expected. For example, 112.5% of
                    // expected hours worked appears as "+12,5%", and 90% as "-10,0%". The trend is
                    // the plain difference of the two PercentHoursWorked values.
                    Title = _translation.Mapper.GetValueOrDefault("overtime.title") + " %",
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDouble(currDashbrd.PercentHoursWorked - 100, serverDecimalSeparator, true, "%"),
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDouble(prevDashbrd.PercentHoursWorked - 100, serverDecimalSeparator, true, "%"),
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDouble(
                            currDashbrd.PercentHoursWorked - prevDashbrd.PercentHoursWorked,
                            serverDecimalSeparator,
                            true,
                            "%")
                        : null,
                    TrendOk = (currDashbrd.PercentHoursWorked - prevDashbrd.PercentHoursWorked) >= 0d,
                    Order = 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("overtime.totalOvertime")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(currDashbrd.Overtime, serverDecimalSeparator, timeSpanFormat, true, false),
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(prevDashbrd.Overtime, serverDecimalSeparator, timeSpanFormat, true, false),
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDuration(
                            currDashbrd.Overtime - prevDashbrd.Overtime,
                            serverDecimalSeparator,
                            timeSpanFormat,
                            true,
                            false)
                        : null,
                    TrendOk = (currDashbrd.Overtime - prevDashbrd.Overtime) >= 0,
                    Order = 1
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("emailMessage.expectedWorkHours")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            currDashbrd.RequiredWorkTime,
                            serverDecimalSeparator,
                            timeSpanFormat,
                            false,
                            false),
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            prevDashbrd.RequiredWorkTime,
                            serverDecimalSeparator,
                            timeSpanFormat,
                            false,
                            false),
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDuration(
                            currDashbrd.RequiredWorkTime - prevDashbrd.RequiredWorkTime,
                            serverDecimalSeparator,
                            timeSpanFormat,
                            true,
                            false)
                        : null,
                    TrendOk = (currDashbrd.RequiredWorkTime - prevDashbrd.RequiredWorkTime) >= 0,
                    Order = 3
                }
            });
        }

        // Rows are sorted by their Order values; when expected work hours are disabled, only the
        // total hours row remains.
        var model = new MailTemplateTableViewModel
        {
            Title = _translation.Mapper.GetValueOrDefault("dashboard.worktime")!,
            TitleUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
            Period = GetPeriodName(mailPeriod),
            Rows = rows.OrderBy(x => x.Order).ToArray(),
            Order = 2
        };

        return model;
    }

    /// <summary>
    /// Alert rows are added only for the settings that are enabled, so this table may have one, two
    /// or three rows. Per-user counts and breakdowns appear only when there are multiple users.
    /// </summary>
    private MailTemplateTableViewModel GetWorktimeAlertsTable(MailPeriod mailPeriod,
        DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd, bool multipleUsers)
    {
        // Rows are appended in a fixed order, worked less than expected first and then late
        // arrival and early leave, and are not re-sorted.
        var rows = new List<MailTemplateTableRowViewModel>();
        var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
        var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        var serverDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
        // Only the H24 setting selects 24-hour times; any other hour format value gives the
        // 12-hour form.
        var hour24 = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
        if (expectedWorkHoursSettings.Enabled)
        {
            // The subtitle shows the expected daily hours only when custom work time can be
            // updated or none is configured. The label is upper-cased with the current culture,
            // and the long cast truncates any fraction of a second. The current cell joins a
            // full-word day count with a bracketed user count, for example "3 days (2 users)".
            rows.Add(new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("overview.worktimeLessThanExpected")!,
                Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                    ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper()
                      + ": " + FormatDuration(
                          (long)expectedWorkHoursSettings.Hours.ExpectedWorkHoursToSeconds(),
                          serverDecimalSeparator,
                          _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat())
                    : null,
                Current = currDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(currDashbrd.NoOfWorkedLessThanRequiredTimeDays, false, false)
                      + (multipleUsers
                          ? " (" + FormatUser(currDashbrd.NoOfWorkedLessThanRequiredTimeUsers) + ")"
                          : ""),
                CurrentSubInfo = multipleUsers
                    ? FormatUserNoOfDays(currDashbrd.WorkedLessThanRequiredTimeDaysByUsers)
                    : null,
                CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(prevDashbrd.NoOfWorkedLessThanRequiredTimeDays, false, false)
                      + (multipleUsers
                          ? " (" + FormatUser(prevDashbrd.NoOfWorkedLessThanRequiredTimeUsers) + ")"
                          : ""),
                PreviousSubInfo = multipleUsers
                    ? FormatUserNoOfDays(prevDashbrd.WorkedLessThanRequiredTimeDaysByUsers)
                    : null,
                PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                Trend =
                    currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(
                            currDashbrd.NoOfWorkedLessThanRequiredTimeDays -
                            prevDashbrd.NoOfWorkedLessThanRequiredTimeDays, true, true)
                        : null,
                TrendOk = (currDashbrd.NoOfWorkedLessThanRequiredTimeDays -
                           prevDashbrd.NoOfWorkedLessThanRequiredTimeDays) <= 0,
                AlignVertical = true
            });
        }

        if (requiredPresenceSettings.Enabled)
        {
            rows.AddRange(new[]
            {
                new MailTemplateTableRowViewModel
                {
                    // The expected start shown here is the raw StartTimeOfDay in seconds, without
                    // the day start shift that GetDashboardViewModelAsync applies when computing
                    // the figures. A null attendance percentage blanks the cell, but the per-user
                    // sub-info is still built when there are multiple users.
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.lateArrival")!,
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper()
                          + ": " + FormatTime((long)requiredPresenceSettings.StartTimeOfDay.TotalSeconds, hour24)
                        : null,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfLateArrivalDays, false, false)
                          + (multipleUsers ? " (" + FormatUser(currDashbrd.NoOfLateArrivalUsers) + ")" : ""),
                    CurrentSubInfo = multipleUsers
                        ? FormatUserNoOfDays(currDashbrd.LateArrivalDaysByUsers)
                        : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(prevDashbrd.NoOfLateArrivalDays, false, false)
                          + (multipleUsers ? " (" + FormatUser(prevDashbrd.NoOfLateArrivalUsers) + ")" : ""),
                    PreviousSubInfo = multipleUsers
                        ? FormatUserNoOfDays(prevDashbrd.LateArrivalDaysByUsers)
                        : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(
                            currDashbrd.NoOfLateArrivalDays - prevDashbrd.NoOfLateArrivalDays, true, true)
                        : null,
                    TrendOk = (currDashbrd.NoOfLateArrivalDays - prevDashbrd.NoOfLateArrivalDays) <= 0,
                    AlignVertical = true
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.earlyLeave")!,
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper()
                          + ": " + FormatTime((long)requiredPresenceSettings.EndTimeOfDay.TotalSeconds, hour24)
                        : null,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfEarlyLeaveDays, false, false)
                          + (multipleUsers ? " (" + FormatUser(currDashbrd.NoOfEarlyLeaveUsers) + ")" : ""),
                    CurrentSubInfo = multipleUsers
                        ? FormatUserNoOfDays(currDashbrd.EarlyLeaveDaysByUsers)
                        : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(prevDashbrd.NoOfEarlyLeaveDays, false, false)
                          + (multipleUsers ? " (" + FormatUser(prevDashbrd.NoOfEarlyLeaveUsers) + ")" : ""),
                    PreviousSubInfo = multipleUsers
                        ? FormatUserNoOfDays(prevDashbrd.EarlyLeaveDaysByUsers)
                        : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, serverUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(
                            currDashbrd.NoOfEarlyLeaveDays - prevDashbrd.NoOfEarlyLeaveDays, true, true)
                        : null,
                    TrendOk = (currDashbrd.NoOfEarlyLeaveDays - prevDashbrd.NoOfEarlyLeaveDays) <= 0,
                    AlignVertical = true
                }
            });
        }

        // The rows can be empty only if neither setting is enabled, and BuildAsync checks for that
        // before calling this method.
        var model = new MailTemplateTableViewModel
        {
            Title = _translation.Mapper.GetValueOrDefault("alerts.workTimeAlerts")!,
            TitleUrl = GetDashboardUrl(mailPeriod.Current, _appSettingsSnapshot.GetActualServerUrl()),
            Period = GetPeriodName(mailPeriod),
            Rows = rows.ToArray(),
            Order = 3
        };

        return model;
    }

    /// <summary>
    /// Average start, end and duration rows are not blanked by PercentWorkdaysWorked; they rely
    /// only on their own null values. The active, away and interruption rows are also blanked when
    /// there is no attendance percentage.
    /// </summary>
    private MailTemplateTableViewModel GetAverageWorkdayTable(MailPeriod mailPeriod,
        DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
    {
        // The decimal separator and the time span format apply to every duration and count row;
        // the hour format applies only to the start and end times.
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        var hour24 = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
        var serverDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
        var serverTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
        // Six rows in a fixed order. A rise counts as good for average end, duration and active
        // time, and a fall counts as good for start, away and interruptions. When either side is
        // null, the lifted subtraction gives null and TrendOk is false.
        var model = new MailTemplateTableViewModel
        {
            Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime")!,
            TitleUrl = GetDashboardUrl(mailPeriod.Current, serverUrl),
            Period = GetPeriodName(mailPeriod),
            Order = 4,
            Rows = new[]
            {
                new MailTemplateTableRowViewModel
                {
                    // Start and end are shown as times of day, but their trend is a signed
                    // duration with the non-decimal format forced. For example, an average start
                    // of 30600 now against 29700 before gives a trend of +900 seconds, which is
                    // flagged not OK because a later start counts as worse. The long cast
                    // truncates any fractional seconds of the difference.
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.avgStartTime")!,
                    Current = FormatTime(currDashbrd.AvgStartTime == null ? null : (long?)currDashbrd.AvgStartTime, hour24),
                    CurrentUrl = GetStartEndUrl(mailPeriod.Current, serverUrl),
                    Previous = FormatTime(prevDashbrd.AvgStartTime == null ? null : (long?)prevDashbrd.AvgStartTime, hour24),
                    PreviousUrl = GetStartEndUrl(mailPeriod.Previous, serverUrl),
                    Trend = FormatDuration(
                        currDashbrd.AvgStartTime == null || prevDashbrd.AvgStartTime == null ? null : (long)(currDashbrd.AvgStartTime.Value - prevDashbrd.AvgStartTime.Value),
                        serverDecimalSeparator,
                        serverTimeSpanFormat,
                        true,
                        true),
                    TrendOk = currDashbrd.AvgStartTime - prevDashbrd.AvgStartTime <= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.avgEndTime")!,
                    Current = FormatTime(currDashbrd.AvgEndTime == null ? null : (long?)currDashbrd.AvgEndTime, hour24),
                    CurrentUrl = GetStartEndUrl(mailPeriod.Current, serverUrl),
                    Previous = FormatTime(prevDashbrd.AvgEndTime == null ? null : (long?)prevDashbrd.AvgEndTime, hour24),
                    PreviousUrl = GetStartEndUrl(mailPeriod.Previous, serverUrl),
                    Trend = FormatDuration(
                        currDashbrd.AvgEndTime == null || prevDashbrd.AvgEndTime == null ? null : (long)(currDashbrd.AvgEndTime.Value - prevDashbrd.AvgEndTime.Value),
                        serverDecimalSeparator,
                        serverTimeSpanFormat,
                        true,
                        true),
                    TrendOk = currDashbrd.AvgEndTime - prevDashbrd.AvgEndTime >= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime")!,
                    Current = FormatDuration(
                        currDashbrd.AvgDuration == null ? null : (long?)currDashbrd.AvgDuration,
                        serverDecimalSeparator,
                        serverTimeSpanFormat,
                        false,
                        true),
                    CurrentUrl = GetStartEndUrl(mailPeriod.Current, serverUrl),
                    Previous = FormatDuration(
                        prevDashbrd.AvgDuration == null ? null : (long?)prevDashbrd.AvgDuration,
                        serverDecimalSeparator,
                        serverTimeSpanFormat,
                        false,
                        true),
                    PreviousUrl = GetStartEndUrl(mailPeriod.Previous, serverUrl),
                    Trend = FormatDuration(
                        currDashbrd.AvgDuration == null || prevDashbrd.AvgDuration == null
                            ? null
                            : (long)(currDashbrd.AvgDuration.Value - prevDashbrd.AvgDuration.Value),
                        serverDecimalSeparator,
                        serverTimeSpanFormat,
                        true,
                        true),
                    TrendOk = currDashbrd.AvgDuration - prevDashbrd.AvgDuration >= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("usage.avgActive")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            currDashbrd.AvgActive == null ? null : (long?)currDashbrd.AvgActive,
                            serverDecimalSeparator,
                            serverTimeSpanFormat,
                            false,
                            true),
                    CurrentUrl = GetUsageUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            prevDashbrd.AvgActive == null ? null : (long?)prevDashbrd.AvgActive,
                            serverDecimalSeparator,
                            serverTimeSpanFormat,
                            false,
                            true),
                    PreviousUrl = GetUsageUrl(mailPeriod.Previous, serverUrl),
                    Trend =
                        currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                            ? FormatDuration(
                                currDashbrd.AvgActive == null || prevDashbrd.AvgActive == null
                                    ? null
                                    : (long)(currDashbrd.AvgActive.Value - prevDashbrd.AvgActive.Value),
                                serverDecimalSeparator,
                                serverTimeSpanFormat,
                                true,
                                true)
                            : null,
                    TrendOk = currDashbrd.AvgActive - prevDashbrd.AvgActive >= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("usage.avgAway")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            currDashbrd.AvgAway == null ? null : (long?)currDashbrd.AvgAway,
                            serverDecimalSeparator,
                            serverTimeSpanFormat,
                            false,
                            true),
                    CurrentUrl = GetUsageUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDuration(
                            prevDashbrd.AvgAway == null ? null : (long?)prevDashbrd.AvgAway,
                            serverDecimalSeparator,
                            serverTimeSpanFormat,
                            false,
                            true),
                    PreviousUrl = GetUsageUrl(mailPeriod.Previous, serverUrl),
                    Trend =
                        currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                            ? FormatDuration(
                                currDashbrd.AvgAway == null || prevDashbrd.AvgAway == null
                                    ? null
                                    : (long)(currDashbrd.AvgAway.Value - prevDashbrd.AvgAway.Value),
                                serverDecimalSeparator,
                                serverTimeSpanFormat,
                                true,
                                true)
                            : null,
                    TrendOk = currDashbrd.AvgAway - prevDashbrd.AvgAway <= 0
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("usage.avgInterruptions")!,
                    Current = currDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDouble(currDashbrd.AvgNoOfInteruptions, serverDecimalSeparator),
                    CurrentUrl = GetUsageUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDouble(prevDashbrd.AvgNoOfInteruptions, serverDecimalSeparator),
                    PreviousUrl = GetUsageUrl(mailPeriod.Previous, serverUrl),
                    Trend =
                        currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                            ? FormatDouble(
                                currDashbrd.AvgNoOfInteruptions - prevDashbrd.AvgNoOfInteruptions,
                                serverDecimalSeparator,
                                true)
                            : null,
                    TrendOk = currDashbrd.AvgNoOfInteruptions - prevDashbrd.AvgNoOfInteruptions <= 0
                }
            }
        };
        return model;
    }

    /// <summary>
    /// Names and values only: TrendEnabled is false because comparing different people between
    /// periods is not a trend. Each sub-info array always has one element, which may be null when
    /// nobody qualifies.
    /// </summary>
    private MailTemplateTableViewModel GetTopAchieversTable(MailPeriod mailPeriod,
        DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
    {
        var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
        // hour24 affects only the earliest and latest rows; the two duration rows use the
        // separator and the time span format.
        var hour24 = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
        var serverDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
        var serverTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();

        // Four rows, each naming one person per period with a single value beneath: most time on
        // the job, least time away, earliest start and latest end. None of the rows sets Trend or
        // TrendOk.
        var model = new MailTemplateTableViewModel
        {
            TrendEnabled = false,
            Title = _translation.Mapper.GetValueOrDefault("dashboard.topAchivers")!,
            TitleUrl = GetDashboardUrl(mailPeriod.Current, serverUrl),
            Period = GetPeriodName(mailPeriod),
            Order = 5,
            Rows = new[]
            {
                new MailTemplateTableRowViewModel
                {
                    // The ?. on the holder lets a missing person give a null name and a null
                    // formatted value, instead of throwing.
                    Title = _translation.Mapper.GetValueOrDefault("dashboard.mostOnTheJob")!,
                    Current = currDashbrd.MostOnTheJob?.Name,
                    CurrentSubInfo = new[]{FormatDuration(currDashbrd.MostOnTheJob?.Value, serverDecimalSeparator, serverTimeSpanFormat)},
                    CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.MostOnTheJob?.Name,
                    PreviousSubInfo = new[]{FormatDuration(prevDashbrd.MostOnTheJob?.Value, serverDecimalSeparator, serverTimeSpanFormat)},
                    PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, serverUrl),
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("dashboard.leastIdle")!,
                    Current = currDashbrd.LeastAway?.Name,
                    CurrentSubInfo = new[]{FormatDuration(currDashbrd.LeastAway?.Value, serverDecimalSeparator, serverTimeSpanFormat)},
                    CurrentUrl = GetUsageUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.LeastAway?.Name,
                    PreviousSubInfo = new[]{FormatDuration(prevDashbrd.LeastAway?.Value, serverDecimalSeparator, serverTimeSpanFormat)},
                    PreviousUrl = GetUsageUrl(mailPeriod.Previous, serverUrl),
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("dashboard.earliestPerson")!,
                    Current = currDashbrd.EarliestPerson?.Name,
                    CurrentSubInfo = new[]{ FormatTime(currDashbrd.EarliestPerson?.Value, hour24)},
                    CurrentUrl = GetStartEndUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.EarliestPerson?.Name,
                    PreviousSubInfo = new[]{ FormatTime(prevDashbrd.EarliestPerson?.Value, hour24)},
                    PreviousUrl = GetStartEndUrl(mailPeriod.Previous, serverUrl),
                },
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("dashboard.latestToGoHome")!,
                    Current = currDashbrd.LatestToGoHome?.Name,
                    CurrentSubInfo = new[]{FormatTime(currDashbrd.LatestToGoHome?.Value, hour24)},
                    CurrentUrl = GetStartEndUrl(mailPeriod.Current, serverUrl),
                    Previous = prevDashbrd.LatestToGoHome?.Name,
                    PreviousSubInfo = new[]{FormatTime(prevDashbrd.LatestToGoHome?.Value, hour24)},
                    PreviousUrl = GetStartEndUrl(mailPeriod.Previous, serverUrl),
                }
            }
        };

        return model;
    }
}
