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
        private readonly TopGroupsReportService _topGroupsReportService;
        private readonly AnalyticsService _analyticsService;
        private readonly RangeServiceProvider _rangeServiceProvider;
        private readonly TeamDatabase _teamDatabase;
        private readonly TagReports _tagReports;
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly Translation _translation;
        private readonly MailReportPeriod _reportPeriod;
        private readonly int? _teamId;
        private readonly DayWorkSummaryReader _dayWorkSummaryReader;
        private readonly IUserDatabase _userDatabase;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly ITenantAccessor _tenantAccessor;
        private readonly TimelineFilterFuncFactory _timelineFilterFactory;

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

        public async Task<SummaryReportMailViewModel> BuildAsync(DateOnly currentDate, bool forceCurrentPeriod, CancellationToken cancellationToken = default)
        {
            var rangeService = _rangeServiceProvider.Create();

            var mailPeriod = new MailPeriod(_reportPeriod, currentDate, _appSettingsSnapshot.GetGeneralFirstDayOfWeek(), forceCurrentPeriod);
            var currDashbrd = await GetDashboardViewModelAsync(mailPeriod.Current, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);
            var prevDashbrd = await GetDashboardViewModelAsync(mailPeriod.Previous, _teamId, rangeService, currentDate, cancellationToken).ConfigureAwait(false);

            // The top achievers table and the per-user breakdowns only mean something when more
            // than one user is involved. If either period had more than one user, both periods
            // show them.
            var multipleUsers = currDashbrd.NoOfAllUsers > 1 || prevDashbrd.NoOfAllUsers > 1;
            
            var serverUrl = _appSettingsSnapshot.GetActualServerUrl();
            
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
                mailTemplateTables.Add(GetWorktimeAlertsTable(mailPeriod, currDashbrd, prevDashbrd, multipleUsers));
            }

            // Tables are sorted by their Order value (attendance 1, worktime 2, alerts 3, average
            // 4, achievers 5), so the order in which they are added above does not matter.
            model.Tables = mailTemplateTables
                .OrderBy(a => a.Order)
                .ToArray();

            model.Groups = new[]
            {
                new MailTemplateGroupViewModel
                {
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
        private string FormatDouble(double? a, string c, bool d = false, string e = null)
        {
            if (!a.HasValue)
            {
                return null;
            }

            var numberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = c };
            var formatDouble = a.Value.ToString("0.0", numberFormatInfo);
            if (d && a.Value > 0)
            {
                formatDouble = $"+{formatDouble}";
            }

            if (!string.IsNullOrEmpty(e))
            {
                formatDouble += e;
            }

            return formatDouble;
        }

        private string FormatDuration(long? a, string c, TimeSpanFormat d, bool e = false, bool f = false)
        {
            if (!a.HasValue)
            {
                return null;
            }

            return new TimeSpanSeconds(a.Value).ToTimeSpanString(new FormatTimeSpanOptions(c, d, "h", e, f, false, true));
        }

        /// <summary>
        /// Formats seconds after the day start as a clock time. In 24-hour format, 30600 gives
        /// "08:30". Otherwise it uses invariant AM/PM, so 30600 gives "8:30 AM". Values of 24 hours
        /// or more wrap around in both formats.
        /// </summary>
        private string FormatTime(long? a, bool c)
        {
            if (!a.HasValue)
            {
                return null;
            }

            var timeSpan = TimeSpan.FromSeconds(a.Value);
            return c ? timeSpan.ToString(@"hh\:mm") : new DateTime(timeSpan.Ticks).ToString("h:mm tt", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Lists up to five users with the most days, highest first. Everyone else goes into one
        /// "others" line with their combined day count. For example, seven users give five named
        /// lines plus "2 &lt;others&gt; (Nd)".
        /// </summary>
        private string[] FormatUserNoOfDays(UserNoOfDays[] a)
        {
            var num = 5;
            var array = a.OrderByDescending(g => g.NoOfDays).ToArray();
            var list = array.Take(num).Select(i => $"{i.Name} ({FormatDays(i.NoOfDays, false, true)})").ToList();
            if (a.Length > num)
            {
                list.Add(
                    $"{array.Skip(num).Count()} {_translation.Mapper.GetValueOrDefault("emailMessage.otherUsers")} ({FormatDays(array.Skip(num).Sum(r => r.NoOfDays), false, true)})");
            }

            return list.ToArray();
        }

        /// <summary>
        /// All report links share groupBy=2 and the inclusive from/to dates in yyyy-MM-dd. Any
        /// trailing slash on the server URL is trimmed so the path has exactly one separator.
        /// teamId is appended only for a real team, not for null or 0.
        /// </summary>
        private string GetUrl(string a, Interval<DateOnly> c, string d) =>
            $"{d.TrimEnd('/')}/private{a}?groupBy=2&from={c.Start.ToString(_dateFormat)}&to={c.End.ToString(_dateFormat)}{(_teamId is null or 0 ? "" : $"&teamId={_teamId}")}";

        private string GetAttendanceUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/attendance", a, c);

        private string GetOvertimeUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/overtime", a, c);

        private string GetStartEndUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/startEnd", a, c);

        private string GetDashboardUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/dashboard", a, c);

        private string GetUsageUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/usage", a, c);

        private string GetApplicationsUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/groups/applications", a, c);
        
        private string GetTagsUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/drill-down-tags", a, c);

        private string GetTotalHoursUrl(Interval<DateOnly> a, string c) =>
            GetUrl("/analytics/totalHours", a, c);

        /// <summary>
        /// A null count gives null. The plural form is used for every absolute value other than 1,
        /// so 0 and -3 are plural. The short form always uses "d". In signed mode only positive
        /// values get '+', so 2 becomes "+2d" and -1 stays "-1d".
        /// </summary>
        private string FormatDays(int? a, bool c = false, bool d = false)
        {
            var array = d
                ? new string[] { "d", "d" }
                : [$" {_translation.Mapper.GetValueOrDefault("day")}", $" {_translation.Mapper.GetValueOrDefault("days")}"];
            if (!a.HasValue)
            {
                return null;
            }

            var text = Math.Abs(a.Value) != 1 ? $"{a}{array[1]}" : $"{a}{array[0]}";
            if (c && a.Value > 0)
            {
                text = "+" + text;
            }

            return text;
        }

        private string FormatUser(int? a)
        {
            if (!a.HasValue)
            {
                return null;
            }

            if (a == 1)
            {
                return "1 " + _translation.Mapper.GetValueOrDefault("userLowercase");
            }

            return a + " " + _translation.Mapper.GetValueOrDefault("usersLowercase");
        }

        private MailTemplatePeriodText GetPeriodName(MailPeriod a)
        {
            MailTemplatePeriodText result;
            switch (a.ReportPeriod)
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

        private async Task<string> GetSubtitleAsync(int teamId, CancellationToken cancellationToken)
        {
            var value = await GetTeamNameAsync(teamId, cancellationToken).ConfigureAwait(false);
            var text = _translation.Mapper.GetValueOrDefault("links.team") + ": " + value;
            return text;
        }

        private async Task<string> GetTeamNameAsync(int teamId, CancellationToken cancellationToken)
        {
            string name = (await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false)).Name;
            return name;
        }

        private async Task<string> GetSubjectAsync(MailPeriod period, CancellationToken cancellationToken)
        {
            var text = _translation.Mapper.GetValueOrDefault("emailMessage.summaryTitle") + " - " + GetRange(period);
            var num = _teamId;
            if (num is null or 0)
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
            var value2 = text[..Math.Min(text.Length, 512)];
            return value2;
        }

        private string GetRange(MailPeriod period) =>
            DateRangeHelper.Format(period.ReportPeriod.ToMailingDateRangeType(),
                new Interval<DateOnly>(period.Current.Start, period.Current.End), _translation);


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

        private async Task<DashboardViewModel> GetDashboardViewModelAsync(
            Interval<DateOnly> range,
            int? teamId,
            RangeService rangeService,
            DateOnly currentDate,
            CancellationToken cancellationToken)
        {
            var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
            var dayStartShift = _appSettingsSnapshot.GetDayStartShift();
            // Every setting is read from the same snapshot, so the current and previous dashboards
            // use the same configuration.
            var expectedPresenceByUser = CustomWorkTimeSettingsHelper.GetExpectedPresenceByUser(_appSettingsSnapshot);

            var allUsersQuery = DayWorkSummaryQuery.GroupByUser(range.Start, range.End, null, true);
            Dictionary<int, ServerUser> allUsersDictionary;
            if (_multitenancySettings.Enabled)
            {
                if (_tenantAccessor.Tenant.UserId is null)
                {
                    throw new InvalidOperationException("Tenant not set");
                }

                var allUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(_tenantAccessor.Tenant.UserId.Value), cancellationToken).ConfigureAwait(false);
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
                var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
                allUsersDictionary = allUsers.ToDictionary(a => a.UserId);
                var allFilters = new HashSet<TimelineFilter>();
                // With no team (null or 0, as in the URL, subject and subtitle code), the filter
                // lists every user one by one.
                if (teamId is not null and not 0)
                {
                    allFilters.Add(new TimelineFilter(teamId.Value, null, null));
                }
                else
                {
                    allFilters.AddRange(allUsersDictionary.Keys.Select(a => new TimelineFilter(null, a, null)));
                }
                
                var filterFunc = await _timelineFilterFactory.CreateForTimelineFiltersAsync(allFilters, false, cancellationToken).ConfigureAwait(false); 

                allUsersQuery = allUsersQuery with
                {
                    Filter = filterFunc
                };
            }
            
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
            var commonQuery = await _analyticsService.CreateReportQueryAsync(ReportGroupType.ActivityCombinedTags, _teamId, null, cancellationToken, false).ConfigureAwait(false);

            var reportResult = await _tagReports.GetAsync(new GetTagsQuery(dateRange.Start.ToDate(), dateRange.End.ToDate(), null, null, null, totalBy, null, commonQuery), cancellationToken).ConfigureAwait(false);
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
                .Select((a, c) => new
                {
                    TopTag = (Oblatix.CyveTor.Shared.Tags.TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(a.Key))[0],
                    Duration = reportResult.TotalSeconds[c].Sum()
                })
                .GroupBy(a => a.TopTag, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(a => a.Sum(a => a.Duration))
                .Select(a =>
                {
                    long num = a.Sum(a => a.Duration);
                    return new MailTemplateGroupItemViewModel
                    {
                        DisplayName = a.Key,
                        Percentage = Convert.ToInt32((double)num / total * 100.0),
                        DisplayValue = FormatDuration(num, _appSettingsSnapshot.GetDisplayDecimalSeparator(), _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat())
                    };
                })
                .Take(10)
                .ToArray();
            return array;
        }

        private MailTemplateTableViewModel GetAttendanceDetailsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.title"),
                TitleUrl = GetAttendanceUrl(a.Current, actualServerUrl),
                Period = GetPeriodName(a),
                Order = 1
            };
            var array = new MailTemplateTableRowViewModel[3];
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.userAttendance"),
                Current = FormatDouble(c.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                CurrentUrl = GetAttendanceUrl(a.Current, actualServerUrl),
                Previous = FormatDouble(d.PercentWorkdaysWorked, displayDecimalSeparator, false, "%"),
                PreviousUrl = GetAttendanceUrl(a.Previous, actualServerUrl),
                Trend = FormatDouble(c.PercentWorkdaysWorked - d.PercentWorkdaysWorked, displayDecimalSeparator, true, "%"),
                TrendOk = c.PercentWorkdaysWorked - d.PercentWorkdaysWorked >= 0
            };
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.totalWorkdays"),
                Current = c.PercentWorkdaysWorked != null ? FormatDays(c.NoOfWorkDaysWorked, false, true) : null,
                CurrentUrl = GetAttendanceUrl(a.Current, actualServerUrl),
                Previous = d.PercentWorkdaysWorked != null ? FormatDays(d.NoOfWorkDaysWorked, false, true) : null,
                PreviousUrl = GetAttendanceUrl(a.Previous, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(c.NoOfWorkDaysWorked - d.NoOfWorkDaysWorked, true, true),
                TrendOk = c.NoOfWorkDaysWorked - d.NoOfWorkDaysWorked >= 0
            };
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("attendance.absentWorkdays"),
                Current = c.PercentWorkdaysWorked != null ? FormatDays(c.NoOfWorkDaysNotWorked, false, true) : null,
                CurrentUrl = GetAttendanceUrl(a.Current, actualServerUrl),
                Previous = d.PercentWorkdaysWorked != null ? FormatDays(d.NoOfWorkDaysNotWorked, false, true) : null,
                PreviousUrl = GetAttendanceUrl(a.Previous, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                    ? null
                    : FormatDays(c.NoOfWorkDaysNotWorked - d.NoOfWorkDaysNotWorked, true, true),
                TrendOk = c.NoOfWorkDaysNotWorked - d.NoOfWorkDaysNotWorked <= 0
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }

        private MailTemplateTableViewModel GetWorktimeDetailsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var list = new List<MailTemplateTableRowViewModel>(1)
            {
                new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("emailMessage.totalWorkHours"),
                    Current = c.PercentWorkdaysWorked != null ? FormatDuration(c.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                    CurrentUrl = GetTotalHoursUrl(a.Current, actualServerUrl),
                    Previous = d.PercentWorkdaysWorked != null ? FormatDuration(d.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                    PreviousUrl = GetTotalHoursUrl(a.Previous, actualServerUrl),
                    Trend = c.PercentWorkdaysWorked != null && d.PercentWorkdaysWorked != null
                        ? FormatDuration(c.ActualWorkTime - d.ActualWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true)
                        : null,
                    TrendOk = c.ActualWorkTime - d.ActualWorkTime >= 0,
                    Order = 2
                }
            };
            var list2 = list;
            if (_appSettingsSnapshot.GetWorkTimeExpectedWorkHours().Enabled)
            {
                list2.AddRange(new[]
                {
                    new MailTemplateTableRowViewModel
                    {
                        Title = _translation.Mapper.GetValueOrDefault("overtime.title") + " %",
                        Current = c.PercentWorkdaysWorked == null ? null : FormatDouble(c.PercentHoursWorked - 100.0, displayDecimalSeparator, true, "%"),
                        CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked == null ? null : FormatDouble(d.PercentHoursWorked - 100.0, displayDecimalSeparator, true, "%"),
                        PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                            ? null
                            : FormatDouble(c.PercentHoursWorked - d.PercentHoursWorked, displayDecimalSeparator, true, "%"),
                        TrendOk = c.PercentHoursWorked - d.PercentHoursWorked >= 0.0,
                        Order = 0
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = _translation.Mapper.GetValueOrDefault("overtime.totalOvertime"),
                        Current = c.PercentWorkdaysWorked != null ? FormatDuration(c.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true) : null,
                        CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked != null ? FormatDuration(d.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true) : null,
                        PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                            ? null
                            : FormatDuration(c.Overtime - d.Overtime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true),
                        TrendOk = c.Overtime - d.Overtime >= 0,
                        Order = 1
                    },
                    new MailTemplateTableRowViewModel
                    {
                        Title = _translation.Mapper.GetValueOrDefault("emailMessage.expectedWorkHours"),
                        Current = c.PercentWorkdaysWorked != null ? FormatDuration(c.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                        CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                        Previous = d.PercentWorkdaysWorked != null ? FormatDuration(d.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat) : null,
                        PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                        Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                            ? null
                            : FormatDuration(c.RequiredWorkTime - d.RequiredWorkTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true),
                        TrendOk = c.RequiredWorkTime - d.RequiredWorkTime >= 0,
                        Order = 3
                    }
                });
            }

            var result = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.worktime"),
                TitleUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                Period = GetPeriodName(a),
                Rows = list2.OrderBy(row => row.Order).ToArray(),
                Order = 2
            };
            return result;
        }

        private MailTemplateTableViewModel GetWorktimeAlertsTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d, bool e)
        {
            var list = new List<MailTemplateTableRowViewModel>();
            var requiredPresenceSettings = _appSettingsSnapshot.GetWorkTimeRequiredPresence();
            var expectedWorkHoursSettings = _appSettingsSnapshot.GetWorkTimeExpectedWorkHours();
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            if (expectedWorkHoursSettings.Enabled)
            {
                var list2 = list;
                var mailTemplateTableRowViewModel = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("overview.worktimeLessThanExpected"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatDuration(
                            (long)WorkTimeSettingsExtensions.ExpectedWorkHoursToSeconds(expectedWorkHoursSettings.Hours), displayDecimalSeparator, _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat())
                        : null,
                    Current = c.PercentWorkdaysWorked != null
                        ? FormatDays(c.NoOfWorkedLessThanRequiredTimeDays) + (e
                            ? $" ({FormatUser(c.NoOfWorkedLessThanRequiredTimeUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = e ? FormatUserNoOfDays(c.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                    Previous = d.PercentWorkdaysWorked != null
                        ? FormatDays(d.NoOfWorkedLessThanRequiredTimeDays) + (e
                            ? $" ({FormatUser(d.NoOfWorkedLessThanRequiredTimeUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = e ? FormatUserNoOfDays(d.WorkedLessThanRequiredTimeDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                    Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(c.NoOfWorkedLessThanRequiredTimeDays - d.NoOfWorkedLessThanRequiredTimeDays, true, true),
                    TrendOk = c.NoOfWorkedLessThanRequiredTimeDays - d.NoOfWorkedLessThanRequiredTimeDays <= 0,
                    AlignVertical = true
                };
                list2.Add(mailTemplateTableRowViewModel);
            }

            if (requiredPresenceSettings.Enabled)
            {
                var list3 = list;
                var array = new MailTemplateTableRowViewModel[2];
                array[0] = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.lateArrival"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatTime((long)requiredPresenceSettings.StartTimeOfDay.TotalSeconds, displayHour24Format)
                        : null,
                    Current = c.PercentWorkdaysWorked != null
                        ? FormatDays(c.NoOfLateArrivalDays) + (e
                            ? $" ({FormatUser(c.NoOfLateArrivalUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = e ? FormatUserNoOfDays(c.LateArrivalDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                    Previous = d.PercentWorkdaysWorked != null
                        ? FormatDays(d.NoOfLateArrivalDays) + (e
                            ? $" ({FormatUser(d.NoOfLateArrivalUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = e ? FormatUserNoOfDays(d.LateArrivalDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                    Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                        ? null
                        : FormatDays(c.NoOfLateArrivalDays - d.NoOfLateArrivalDays, true, true),
                    TrendOk = c.NoOfLateArrivalDays - d.NoOfLateArrivalDays <= 0,
                    AlignVertical = true
                };
                array[1] = new MailTemplateTableRowViewModel
                {
                    Title = _translation.Mapper.GetValueOrDefault("startEnd.earlyLeave"),
                    Subtitle = _appSettingsSnapshot.CanUpdateWorkTimeCustomWorkTime() || _appSettingsSnapshot.GetWorkTimeCustomWorkTime().Count == 0
                        ? _translation.Mapper.GetValueOrDefault("dashboard.expected")?.ToUpper() + ": " + FormatTime((long)requiredPresenceSettings.EndTimeOfDay.TotalSeconds, displayHour24Format)
                        : null,
                    Current = c.PercentWorkdaysWorked != null
                        ? FormatDays(c.NoOfEarlyLeaveDays) + (e
                            ? $" ({FormatUser(c.NoOfEarlyLeaveUsers)})"
                            : "")
                        : null,
                    CurrentSubInfo = e ? FormatUserNoOfDays(c.EarlyLeaveDaysByUsers) : null,
                    CurrentUrl = GetOvertimeUrl(a.Current, actualServerUrl),
                    Previous = d.PercentWorkdaysWorked != null
                        ? FormatDays(d.NoOfEarlyLeaveDays) + (e
                            ? $" ({FormatUser(d.NoOfEarlyLeaveUsers)})"
                            : "")
                        : null,
                    PreviousSubInfo = e ? FormatUserNoOfDays(d.EarlyLeaveDaysByUsers) : null,
                    PreviousUrl = GetOvertimeUrl(a.Previous, actualServerUrl),
                    Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null ? null : FormatDays(c.NoOfEarlyLeaveDays - d.NoOfEarlyLeaveDays, true, true),
                    TrendOk = c.NoOfEarlyLeaveDays - d.NoOfEarlyLeaveDays <= 0,
                    AlignVertical = true
                };
                list3.AddRange(array);
            }

            var result = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("alerts.workTimeAlerts"),
                TitleUrl = GetDashboardUrl(a.Current, _appSettingsSnapshot.GetActualServerUrl()),
                Period = GetPeriodName(a),
                Rows = list.ToArray(),
                Order = 3
            };
            return result;
        }

        private MailTemplateTableViewModel GetAverageWorkdayTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime"),
                TitleUrl = GetDashboardUrl(a.Current, actualServerUrl),
                Period = GetPeriodName(a),
                Order = 4
            };
            var array = new MailTemplateTableRowViewModel[6];
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgStartTime"),
                Current = FormatTime(c.AvgStartTime, displayHour24Format),
                CurrentUrl = GetStartEndUrl(a.Current, actualServerUrl),
                Previous = FormatTime(d.AvgStartTime, displayHour24Format),
                PreviousUrl = GetStartEndUrl(a.Previous, actualServerUrl),
                Trend = FormatDuration(c.AvgStartTime - d.AvgStartTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = c.AvgStartTime - d.AvgStartTime <= 0
            };
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgEndTime"),
                Current = FormatTime(c.AvgEndTime, displayHour24Format),
                CurrentUrl = GetStartEndUrl(a.Current, actualServerUrl),
                Previous = FormatTime(d.AvgEndTime, displayHour24Format),
                PreviousUrl = GetStartEndUrl(a.Previous, actualServerUrl),
                Trend = FormatDuration(c.AvgEndTime - d.AvgEndTime, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = c.AvgEndTime - d.AvgEndTime >= 0
            };
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("startEnd.avgWorkTime"),
                Current = FormatDuration(c.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true),
                CurrentUrl = GetStartEndUrl(a.Current, actualServerUrl),
                Previous = FormatDuration(d.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true),
                PreviousUrl = GetStartEndUrl(a.Previous, actualServerUrl),
                Trend = FormatDuration(c.AvgDuration - d.AvgDuration, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = c.AvgDuration - d.AvgDuration >= 0
            };
            array[3] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgActive"),
                Current = c.PercentWorkdaysWorked != null ? FormatDuration(c.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                CurrentUrl = GetUsageUrl(a.Current, actualServerUrl),
                Previous = d.PercentWorkdaysWorked != null ? FormatDuration(d.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                PreviousUrl = GetUsageUrl(a.Previous, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(c.AvgActive - d.AvgActive, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = c.AvgActive - d.AvgActive >= 0
            };
            array[4] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgAway"),
                Current = c.PercentWorkdaysWorked != null ? FormatDuration(c.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                CurrentUrl = GetUsageUrl(a.Current, actualServerUrl),
                Previous = d.PercentWorkdaysWorked != null ? FormatDuration(d.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, false, true) : null,
                PreviousUrl = GetUsageUrl(a.Previous, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                    ? null
                    : FormatDuration(c.AvgAway - d.AvgAway, displayDecimalSeparator, displayStatisticsTimeSpanFormat, true, true),
                TrendOk = c.AvgAway - d.AvgAway <= 0
            };
            array[5] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("usage.avgInterruptions"),
                Current = c.PercentWorkdaysWorked != null ? FormatDouble(c.AvgNoOfInteruptions, displayDecimalSeparator) : null,
                CurrentUrl = GetUsageUrl(a.Current, actualServerUrl),
                Previous = d.PercentWorkdaysWorked != null ? FormatDouble(d.AvgNoOfInteruptions, displayDecimalSeparator) : null,
                PreviousUrl = GetUsageUrl(a.Previous, actualServerUrl),
                Trend = c.PercentWorkdaysWorked == null || d.PercentWorkdaysWorked == null
                    ? null
                    : FormatDouble(c.AvgNoOfInteruptions - d.AvgNoOfInteruptions, displayDecimalSeparator, true),
                TrendOk = c.AvgNoOfInteruptions - d.AvgNoOfInteruptions <= 0
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }

        private MailTemplateTableViewModel GetTopAchieversTable(MailPeriod a, DashboardViewModel c, DashboardViewModel d)
        {
            var actualServerUrl = _appSettingsSnapshot.GetActualServerUrl();
            var displayHour24Format = _appSettingsSnapshot.GetDisplayHourFormat() == DisplayHourFormat.H24;
            var displayDecimalSeparator = _appSettingsSnapshot.GetDisplayDecimalSeparator();
            var displayStatisticsTimeSpanFormat = _appSettingsSnapshot.GetDisplayStatisticsTimeSpanFormat();
            var mailTemplateTableViewModel = new MailTemplateTableViewModel
            {
                TrendEnabled = false,
                Title = _translation.Mapper.GetValueOrDefault("dashboard.topAchivers"),
                TitleUrl = GetDashboardUrl(a.Current, actualServerUrl),
                Period = GetPeriodName(a),
                Order = 5
            };
            var array = new MailTemplateTableRowViewModel[4];
            array[0] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.mostOnTheJob"),
                Current = c.MostOnTheJob?.Name,
                CurrentSubInfo = new string[] { FormatDuration(c.MostOnTheJob?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                CurrentUrl = GetTotalHoursUrl(a.Current, actualServerUrl),
                Previous = d.MostOnTheJob?.Name,
                PreviousSubInfo = new string[] { FormatDuration(d.MostOnTheJob?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                PreviousUrl = GetTotalHoursUrl(a.Previous, actualServerUrl)
            };
            array[1] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.leastIdle"),
                Current = c.LeastAway?.Name,
                CurrentSubInfo = new string[] { FormatDuration(c.LeastAway?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                CurrentUrl = GetUsageUrl(a.Current, actualServerUrl),
                Previous = d.LeastAway?.Name,
                PreviousSubInfo = new string[] { FormatDuration(d.LeastAway?.Value, displayDecimalSeparator, displayStatisticsTimeSpanFormat) },
                PreviousUrl = GetUsageUrl(a.Previous, actualServerUrl)
            };
            array[2] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.earliestPerson"),
                Current = c.EarliestPerson?.Name,
                CurrentSubInfo = new string[] { FormatTime(c.EarliestPerson?.Value, displayHour24Format) },
                CurrentUrl = GetStartEndUrl(a.Current, actualServerUrl),
                Previous = d.EarliestPerson?.Name,
                PreviousSubInfo = new string[] { FormatTime(d.EarliestPerson?.Value, displayHour24Format) },
                PreviousUrl = GetStartEndUrl(a.Previous, actualServerUrl)
            };
            array[3] = new MailTemplateTableRowViewModel
            {
                Title = _translation.Mapper.GetValueOrDefault("dashboard.latestToGoHome"),
                Current = c.LatestToGoHome?.Name,
                CurrentSubInfo = new string[] { FormatTime(c.LatestToGoHome?.Value, displayHour24Format) },
                CurrentUrl = GetStartEndUrl(a.Current, actualServerUrl),
                Previous = d.LatestToGoHome?.Name,
                PreviousSubInfo = new string[] { FormatTime(d.LatestToGoHome?.Value, displayHour24Format) },
                PreviousUrl = GetStartEndUrl(a.Previous, actualServerUrl)
            };
            mailTemplateTableViewModel.Rows = array;
            return mailTemplateTableViewModel;
        }
    }
}
