/*
 * Serves two attendance endpoints that take the same filters and fetch the same active-days
 * report. Get turns it into one row per group, counting active workdays, absent workdays and
 * active work-free days. GetDetails turns it into one row per day in the range, with each group's
 * status on that day. Both add a header of totals. The OnlyWithAbsence filter narrows the rows,
 * but the header is always built from the full, unfiltered result, so its totals still count every
 * group.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
[Route("ui-api/analytics/attendance")]
public class AttendanceController : Controller
{
    private readonly ActiveDaysReport _activeDaysReport;
    private readonly WorkFreeDayService _workFreeDayService;
    private readonly RangeServiceProvider _rangeServiceProvider;
    private readonly GlobalAppSettings _globalAppSettings;

    public AttendanceController(ActiveDaysReport activeDaysReport, WorkFreeDayService workFreeDayService, RangeServiceProvider rangeServiceProvider, GlobalAppSettings globalAppSettings)
    {
        _activeDaysReport = activeDaysReport;
        _workFreeDayService = workFreeDayService;
        _rangeServiceProvider = rangeServiceProvider;
        _globalAppSettings = globalAppSettings;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public async Task<object> Get(string from, string to, int? teamId, string[] userIds, int groupBy, string daysOfWeek, string hoursOfDay, string attendanceFilter, CancellationToken cancellationToken)
    {
        var fromDate = from.ToDate();
        var toDate = to.ToDate();

        var result = await _activeDaysReport.GetAsync(from, to, teamId, userIds, groupBy, daysOfWeek, hoursOfDay, cancellationToken);
        var workFreeDays = await _workFreeDayService.GetWorkFreeDatesAsync(cancellationToken);
        // A missing or non-numeric filter leaves the mode at 0, which is then compared against
        // OnlyWithAbsence.
        int.TryParse(attendanceFilter, out var attendanceFilterMode);

        var items = AttendanceViewModelItem.CreateFromResult(fromDate, toDate, result, workFreeDays, attendanceFilterMode);

        return new AttendanceViewModel(items, result);
    }

    [Authorize]
    [HttpGet]
    [Route("getDetails")]
    public async Task<object> GetDetails(string from, string to, int? teamId, string[] userIds, int groupBy, string daysOfWeek, string hoursOfDay, string attendanceFilter, CancellationToken cancellationToken)
    {
        var fromDate = from.ToDate();
        var toDate = to.ToDate();

        var result = await _activeDaysReport.GetAsync(from, to, teamId, userIds, groupBy, daysOfWeek, hoursOfDay, cancellationToken);

        // The expected work hours become the threshold in seconds: a setting of 7.5 hours gives
        // 27000 seconds.
        int minActiveTimeInSeconds = Convert.ToInt32(TimeSpan.FromHours(_globalAppSettings.GetSnapshot(null, false).GetWorkTimeExpectedWorkHours().Hours).TotalSeconds);
        // The range service is created per request and is used both to list the days of the range
        // and to mark each one as weekend or work-free.
        RangeService rangeService = await _rangeServiceProvider.CreateAsync(cancellationToken);
        int.TryParse(attendanceFilter, out var attendanceFilterMode);

        return AttendanceDetailsViewModel.CreateFromResult(fromDate, toDate, result, minActiveTimeInSeconds, attendanceFilterMode, rangeService);
    }
}

public class AttendanceDetailsViewModel
{
    public AttendanceViewModelHeader Header { get; set; }
    public AttendanceDetailsViewModelItem[] Items { get; set; }

    public static AttendanceDetailsViewModel CreateFromResult(Date fromDate, Date toDate, ActiveDaysResult activeDaysResult,
        int minActiveTimeInSeconds, int attendanceFilter, RangeService rangeService)
    {
        // As in the summary, the absence filter drops groups from the items but not from the header.
        var groups = attendanceFilter == (int)UserAttendanceFilterMode.OnlyWithAbsence ? activeDaysResult.Groups.Where(a => a.AbsentDays.Length > 0).ToArray() : activeDaysResult.Groups;
        // The original FromDate and ToDate are carried into a new result holding only the kept
        // groups, so each day row lists only those groups.
        var items = AttendanceDetailsViewModelItem.CreateFromResult(fromDate, toDate, new ActiveDaysResult { Groups = groups, FromDate = activeDaysResult.FromDate, ToDate = activeDaysResult.ToDate }, minActiveTimeInSeconds, rangeService);

        var vm = new AttendanceDetailsViewModel
        {
            Header = new AttendanceViewModelHeader(activeDaysResult),
            Items = items
        };
        return vm;
    }
}
public class AttendanceUserViewModel
{
    public string DisplayName { get; set; }
    public AttendanceStatus AttendanceStatus { get; set; }
    public bool IsOverLimit { get; set; }
    public bool IsUnderLimit { get; set; }
}
public class AttendanceDetailsViewModelItem
{
    public DateTime Date { get; set; }
    public bool IsWorkFreeDay { get; set; }
    public bool IsWeekend { get; set; }
    public AttendanceUserViewModel[] Users { get; set; }

    /// <summary>
    /// Returns one item per day that GetAllDays yields, in that order. Each item's Users has one
    /// entry per group, in group order, so a client can line up columns across days.
    /// </summary>
    public static AttendanceDetailsViewModelItem[] CreateFromResult(Date fromDate, Date toDate, ActiveDaysResult activeDaysResult, int minActiveTimeInSeconds, RangeService rangeService)
    {
        var reportRangeAllDays = rangeService.GetAllDays(fromDate, toDate);
        return reportRangeAllDays.Select(day =>
        {
            return new AttendanceDetailsViewModelItem
            {
                Date = day,
                IsWorkFreeDay = rangeService.IsWorkFreeDay(day),
                IsWeekend = rangeService.IsWeekend(day),
                Users = activeDaysResult.Groups.Select(f => CreateAttendanceUser(minActiveTimeInSeconds, f, day)).ToArray()
            };
        }).ToArray();
    }
    private static AttendanceUserViewModel CreateAttendanceUser(int minActiveTimeInSeconds, ActiveDaysGroupViewModel f, DateTime currentDay)
    {
        // Matching needs exact equality between the day's StartDateTime() and currentDay.
        // SingleOrDefault throws if a group has two entries for the same day.
        var dayActivity = f.ActiveDays.SingleOrDefault(f => f.Day.StartDateTime() == currentDay);
        if (dayActivity == null)
        { 
            return new AttendanceUserViewModel()
            {
                DisplayName = f.GroupName,
                AttendanceStatus = f.FirstActivityDate <= currentDay && currentDay <= DateTime.Today ? AttendanceStatus.Absent : AttendanceStatus.Unknown,
                IsOverLimit = false,
                IsUnderLimit = false
            };
        }
        // The duration runs from the day's active start to its active end, so time away in between
        // counts too.
        var span = RangeService.GetDuration(Convert.ToInt32(dayActivity.ActiveAverageStartTime.TotalSeconds), Convert.ToInt32(dayActivity.ActiveAverageEndTime.TotalSeconds));
        // A span exactly equal to the threshold counts as over. The two flags are always opposite
        // on active days and both false on days without activity.
        var isOverLimit = span >= minActiveTimeInSeconds;
        var isUnderLimit = !isOverLimit;
        return new AttendanceUserViewModel()
        {
            DisplayName = f.GroupName,
            AttendanceStatus = AttendanceStatus.Active,
            IsOverLimit = isOverLimit,
            IsUnderLimit = isUnderLimit
        };
    }
}
/// <summary>
/// Items may already be filtered by the caller, while the header is computed from the whole result
/// passed in.
/// </summary>
public class AttendanceViewModel
{
    public AttendanceViewModelItem[] Items { get; set; }
    public AttendanceViewModelHeader Header { get; set; }

    public AttendanceViewModel(AttendanceViewModelItem[] items, ActiveDaysResult activeDaysResult)
    {
        Items = items;
        Header = new AttendanceViewModelHeader(activeDaysResult);
    }
}
/// <summary>
/// TotalWorkdays is derived, not stored. For example, 18 active and 2 absent workdays give 20 in
/// total and 90 percent worked. With no workdays the percentage is null rather than a division by
/// zero.
/// </summary>
public class AttendanceViewModelHeader
{
    public int TotalWorkdays { get { return TotalAbsentWorkdays + TotalActiveWorkdays; } }
    public int TotalActiveWorkdays { get; set; }
    public int TotalAbsentWorkdays { get; set; }
    public int TotalActiveWorkFreeDays { get; set; }
    public double? PercentWorkdaysWorked { get { return TotalWorkdays > 0 ? (TotalActiveWorkdays / (double)TotalWorkdays) * 100 : null; } }

    public AttendanceViewModelHeader(ActiveDaysResult activeDaysResult)
    {
        // The sums run over every group in the result, so these totals do not change when the item
        // list is filtered.
        TotalActiveWorkdays = activeDaysResult.Groups.Sum(a => a.NoOfWorkingWorkDays);
        TotalAbsentWorkdays = activeDaysResult.Groups.Sum(a => a.NoOfAbsentDays);
        TotalActiveWorkFreeDays = activeDaysResult.Groups.Sum(a => a.NoOfWorkingWorkFreeDays);
    }
}
public class AttendanceViewModelItem
{
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public int TotalWorkdayCount { get { return ActiveWorkdayCount + AbsentWorkdayCount; } }
    public int ActiveWorkdayCount { get; set; }
    public int AbsentWorkdayCount { get; set; }
    public int ActiveWorkFreeDayCount { get; set; }

    /// <summary>
    /// Each row's total workday count is its active plus absent workdays. The absence filter is
    /// applied lazily to the projection and runs once, at ToArray.
    /// </summary>
    public static AttendanceViewModelItem[] CreateFromResult(Date fromDate, Date toDate, ActiveDaysResult activeDaysResult, Date[] workFreeDays, int attendanceFilter)
    {
        var result =
            activeDaysResult
                .Groups.Select(a => new AttendanceViewModelItem
                    {
                        GroupId = a.GroupId,
                        GroupName = a.GroupName,
                        ActiveWorkdayCount = a.NoOfWorkingWorkDays,
                        AbsentWorkdayCount = a.AbsentDays.Length,
                        ActiveWorkFreeDayCount = a.NoOfWorkingWorkFreeDays
                    });

        if (attendanceFilter == (int)UserAttendanceFilterMode.OnlyWithAbsence)
            result = result.Where(a => a.AbsentWorkdayCount > 0);

        return result.ToArray();
    }
}
