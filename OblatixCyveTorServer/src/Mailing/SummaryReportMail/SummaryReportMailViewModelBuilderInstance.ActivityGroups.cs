/*
 * Turns two dashboard computations, one for the current mail period and one for the period before
 * it, into the view model of a summary email: comparison tables, top groups and top tags.
 * BuildAsync drives everything. Each Get...Table method takes both dashboards and fills rows with
 * a current value, a previous value and a signed trend. The Format... helpers turn numbers into
 * text and give null for missing data. All formatting options and work-time rules come from the
 * one settings snapshot the instance holds, every link is built by GetUrl, and a period whose
 * PercentWorkdaysWorked is null shows null in most rows.
 */
using System.Globalization;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Reporting.ReportQueries;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Dashboard;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail
{
    /// <summary>
    /// Builds one summary email for a single report period and an optional team. Each call to
    /// BuildAsync compares the current period with the one before it, and the instance keeps no
    /// state between calls.
    /// </summary>
    public class SummaryReportMailViewModelBuilderInstance
    {
        /// <summary>
        /// Supplies the combined application and website list for the groups section.
        /// </summary>
        private readonly TopGroupsReportService _topGroupsReportService;
        /// <summary>
        /// Builds the shared report query that the tag report in GetTopTagsAsync runs with.
        /// </summary>
        private readonly AnalyticsService _analyticsService;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly TeamDatabase _teamDatabase;
        private readonly TagReports _tagReports;
        /// <summary>
        /// BuildAsync and every helper read their settings from this one snapshot, so the current
        /// and previous columns share formats and work-time rules.
        /// </summary>
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly Translation _translation;
        /// <summary>
        /// Drives the ranges MailPeriod builds, the period words in every table, the date style of
        /// the subject and the tag total grouping.
        /// </summary>
        private readonly MailReportPeriod _reportPeriod;
        /// <summary>
        /// Null and 0 both mean no team in the links, subject, subtitle and dashboard filter. The
        /// top groups and tag queries receive it unchanged, and multitenant dashboards ignore it.
        /// </summary>
        private readonly int? _teamId;
        /// <summary>
        /// Reads the per-user day summaries that both dashboards are computed from.
        /// </summary>
        private readonly DayWorkSummaryReader _dayWorkSummaryReader;
        private readonly IUserDatabase _userDatabase;
        private readonly IMultitenancySettings _multitenancySettings;
        /// <summary>
        /// Used only when multitenancy is on, and then its tenant must carry a UserId or the
        /// dashboard step throws.
        /// </summary>
        private readonly ITenantAccessor _tenantAccessor;
        /// <summary>
        /// Turns the team or per-user filters into the row predicate of the non-multitenant
        /// dashboard query.
        /// </summary>
        private readonly TimelineFilterFuncFactory _timelineFilterFactory;

        /// <summary>
        /// Link dates use this fixed pattern whatever the display settings are. The '-' in it is a
        /// literal, so no culture separator is substituted.
        /// </summary>
        private readonly string _dateFormat;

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
            TimelineFilterFuncFactory timelineFilterFactory
        )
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
        /// Computes the current dashboard and then the previous one, one after the other, and
        /// builds every table from that pair without further queries. Only the subject, subtitle
        /// and group lists read data again. The model is returned, not sent, and forceCurrentPeriod
        /// reaches MailPeriod only.
        /// </summary>
        public async Task<SummaryReportMailViewModel> BuildAsync(DateOnly currentDate, bool forceCurrentPeriod, CancellationToken cancellationToken = default)
        {
            // Create blocks while the work-free dates are read. Both dashboards share this
            // RangeService and so the same dates.
            var rangeService = _rangeServiceProvider.Create();

            // Both ranges are fixed here from the report period, the date, the configured first
            // day of week and forceCurrentPeriod. Later steps only read mailPeriod.Current and
            // mailPeriod.Previous.
            var mailPeriod = new MailPeriod(_reportPeriod, currentDate, _appSettingsSnapshot.GetGeneralFirstDayOfWeek(), forceCurrentPeriod);
            // Both dashboards get the same currentDate, team and RangeService, so they differ only
            // in range. If the current one throws, the previous one is never read.
            var currDashbrd = await GetDashboardViewModelAsync(mailPeriod.Current, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);
            var prevDashbrd = await GetDashboardViewModelAsync(mailPeriod.Previous, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);

            // The top achievers table and the per-user breakdowns only mean something when more
            // than one user is involved. If either period had more than one user, both periods
            // show them.
            var multipleUsers = currDashbrd.NoOfAllUsers > 1 || prevDashbrd.NoOfAllUsers > 1;
            
            // Fetched once for the dashboard and group links. The table builders read the same
            // value again from the snapshot.
            var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
            
            // Title and Subject hold the same text, each from its own GetSubjectAsync call. The
            // three day counts describe the current period only.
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

            // Team id 0 is treated as "no team" here and in the URL and subject code. The subtitle
            // lookup ignores the caller's cancellation token.
            if (_teamId is not null and not 0)
            {
                model.Subtitle = await GetSubtitleAsync(_teamId.Value, CancellationToken.None).ConfigureAwait(false);
            }
            
            // These three tables are always present, but their content still varies. For example,
            // the worktime table gains three rows when expected work hours are enabled.
            List<MailTemplateTableViewModel> mailTemplateTables =
                [
                    GetAttendanceDetailsTable(mailPeriod, currDashbrd, prevDashbrd),
                    GetWorktimeDetailsTable(mailPeriod, currDashbrd, prevDashbrd),
                    GetAverageWorkdayTable(mailPeriod, currDashbrd, prevDashbrd),
                ];

            if (multipleUsers)
            {
                mailTemplateTables.Add(GetTopAchieversTable(mailPeriod, currDashbrd, prevDashbrd));
            }

            // The alerts table is added only when at least one alert source is enabled. Without
            // this check the email would show an empty table. GetWorktimeAlertsTable checks each
            // setting again to decide which rows it adds.
            if (_appSettingsSnapshot.GetWorkTimeRequiredPresence().Enabled || _appSettingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
            {
                // multipleUsers is passed on so that the alert rows add user counts and per-user
                // lists only when more than one user is involved.
                mailTemplateTables.Add(GetWorktimeAlertsTable(mailPeriod, currDashbrd, prevDashbrd, multipleUsers));
            }

            // Tables are sorted by their Order value (attendance 1, worktime 2, alerts 3, average
            // 4, achievers 5), so the order in which they are added above does not matter.
            model.Tables = mailTemplateTables
                .OrderBy(a => a.Order)
                .ToArray();

            // Both group entries are always present, even when one of their item lists is empty.
            model.Groups = new[]
            {
                new MailTemplateGroupViewModel
                {
                    // Applications and websites are ranked together over the current period, with
                    // at most 10 items and the team id passed as it stands.
                    Url = GetApplicationsUrl(mailPeriod.Current, serverUrl),
                    Name = _translation.Mapper.GetValueOrDefault("groups.tracked.title"),
                    Items = await GetTopGroupsAsync(
                            [ReportGroupType.ActivityApps, ReportGroupType.ActivityWebsites],
                            mailPeriod.Current.Start, mailPeriod.Current.End,
                            10,
                            cancellationToken).ConfigureAwait(false)
                },
                new MailTemplateGroupViewModel
                {
                    Url = GetTagsUrl(mailPeriod.Current, serverUrl),
                    Name = _translation.Mapper.GetValueOrDefault("CyveTor/Tags"),
                    Items = await GetTopTagsAsync(mailPeriod.Current, cancellationToken).ConfigureAwait(false)
                }
            };

            return model;
        }

        /// <summary>
        /// Formats a value with one decimal place, using the configured separator. With the sign
        /// flag set, positive values get a leading '+'. Negative values already carry '-', and zero
        /// stays unsigned. For example, 12.345 with "," and suffix "%" gives "12,3%", and as a
        /// trend 2.0 gives "+2,0%". A null value gives null, which is how missing data reaches the
        /// template.
        /// </summary>
        private string FormatDouble(double? value, string decimalSeparator, bool displaySign = false, string unit = null)
        {
            if (!value.HasValue)
            {
                return null;
            }

            // Only the decimal separator differs from the invariant defaults. The "0.0" pattern
            // rounds to one place and uses no grouping, so 1234.56 with "," gives "1234,6".
            var numberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator };
            var formatDouble = value.Value.ToString("0.0", numberFormatInfo);
            // The sign test uses the unrounded value, so 0.01 prints as "0,0" and then becomes
            // "+0,0".
            if (displaySign && value.Value > 0)
            {
                formatDouble = $"+{formatDouble}";
            }

            if (!string.IsNullOrEmpty(unit))
            {
                formatDouble += unit;
            }

            return formatDouble;
        }

        /// <summary>
        /// Null gives null, so a trend built from a null nullable average leaves its cell empty.
        /// Otherwise the seconds go through TimeSpanSeconds with the unit "h" and the given
        /// separator and format, with displaySign and forceNonDecimalFormat passed through. The two
        /// remaining options are fixed for every caller.
        /// </summary>
        private string FormatDuration(long? valueInSeconds, string decimalSeparator, TimeSpanFormat format, bool displaySign = false, bool forceNonDecimalFormat = false)
        {
            if (!valueInSeconds.HasValue)
            {
                return null;
            }

            return new TimeSpanSeconds(valueInSeconds.Value).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, format, "h", displaySign, forceNonDecimalFormat, false, true));
        }

        /// <summary>
        /// Formats seconds after the day start as a clock time. In 24-hour format, 30600 gives
        /// "08:30". Otherwise it uses invariant AM/PM, so 30600 gives "8:30 AM". Values of 24 hours
        /// or more wrap around in both formats.
        /// </summary>
        private string FormatTime(long? valueInSeconds, bool hourFormat24)
        {
            if (!valueInSeconds.HasValue)
            {
                return null;
            }

            // The 12-hour branch needs a non-negative value, because DateTime rejects negative
            // ticks.
            var timeSpan = TimeSpan.FromSeconds(valueInSeconds.Value);
            // The span is placed on the first day of year 1 only to format its clock part. Both
            // patterns drop seconds, so 30659 still gives "08:30", and 'h' leaves out the leading
            // zero that 'hh' keeps.
            return hourFormat24 ? timeSpan.ToString(@"hh\:mm") : new DateTime(timeSpan.Ticks).ToString("h:mm tt", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Lists up to five users with the most days, highest first. Everyone else goes into one
        /// "others" line with their combined day count. For example, seven users give five named
        /// lines plus "2 &lt;others&gt; (Nd)".
        /// </summary>
        private string[] FormatUserNoOfDays(UserNoOfDays[] userNoOfDays)
        {
            var noOfUsers = 5;
            // OrderByDescending is stable, so users with equal counts keep their input order, and
            // that order decides who falls into the others line.
            var array = userNoOfDays.OrderByDescending(g => g.NoOfDays).ToArray();
            // Each named line uses the short unsigned form, for example "Name (3d)".
            var list = array.Take(noOfUsers).Select(i => $"{i.Name} ({FormatDays(i.NoOfDays, false, true)})").ToList();
            // Exactly five users give no others line. Seven users with 5, 4, 4, 3, 2, 1 and 1 days
            // give five lines plus "2 <others> (2d)". An empty array gives an empty result.
            if (userNoOfDays.Length > noOfUsers)
            {
                list.Add(
                    $"{array.Skip(noOfUsers).Count()} {_translation.Mapper.GetValueOrDefault("emailMessage.otherUsers")} ({FormatDays(array.Skip(noOfUsers).Sum(r => r.NoOfDays), false, true)})");
            }

            return list.ToArray();
        }

        /// <summary>
        /// All report links share groupBy=2 and the inclusive from/to dates in yyyy-MM-dd. Any
        /// trailing slash on the server URL is trimmed so the path has exactly one separator.
        /// teamId is appended only for a real team, not for null or 0.
        /// </summary>
        private string GetUrl(string url, Interval<DateOnly> range, string serverUrl) =>
            $"{serverUrl.TrimEnd('/')}/private{url}?groupBy=2&from={range.Start.ToString(_dateFormat)}&to={range.End.ToString(_dateFormat)}{(_teamId is null or 0 ? "" : $"&teamId={_teamId}")}";

        /// <summary>
        /// These helpers only choose the path under /private. Rows pass mailPeriod.Current or
        /// mailPeriod.Previous, so the current and previous cells link to their own ranges. Table
        /// titles and the groups section use the current range only.
        /// </summary>
        private string GetAttendanceUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/attendance", range, serverUrl);

        private string GetOvertimeUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/overtime", range, serverUrl);

        private string GetStartEndUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/startEnd", range, serverUrl);

        private string GetDashboardUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/dashboard", range, serverUrl);

        private string GetUsageUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/usage", range, serverUrl);

        private string GetApplicationsUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/groups/applications", range, serverUrl);
        
        private string GetTagsUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/drill-down-tags", range, serverUrl);

        private string GetTotalHoursUrl(Interval<DateOnly> range, string serverUrl) =>
            GetUrl("/analytics/totalHours", range, serverUrl);

        /// <summary>
        /// A null count gives null. The plural form is used for every absolute value other than 1,
        /// so 0 and -3 are plural. The short form always uses "d". In signed mode only positive
        /// values get '+', so 2 becomes "+2d" and -1 stays "-1d".
        /// </summary>
        private string FormatDays(int? number, bool displaySign = false, bool useAbbreviation = false)
        {
            // The long form puts a space before the translated word, so 3 gives "3 <days>" and 1
            // gives "1 <day>". The short form attaches "d" directly.
            var array = useAbbreviation
                ? new string[] { "d", "d" }
                : [$" {_translation.Mapper.GetValueOrDefault("day")}", $" {_translation.Mapper.GetValueOrDefault("days")}"];
            if (!number.HasValue)
            {
                return null;
            }

            var text = Math.Abs(number.Value) != 1 ? $"{number}{array[1]}" : $"{number}{array[0]}";
            if (displaySign && number.Value > 0)
            {
                text = "+" + text;
            }

            return text;
        }

        /// <summary>
        /// Only exactly 1 takes the singular word, while 0 and negatives take the plural. Null
        /// gives null, which the alert rows print as " ()" inside their brackets.
        /// </summary>
        private string FormatUser(int? number)
        {
            if (!number.HasValue)
            {
                return null;
            }

            if (number == 1)
            {
                return "1 " + _translation.Mapper.GetValueOrDefault("userLowercase");
            }

            return number + " " + _translation.Mapper.GetValueOrDefault("usersLowercase");
        }

        /// <summary>
        /// Each table calls this again, so each gets its own object with the same translated words.
        /// Daily uses the today and yesterday keys, and the other periods use "this" and "previous"
        /// keys for week, month or year.
        /// </summary>
        private MailTemplatePeriodText GetPeriodName(MailPeriod period)
        {
            MailTemplatePeriodText result;
            switch (period.ReportPeriod)
            {
                case MailReportPeriod.Daily:
                    result = new MailTemplatePeriodText
                    {
                        InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.onThisDay"),
                        ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.today"),
                        PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.yesterday")
                    };
                    break;
                case MailReportPeriod.Annual:
                    result = new MailTemplatePeriodText
                    {
                        InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisYear"),
                        ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisYear"),
                        PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousYear")
                    };
                    break;
                case MailReportPeriod.Monthly:
                    result = new MailTemplatePeriodText
                    {
                        InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisMonth"),
                        ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisMonth"),
                        PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousMonth")
                    };
                    break;
                case MailReportPeriod.Weekly:
                    result = new MailTemplatePeriodText
                    {
                        InThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.inThisWeek"),
                        ThisPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.thisWeek"),
                        PreviousPeriod = _translation.Mapper.GetValueOrDefault("emailMessage.previousWeek")
                    };
                    break;
                // Unknown periods get a fixed untranslated label instead of throwing.
                default:
                    result = new MailTemplatePeriodText
                    {
                        InThisPeriod = "Period",
                        ThisPeriod = "Period",
                        PreviousPeriod = "Period"
                    };
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds "&lt;team label&gt;: &lt;team name&gt;" with a fresh team lookup.
        /// </summary>
        private async Task<string> GetSubtitleAsync(int teamId, CancellationToken cancellationToken)
        {
            var value = await GetTeamNameAsync(teamId, cancellationToken).ConfigureAwait(false);
            var text = _translation.Mapper.GetValueOrDefault("links.team") + ": " + value;
            return text;
        }

        private async Task<string> GetTeamNameAsync(int teamId, CancellationToken cancellationToken)
        {
            // The result is used directly, so the team must exist. The subject and subtitle each
            // do their own lookup.
            string name = (await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false)).Name;
            return name;
        }

        /// <summary>
        /// Joins the translated summary title, the current range and, for a real team, the team
        /// name, separated by " - ".
        /// </summary>
        private async Task<string> GetSubjectAsync(MailPeriod period, CancellationToken cancellationToken)
        {
            var text = _translation.Mapper.GetValueOrDefault("emailMessage.summaryTitle") + " - " + GetRange(period);
            // With no team the text is left as it is. A real team appends its name, which costs
            // one more team lookup.
            if (_teamId is null or 0)
            {
                text += "";
            }
            else
            {
                var value = await GetTeamNameAsync(_teamId.Value, cancellationToken).ConfigureAwait(false);
                text += " - " + value;
            }

            // The subject is cut to at most 512 characters, so a long team name cannot produce an
            // oversized subject.
            return text[..Math.Min(text.Length, 512)];
        }

        /// <summary>
        /// Only the current range appears in the subject, and the report period chooses the date
        /// range style.
        /// </summary>
        private string GetRange(MailPeriod period) =>
            DateRangeHelper.Format(period.ReportPeriod.ToMailingDateRangeType(),
                new Interval<DateOnly>(period.Current.Start, period.Current.End), _translation);


        /// <summary>
        /// Returns at most maxResultCount groups for the range, each converted with the configured
        /// decimal separator. _teamId is passed without the null-or-0 mapping used elsewhere, and
        /// the other positional arguments stand as written.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopGroupsAsync(
            ReportGroupType[] types,
            DateOnly from,
            DateOnly to,
            int maxResultCount,
            CancellationToken cancellationToken)
        {
            var array =
                (await _topGroupsReportService.GetReportAsync(types, _teamId, null, from, to, null, null,
                    0, maxResultCount, null, cancellationToken).ConfigureAwait(false))
                .Select(a => new MailTemplateGroupItemViewModel(a, _appSettingsSnapshot.GetDisplayDecimalSeparator())).ToArray();
            return array;
        }

        /// <summary>
        /// Loads all users, narrows the day summaries to one team, to every user or to the tenant's
        /// rows, and hands the per-user data and the work-time settings to
        /// DashboardViewModel.CreateFromResult. It runs twice per email, and the two runs differ
        /// only in range.
        /// </summary>
        private async Task<DashboardViewModel> GetDashboardViewModelAsync(
            Interval<DateOnly> range,
            int? teamId,
            RangeService rangeService,
            DateOnly currentDate,
            CancellationToken cancellationToken)
        {
            // Both work-time settings are read even when disabled. Their Enabled flags decide
            // below whether expected hours reach the dashboard.
            var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
            var dayStartShift = _appSettingsSnapshot.GetDayStartShift();
            // Every setting is read from the same snapshot, so the current and previous dashboards
            // use the same configuration.
            var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(_appSettingsSnapshot);

            // The base query groups day summaries by user over the range. Each branch below
            // replaces only its Filter through a 'with' copy.
            var allUsersQuery = DayWorkSummaryQuery.GroupByUser(range.Start, range.End, null, true);
            Dictionary<int, ServerUser> allUsersDictionary;
            if (_multitenancySettings.Enabled)
            {
                // A tenant without a UserId stops the whole email with InvalidOperationException,
                // before any users or summaries are read.
                if (_tenantAccessor.Tenant.UserId is null)
                {
                    throw new InvalidOperationException("Tenant not set");
                }

                var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(_tenantAccessor.Tenant.UserId.Value), cancellationToken).ConfigureAwait(false);
                // ToDictionary throws ArgumentException if two users share a UserId. The same
                // holds in the other branch.
                allUsersDictionary = allUsers.ToDictionary(a => a.UserId);
                // Multitenant mode ignores teamId entirely and narrows the query to rows owned by
                // the tenant's user. A tenant without a UserId has already been rejected above, so
                // the nullable comparison inside the filter never sees null.
                allUsersQuery = allUsersQuery with
                {
                    Filter = a => a.OwnerId == _tenantAccessor.Tenant.UserId
                };
            }
            else
            {
                // Without multitenancy, every user from GetAllUsersAsync is loaded, whatever the
                // team.
                var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
                allUsersDictionary = allUsers.ToDictionary(a => a.UserId);
                var allFilters = new HashSet<TimelineFilter>();
                // With no team (null or 0, as in the URL, subject and subtitle code), the filter
                // lists every user one by one.
                if (teamId is not null and not 0)
                {
                    // One filter covers the whole team, and its user and third arguments stay
                    // null.
                    allFilters.Add(new TimelineFilter(teamId.Value, null, null));
                }
                else
                {
                    allFilters.AddRange(allUsersDictionary.Keys.Select(a => new TimelineFilter(null, a, null)));
                }
                
                // The set of team or user filters becomes one predicate for the summary rows.
                var filterFunc = await _timelineFilterFactory.CreateForTimelineFiltersAsync(allFilters, false, cancellationToken).ConfigureAwait(false); 

                allUsersQuery = allUsersQuery with
                {
                    Filter = filterFunc
                };
            }
            
            // The reader returns the summaries of the filtered rows, keyed by user id.
            var results = await _dayWorkSummaryReader.GetAsync(allUsersQuery, cancellationToken).ConfigureAwait(false);

            // Every key returned by the reader must exist in allUsersDictionary, or the indexer
            // throws KeyNotFoundException. In the multitenant branch the dictionary holds only
            // that tenant's users, so the query filter on OwnerId is what keeps the two sets in
            // step.
            var reportData = results
                .ToDictionary(a => allUsersDictionary[a.Key], a => a.Value);
            // Presence start and end are converted to seconds with the day start shift applied.
            // This keeps them on the same scale as the recorded start and end times. Expected
            // hours are passed as null when that feature is off, which turns off the overtime
            // figures.
            var dashboardViewModel = DashboardViewModel.CreateFromResult(range.Start, range.End, currentDate, reportData,
                expectedWorkHoursSettings.Enabled ? expectedWorkHoursSettings.Hours : null,
                requiredPresenceSettings.StartTimeOfDay.StartTimeSpanToSecondsWithDayStartShift(dayStartShift),
                requiredPresenceSettings.EndTimeOfDay.EndTimeSpanToSecondsWithDayStartShift(dayStartShift), dayStartShift, rangeService,
                expectedPresenceByUser, false);
            return dashboardViewModel;
        }

        /// <summary>
        /// Returns at most 10 top-level tags for the range, ordered by tracked time. Each comes
        /// with its share of all tagged time and a formatted duration.
        /// </summary>
        private async Task<MailTemplateGroupItemViewModel[]> GetTopTagsAsync(Interval<DateOnly> dateRange, CancellationToken cancellationToken)
        {
            // Only Daily and Monthly are mapped explicitly. Weekly, Annual and any other period
            // fall back to weekly totals. Only the sum of the columns is used below, so this
            // choice changes how the totals are split, not the overall total.
            var totalBy = _reportPeriod switch
            {
                MailReportPeriod.Daily => TagReportTotalBy.Week,
                MailReportPeriod.Monthly => TagReportTotalBy.Month,
                _ => TagReportTotalBy.Week
            };
            // The shared query is built from the combined-tag group type and _teamId as it stands.
            var commonQuery = await _analyticsService.CreateReportQueryAsync(ReportGroupType.ActivityCombinedTags, _teamId, null, cancellationToken, false).ConfigureAwait(false);

            // The range ends are converted with ToDate for the tag query, and totalBy sets the
            // columns of TotalSeconds.
            var reportResult = await _tagReports.GetAsync(new GetTagsQuery(dateRange.Start.ToDate(), dateRange.End.ToDate(), null, null, null, totalBy, null, commonQuery), cancellationToken).ConfigureAwait(false);
            // An empty report returns here, before the total is computed.
            if (reportResult.Rows.Length == 0)
            {
                return [];
            }

            // The grand total is the sum over every row and every column of TotalSeconds, and the
            // percentages are measured against it. If that total is 0, the double division gives
            // NaN or Infinity, and Convert.ToInt32 throws OverflowException.
            var total = reportResult.TotalSeconds.Sum(a => a.Sum());
            // Rows and TotalSeconds are matched by index, so they must be the same length and in
            // the same order. The first single tag of each combination is the group key, compared
            // case-insensitively. For example, rows keyed by "Work, A" and "work, B" both add to
            // "Work", whose casing comes from the first row seen.
            var array = reportResult.Rows
                .Select((a, i) => new
                {
                    TopTag = (Oblatix.CyveTor.Shared.Tags.TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(a.Key))[0],
                    Duration = reportResult.TotalSeconds[i].Sum()
                })
                .GroupBy(a => a.TopTag, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(a => a.Sum(a => a.Duration))
                .Select(a =>
                {
                    // Worked example: a total of 7200 s and a group of 1800 s give
                    // Convert.ToInt32(25.0) = 25. Convert.ToInt32 rounds halves to even, so 12.5
                    // gives 12. The total counts every row, so the ten shown percentages can add
                    // up to less than 100.
                    long duration = a.Sum(a => a.Duration);
                    return new MailTemplateGroupItemViewModel
                    {
                        DisplayName = a.Key,
                        Percentage = Convert.ToInt32((double)duration / total * 100.0),
                        DisplayValue = FormatDuration(duration, _appSettingsSnapshot.GetDisplayDecimalSeparator(), _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat())
                    };
                })
                .Take(10)
                .ToArray();
            return array;
        }

        /// <summary>
        /// Three rows: attendance percentage, workdays worked and absent workdays. A rise in
        /// attendance or worked days counts as good, and a fall in absent days counts as good.
        /// </summary>
        private MailTemplateTableViewModel GetAttendanceDetailsTable(MailPeriod mailPeriod, DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.title"),
                TitleUrl = GetAttendanceUrl(mailPeriod.Current, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Order = 1
            };
            var array = new MailTemplateTableRowViewModel[3];
            // If either percentage is null, the difference is null, so Trend is null and TrendOk
            // is false, because a lifted comparison with null is false. For example, 80.0 against
            // 75.0 gives "80,0%", "75,0%" and trend "+5,0%" with TrendOk true.
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.userAttendance"),
                Current = FormatDouble(currDashbrd.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                CurrentUrl = GetAttendanceUrl(mailPeriod.Current, actualServerUrl),
                Previous = FormatDouble(prevDashbrd.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, actualServerUrl),
                Trend = FormatDouble(currDashbrd.PercentWorkdaysWorked - prevDashbrd.PercentWorkdaysWorked, displayDecimalSeparator, true, "%"),
                TrendOk = currDashbrd.PercentWorkdaysWorked - prevDashbrd.PercentWorkdaysWorked >= 0
            };
            // Day counts show only for a period that has a percentage. For example, 12 worked days
            // against 10 gives "12d", "10d" and trend "+2d".
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.totalWorkdays"),
                Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDays(currDashbrd.NoOfWorkDaysWorked, false, true) : null,
                CurrentUrl = GetAttendanceUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDays(prevDashbrd.NoOfWorkDaysWorked, false, true) : null,
                PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, actualServerUrl),
                Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(currDashbrd.NoOfWorkDaysWorked - prevDashbrd.NoOfWorkDaysWorked, true, true),
                TrendOk = currDashbrd.NoOfWorkDaysWorked - prevDashbrd.NoOfWorkDaysWorked >= 0
            };
            // For absent days TrendOk uses <= 0, so 1 day against 3 gives trend "-2d" with TrendOk
            // true.
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.absentWorkdays"),
                Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDays(currDashbrd.NoOfWorkDaysNotWorked, false, true) : null,
                CurrentUrl = GetAttendanceUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDays(prevDashbrd.NoOfWorkDaysNotWorked, false, true) : null,
                PreviousUrl = GetAttendanceUrl(mailPeriod.Previous, actualServerUrl),
                Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(currDashbrd.NoOfWorkDaysNotWorked - prevDashbrd.NoOfWorkDaysNotWorked, true, true),
                TrendOk = currDashbrd.NoOfWorkDaysNotWorked - prevDashbrd.NoOfWorkDaysNotWorked <= 0
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }

        /// <summary>
        /// Always has the total work hours row. With expected work hours enabled it also adds
        /// overtime percent, total overtime and expected hours. Rows then sort by their own Order
        /// (overtime percent 0, total overtime 1, total hours 2, expected hours 3), which is
        /// separate from the table's Order.
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeDetailsTable(MailPeriod mailPeriod, DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var list = new List<MailTemplateTableRowViewModel>(1)
            {
                new MailTemplateTableRowViewModel
                {
                    // This row shows actual work time. When both periods are present the trend is
                    // the signed difference, and more hours count as good.
                    Title = _translation.Mapper.GetValueOrDefault("emailMessage.totalWorkHours"),
                    Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDuration(currDashbrd.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                    CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, actualServerUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDuration(prevDashbrd.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                    PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, actualServerUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked != null && prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDuration(currDashbrd.ActualWorkTime - prevDashbrd.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true)
                        : null,
                    TrendOk = currDashbrd.ActualWorkTime - prevDashbrd.ActualWorkTime >= 0,
                    Order = 2
                }
            };
            if (_appSettingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
            {
                list.AddRange(new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        // PercentHoursWorked minus 100 gives the overtime share: 104.5 shows
                        // "+4,5%", 92.0 shows "-8,0%", and exactly 100 shows "0,0%" without a
                        // sign. The trend compares the raw percentages, which gives the same
                        // difference.
                        Title = _translation.Mapper.GetValueOrDefault("overtime.title") + " %",
                        Current = currDashbrd.PercentWorkdaysWorked == null ? null : FormatDouble(currDashbrd.PercentHoursWorked - 100.0, displayDecimalSeparator, true, "%"),
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                        Previous = prevDashbrd.PercentWorkdaysWorked == null ? null : FormatDouble(prevDashbrd.PercentHoursWorked - 100.0, displayDecimalSeparator, true, "%"),
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                        Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                            ? null
                            : FormatDouble(currDashbrd.PercentHoursWorked - prevDashbrd.PercentHoursWorked, displayDecimalSeparator, true, "%"),
                        TrendOk = currDashbrd.PercentHoursWorked - prevDashbrd.PercentHoursWorked >= 0.0,
                        Order = 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = _translation.Mapper.GetValueOrDefault("overtime.totalOvertime"),
                        Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDuration(currDashbrd.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true) : null,
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                        Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDuration(prevDashbrd.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true) : null,
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                        Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                            ? null
                            : FormatDuration(currDashbrd.Overtime - prevDashbrd.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true),
                        TrendOk = currDashbrd.Overtime - prevDashbrd.Overtime >= 0,
                        Order = 1
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = _translation.Mapper.GetValueOrDefault("emailMessage.expectedWorkHours"),
                        Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDuration(currDashbrd.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                        CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                        Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDuration(prevDashbrd.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                        PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                        Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                            ? null
                            : FormatDuration(currDashbrd.RequiredWorkTime - prevDashbrd.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true),
                        TrendOk = currDashbrd.RequiredWorkTime - prevDashbrd.RequiredWorkTime >= 0,
                        Order = 3
                    }
                });
            }

            // TitleUrl points at the overtime view even when only the total hours row exists.
            var result = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.worktime"),
                TitleUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Rows = list.OrderBy(row => row.Order).ToArray(),
                Order = 2
            };
            return result;
        }

        /// <summary>
        /// Builds up to three rows: fewer hours than expected when expected work hours are enabled,
        /// and late arrival and early leave when required presence is enabled. Fewer alert days
        /// count as good, so every TrendOk uses &lt;= 0.
        /// </summary>
        private MailTemplateTableViewModel GetWorktimeAlertsTable(MailPeriod mailPeriod, DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd, bool multipleUsers)
        {
            var list = new List<MailTemplateTableRowViewModel>();
            var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            if (expectedWorkHoursSettings.Enabled)
            {
                // The expected-value subtitle shows only when custom work times can be updated or
                // none are set; otherwise it is null. With several users, each count carries the
                // user count in brackets and the per-user breakdown goes into the sub-info, so 4
                // days and 2 users give "4 <days> (2 <users>)". A single user gets the count
                // alone.
                var mailTemplateTableRowViewModel = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("overview.worktimeLessThanExpected"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatDuration(
                            (long)WorkTimeSettingsExtensions.ExpectedWorkHoursToSeconds(expectedWorkHoursSettings.Hours), displayDecimalSeparator, _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat())
                        : null,
                    Current = currDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(currDashbrd.NoOfWorkedLessThanRequiredTimeDays) + (multipleUsers
                            ? $" ({FormatUser(currDashbrd.NoOfWorkedLessThanRequiredTimeUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(currDashbrd.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(prevDashbrd.NoOfWorkedLessThanRequiredTimeDays) + (multipleUsers
                            ? $" ({FormatUser(prevDashbrd.NoOfWorkedLessThanRequiredTimeUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(prevDashbrd.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfWorkedLessThanRequiredTimeDays - prevDashbrd.NoOfWorkedLessThanRequiredTimeDays, true, true),
                    TrendOk = currDashbrd.NoOfWorkedLessThanRequiredTimeDays - prevDashbrd.NoOfWorkedLessThanRequiredTimeDays <= 0,
                    AlignVertical = true
                };
                list.Add(mailTemplateTableRowViewModel);
            }

            if (requiredPresenceSettings.Enabled)
            {
                var array = new MailTemplateTableRowViewModel[2];
                // The presence subtitles show the configured clock time through FormatTime,
                // without the day start shift that the dashboard calculation applies.
                array[0] = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.lateArrival"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatTime((long)requiredPresenceSettings.StartTimeOfDay.TotalSeconds, displayHour24Format)
                        : null,
                    Current = currDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(currDashbrd.NoOfLateArrivalDays) + (multipleUsers
                            ? $" ({FormatUser(currDashbrd.NoOfLateArrivalUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(currDashbrd.LateArrivalDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(prevDashbrd.NoOfLateArrivalDays) + (multipleUsers
                            ? $" ({FormatUser(prevDashbrd.NoOfLateArrivalUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(prevDashbrd.LateArrivalDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(currDashbrd.NoOfLateArrivalDays - prevDashbrd.NoOfLateArrivalDays, true, true),
                    TrendOk = currDashbrd.NoOfLateArrivalDays - prevDashbrd.NoOfLateArrivalDays <= 0,
                    AlignVertical = true
                };
                // Mirrors late arrival, using the configured end time and the early-leave counts
                // and per-user lists.
                array[1] = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.earlyLeave"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatTime((long)requiredPresenceSettings.EndTimeOfDay.TotalSeconds, displayHour24Format)
                        : null,
                    Current = currDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(currDashbrd.NoOfEarlyLeaveDays) + (multipleUsers
                            ? $" ({FormatUser(currDashbrd.NoOfEarlyLeaveUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = multipleUsers ? FormatUserNoOfDays(currDashbrd.EarlyLeaveDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(mailPeriod.Current, actualServerUrl),
                    Previous = prevDashbrd.PercentWorkdaysWorked != null
                        ? FormatDays(prevDashbrd.NoOfEarlyLeaveDays) + (multipleUsers
                            ? $" ({FormatUser(prevDashbrd.NoOfEarlyLeaveUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = multipleUsers ? FormatUserNoOfDays(prevDashbrd.EarlyLeaveDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(mailPeriod.Previous, actualServerUrl),
                    Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null ? null : FormatDays(currDashbrd.NoOfEarlyLeaveDays - prevDashbrd.NoOfEarlyLeaveDays, true, true),
                    TrendOk = currDashbrd.NoOfEarlyLeaveDays - prevDashbrd.NoOfEarlyLeaveDays <= 0,
                    AlignVertical = true
                };
                list.AddRange(array);
            }

            // The table title links to the dashboard, while each row links to the overtime view.
            var result = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("alerts.workTimeAlerts"),
                TitleUrl = GetDashboardUrl(mailPeriod.Current, _appSettingsSnapshot.GetActualServerUrl()),
                Period = GetPeriodName(mailPeriod),
                Rows = list.ToArray(),
                Order = 3
            };
            return result;
        }

        /// <summary>
        /// Six rows of per-day averages. Start, end and duration are formatted for both periods
        /// without the PercentWorkdaysWorked check, so they depend only on the dashboard's nullable
        /// averages. The active, away and interruption rows do use that check. Equal averages give
        /// a zero trend with TrendOk true.
        /// </summary>
        private MailTemplateTableViewModel GetAverageWorkdayTable(MailPeriod mailPeriod, DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime"),
                TitleUrl = GetDashboardUrl(mailPeriod.Current, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Order = 4
            };
            var array = new MailTemplateTableRowViewModel[6];
            // A start-time trend is a signed duration. Starting 1800 s earlier than before gives
            // -1800 s, and TrendOk is true because an earlier start counts as good. A null average
            // on either side makes the trend null and TrendOk false.
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgStartTime"),
                Current = FormatTime(currDashbrd.AvgStartTime, displayHour24Format),
                CurrentUrl = GetStartEndUrl(mailPeriod.Current, actualServerUrl),
                Previous = FormatTime(prevDashbrd.AvgStartTime, displayHour24Format),
                PreviousUrl = GetStartEndUrl(mailPeriod.Previous, actualServerUrl),
                Trend = FormatDuration(currDashbrd.AvgStartTime - prevDashbrd.AvgStartTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = currDashbrd.AvgStartTime - prevDashbrd.AvgStartTime <= 0
            };
            // For the end time a later average counts as good, so TrendOk uses >= 0.
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgEndTime"),
                Current = FormatTime(currDashbrd.AvgEndTime, displayHour24Format),
                CurrentUrl = GetStartEndUrl(mailPeriod.Current, actualServerUrl),
                Previous = FormatTime(prevDashbrd.AvgEndTime, displayHour24Format),
                PreviousUrl = GetStartEndUrl(mailPeriod.Previous, actualServerUrl),
                Trend = FormatDuration(currDashbrd.AvgEndTime - prevDashbrd.AvgEndTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = currDashbrd.AvgEndTime - prevDashbrd.AvgEndTime >= 0
            };
            // These plain values also use forceNonDecimalFormat, as the active and away rows do.
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime"),
                Current = FormatDuration(currDashbrd.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true),
                CurrentUrl = GetStartEndUrl(mailPeriod.Current, actualServerUrl),
                Previous = FormatDuration(prevDashbrd.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true),
                PreviousUrl = GetStartEndUrl(mailPeriod.Previous, actualServerUrl),
                Trend = FormatDuration(currDashbrd.AvgDuration - prevDashbrd.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = currDashbrd.AvgDuration - prevDashbrd.AvgDuration >= 0
            };
            // Average active time shows only for periods with a percentage, and more active time
            // counts as good.
            array[3] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgActive"),
                Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDuration(currDashbrd.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                CurrentUrl = GetUsageUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDuration(prevDashbrd.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                PreviousUrl = GetUsageUrl(mailPeriod.Previous, actualServerUrl),
                Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(currDashbrd.AvgActive - prevDashbrd.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = currDashbrd.AvgActive - prevDashbrd.AvgActive >= 0
            };
            // Less away time counts as good, so TrendOk uses <= 0.
            array[4] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgAway"),
                Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDuration(currDashbrd.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                CurrentUrl = GetUsageUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDuration(prevDashbrd.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                PreviousUrl = GetUsageUrl(mailPeriod.Previous, actualServerUrl),
                Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(currDashbrd.AvgAway - prevDashbrd.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = currDashbrd.AvgAway - prevDashbrd.AvgAway <= 0
            };
            // Interruptions are plain numbers with one decimal and no unit, and fewer count as
            // good.
            array[5] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgInterruptions"),
                Current = currDashbrd.PercentWorkdaysWorked != null ? FormatDouble(currDashbrd.AvgNoOfInteruptions, displayDecimalSeparator) : null,
                CurrentUrl = GetUsageUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.PercentWorkdaysWorked != null ? FormatDouble(prevDashbrd.AvgNoOfInteruptions, displayDecimalSeparator) : null,
                PreviousUrl = GetUsageUrl(mailPeriod.Previous, actualServerUrl),
                Trend = currDashbrd.PercentWorkdaysWorked == null || prevDashbrd.PercentWorkdaysWorked == null
                    ? null
                    : FormatDouble(currDashbrd.AvgNoOfInteruptions - prevDashbrd.AvgNoOfInteruptions, displayDecimalSeparator, true),
                TrendOk = currDashbrd.AvgNoOfInteruptions - prevDashbrd.AvgNoOfInteruptions <= 0
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }

        /// <summary>
        /// Four rows name the leading user for each measure in both periods, with the measured
        /// value as sub-info. TrendEnabled is false, and no Trend or TrendOk is set. A missing
        /// entry gives a null name and a one-element sub-info array that holds null.
        /// </summary>
        private MailTemplateTableViewModel GetTopAchieversTable(MailPeriod mailPeriod, DashboardViewModel currDashbrd, DashboardViewModel prevDashbrd)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                TrendEnabled = false,
                Title = _translation.Mapper.GetValueOrDefault("dashboard.topAchivers"),
                TitleUrl = GetDashboardUrl(mailPeriod.Current, actualServerUrl),
                Period = GetPeriodName(mailPeriod),
                Order = 5
            };
            var array = new MailTemplateTableRowViewModel[4];
            // The durations under the names use the plain, unsigned statistics format.
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.mostOnTheJob"),
                Current = currDashbrd.MostOnTheJob?.Name,
                CurrentSubInfo = new string[] { FormatDuration(currDashbrd.MostOnTheJob?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                CurrentUrl = GetTotalHoursUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.MostOnTheJob?.Name,
                PreviousSubInfo = new string[] { FormatDuration(prevDashbrd.MostOnTheJob?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                PreviousUrl = GetTotalHoursUrl(mailPeriod.Previous, actualServerUrl)
            };
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.leastIdle"),
                Current = currDashbrd.LeastAway?.Name,
                CurrentSubInfo = new string[] { FormatDuration(currDashbrd.LeastAway?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                CurrentUrl = GetUsageUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.LeastAway?.Name,
                PreviousSubInfo = new string[] { FormatDuration(prevDashbrd.LeastAway?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                PreviousUrl = GetUsageUrl(mailPeriod.Previous, actualServerUrl)
            };
            // The earliest and latest rows show their value as a clock time in the configured hour
            // format, as FormatTime does for the averages.
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.earliestPerson"),
                Current = currDashbrd.EarliestPerson?.Name,
                CurrentSubInfo = new string[] { FormatTime(currDashbrd.EarliestPerson?.Value, displayHour24Format) },
                CurrentUrl = GetStartEndUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.EarliestPerson?.Name,
                PreviousSubInfo = new string[] { FormatTime(prevDashbrd.EarliestPerson?.Value, displayHour24Format) },
                PreviousUrl = GetStartEndUrl(mailPeriod.Previous, actualServerUrl)
            };
            array[3] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.latestToGoHome"),
                Current = currDashbrd.LatestToGoHome?.Name,
                CurrentSubInfo = new string[] { FormatTime(currDashbrd.LatestToGoHome?.Value, displayHour24Format) },
                CurrentUrl = GetStartEndUrl(mailPeriod.Current, actualServerUrl),
                Previous = prevDashbrd.LatestToGoHome?.Name,
                PreviousSubInfo = new string[] { FormatTime(prevDashbrd.LatestToGoHome?.Value, displayHour24Format) },
                PreviousUrl = GetStartEndUrl(mailPeriod.Previous, actualServerUrl)
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }
    }
}
