/*
 * Builds the summary report mail model by creating a fresh
 * SummaryReportMailViewModelBuilderInstance for each request. This long-lived class keeps no
 * per-call state: its fields are readonly, set once in the constructor, and only forwarded. Each
 * BuildAsync call hands those services to the instance, together with a new settings snapshot, the
 * translation, the period and the optional team, and returns whatever the instance produces.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Usage;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.Tags;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail;

public class SummaryReportMailViewModelBuilder
{
    /// <summary>
    /// These dependencies are never called here. They are passed unchanged into every per-request
    /// instance.
    /// </summary>
    private readonly TopGroupsReportService _topGroupsReportService;
    private readonly AnalyticsService _analyticsService;
    private readonly RangeServiceProvider _rangeServiceProvider;
    private readonly TeamDatabase _teamDatabase;
    private readonly TagReports _tagReports;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly DayWorkSummaryReader _dayWorkSummaryReader;
    private readonly IUserDatabase _userDatabase;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly TimelineFilterFuncFactory _timelineFilterFactory;

    public SummaryReportMailViewModelBuilder(
        TopGroupsReportService topGroupsReportService,
        AnalyticsService analyticsService,
        RangeServiceProvider rangeServiceProvider,
        TeamDatabase teamDatabase,
        TagReports tagReports,
        GlobalAppSettings globalAppSettings,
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
        _globalAppSettings = globalAppSettings;
        _dayWorkSummaryReader = dayWorkSummaryReader;
        _userDatabase = userDatabase;
        _multitenancySettings = multitenancySettings;
        _tenantAccessor = tenantAccessor;
        _timelineFilterFactory = timelineFilterFactory;
    }

    public async Task<SummaryReportMailViewModel> BuildAsync(DateOnly currentDate, MailReportPeriod reportPeriod, int? teamId, bool forceCurrentPeriod, Translation translation, CancellationToken cancellationToken)
    {
        var instance = new SummaryReportMailViewModelBuilderInstance(
            _topGroupsReportService,
            _analyticsService,
            _rangeServiceProvider,
            _teamDatabase,
            _tagReports,
            _globalAppSettings.GetSnapshot(),
            translation,
            reportPeriod,
            teamId,
            _dayWorkSummaryReader,
            _userDatabase,
            _multitenancySettings,
            _tenantAccessor,
            _timelineFilterFactory);

        // currentDate and forceCurrentPeriod go to the instance's BuildAsync rather than its
        // constructor. ConfigureAwait(false) lets the continuation run without the captured
        // context.
        var result = await instance.BuildAsync(currentDate, forceCurrentPeriod, cancellationToken).ConfigureAwait(false);

        return result;
    }
}
