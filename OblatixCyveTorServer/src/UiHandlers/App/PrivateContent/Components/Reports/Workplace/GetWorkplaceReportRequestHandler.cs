using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;
using System.Diagnostics.CodeAnalysis;
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Workplace;

/// <summary>
/// Request to get workplace report
/// </summary>
/// <param name="UserId"> Id of the Tenant User</param>
/// <param name="From">The start of the date range</param>
/// <param name="To">The end of the date range</param>
[UiRequest(UiRequestAccess.PrivateContent)]
public record GetWorkplaceReportRequest(int UserId, DateOnly From, DateOnly To) : IRequest<GetWorkplaceReportResponse>;

/// <summary>
/// Response containing workplace report
/// </summary>
/// <param name="Office">Overall data for days marked as working in the office</param>
/// <param name="Remote">Overall data for days marked as working remotely</param>
/// <param name="Days">Data for each day</param>
public record GetWorkplaceReportResponse(
    WorkplaceReportLocationSummaryModel Office,
    WorkplaceReportLocationSummaryModel Remote,
    WorkplaceReportDaySummaryModel[] Days);

/// <summary>
/// Handler for getting the <see cref="GetWorkplaceReportRequest"/> request
/// </summary>
/// <remarks>
/// Creates a new instance of <see cref="GetWorkplaceReportRequestHandler"/>.
/// </remarks>
/// <param name="dayWorkplaceSummaryReader">Handler to get workeplaces</param>
public class GetWorkplaceReportRequestHandler(DayWorkplaceSummaryReader dayWorkplaceSummaryReader) : IRequestHandler<GetWorkplaceReportRequest, GetWorkplaceReportResponse>
{
    /// <summary>
    /// Streams the user's days in the range, builds a per-day office and remote breakdown, and sums
    /// each location's totals. A day with both locations counts toward both locations' working days
    /// and once in MultipleLocationDays.
    /// </summary>
    public async Task<GetWorkplaceReportResponse> Handle(
        GetWorkplaceReportRequest request,
        CancellationToken cancellationToken)
    {
        var multipleLocationDays = 0;
        var officeAllWorkingDays = 0;
        var remoteAllWorkingDays = 0;

        var activeTimeRangeRemote = TimeSpanSeconds.Zero;
        var activeTimeRangeOffice = TimeSpanSeconds.Zero;

        var productiveTimeRangeRemote = TimeSpanSeconds.Zero;
        var productiveTimeRangeOffice = TimeSpanSeconds.Zero;

        var unproductiveTimeRangeRemote = TimeSpanSeconds.Zero;
        var unproductiveTimeRangeOffice = TimeSpanSeconds.Zero;

        var workplacesByDay = new List<WorkplaceReportDaySummaryModel>();

        // The order in which the reader returns days does not matter, because Days is sorted
        // newest first before returning.
        await foreach (var data in dayWorkplaceSummaryReader.GetAsync(
                           request.UserId,
                           request.From,
                           request.To,
                           cancellationToken)
                           .ConfigureAwait(false))
        {
            WorkplaceReportDayLocationModel? remoteData = null;
            WorkplaceReportDayLocationModel? officeData = null;

            if (data.Remote != null)
            {
                var activeTimeMinutes = data.Remote.ActiveTime;
                var startTime = data.Remote.Interval.Start;
                var endTime = data.Remote.Interval.End;
                // This is null when the day has neither productive nor unproductive time, so the
                // day shows no percent rather than 0.
                var percent = Percent(data.Remote.ProductiveTime?.TotalMinutes, data.Remote.UnproductiveTime?.TotalMinutes);

                activeTimeRangeRemote += activeTimeMinutes;

                // Missing productive or unproductive time adds zero to the range totals.
                productiveTimeRangeRemote += data.Remote.ProductiveTime ?? TimeSpanSeconds.Zero;
                unproductiveTimeRangeRemote += data.Remote.UnproductiveTime ?? TimeSpanSeconds.Zero;

                remoteAllWorkingDays++;

                // Assumes the interval has both ends whenever location data exists. A missing end
                // throws InvalidOperationException.
                remoteData = new WorkplaceReportDayLocationModel(
                    ActivityTime: activeTimeMinutes,
                    StartTime: startTime!.Value,
                    EndTime: endTime!.Value,
                    ProductivityPercent: percent);
            }

            if (data.Office != null)
            {
                var activeTimeMinutes = data.Office.ActiveTime;
                var startTime = data.Office.Interval.Start;
                var endTime = data.Office.Interval.End;
                var percent = Percent(data.Office.ProductiveTime?.TotalMinutes, data.Office.UnproductiveTime?.TotalMinutes);

                activeTimeRangeOffice += activeTimeMinutes;

                productiveTimeRangeOffice += data.Office.ProductiveTime ?? TimeSpanSeconds.Zero;
                unproductiveTimeRangeOffice += data.Office.UnproductiveTime ?? TimeSpanSeconds.Zero;

                officeAllWorkingDays++;

                officeData = new WorkplaceReportDayLocationModel(
                    ActivityTime: activeTimeMinutes,
                    StartTime: startTime!.Value,
                    EndTime: endTime!.Value,
                    ProductivityPercent: percent);
            }

            // Days with neither location are still listed, with both location models null.
            workplacesByDay.Add(new WorkplaceReportDaySummaryModel(data.Date, officeData, remoteData));

            if (remoteData != null && officeData != null)
            {
                multipleLocationDays++;
            }
        }

        // The range percentages cannot be null because TotalMinutes is always a number. With no
        // time at all they are 0. For Remote, WorkingDaysOnlyInOffice holds remote days minus days
        // with both locations.
        return new GetWorkplaceReportResponse
        (
            Office: new WorkplaceReportLocationSummaryModel(
                WorkingDays: officeAllWorkingDays,
                WorkingDaysOnlyInOffice: officeAllWorkingDays - multipleLocationDays,
                MultipleLocationDays: multipleLocationDays,
                ActivityTime: activeTimeRangeOffice,
                ProductiveTime: productiveTimeRangeOffice,
                UnproductiveTime: unproductiveTimeRangeOffice,
                ProductivityPercent: Percent(productiveTimeRangeOffice.TotalMinutes, unproductiveTimeRangeOffice.TotalMinutes)!.Value),
            Remote: new WorkplaceReportLocationSummaryModel(
                WorkingDays: remoteAllWorkingDays,
                WorkingDaysOnlyInOffice: remoteAllWorkingDays - multipleLocationDays,
                MultipleLocationDays: multipleLocationDays,
                ActivityTime: activeTimeRangeRemote,
                ProductiveTime: productiveTimeRangeRemote,
                UnproductiveTime: unproductiveTimeRangeRemote,
                ProductivityPercent: Percent(productiveTimeRangeRemote.TotalMinutes, unproductiveTimeRangeRemote.TotalMinutes)!.Value),
            Days: workplacesByDay.OrderByDescending(wd => wd.Date).ToArray()
        );
    }

    /// <summary>
    /// Calculates the productivity percent from productive and unproductive values.
    /// </summary>
    /// <param name="productive">
    ///  the productive value
    /// </param>
    /// <param name="unproductive">
    ///  the unproductive value
    /// </param>
    /// <returns>Calculated nullable productivity percent</returns>
    [return: NotNullIfNotNull(nameof(productive))]
    internal static decimal? Percent(double? productive, double? unproductive)
    {
        // Returns null only when both inputs are null, which matches NotNullIfNotNull on productive.
        if (productive is null && unproductive is null)
        {
            return null;
        }

        // A missing productive value, or zero for both (a missing unproductive value counts as
        // zero), gives 0 instead of dividing by zero.
        if (productive is null || (productive is 0 && unproductive is 0 or null))
        {
            return 0;
        }

        // Productive share of productive plus unproductive, rounded to a whole percent with
        // banker's rounding. For example, 30 and 10 give 75, while 5 and 3 give 62.5, which rounds
        // to 62.
        return Math.Round((decimal)(productive.Value / (productive.Value + unproductive.GetValueOrDefault()) * 100), 0);
    }
}
