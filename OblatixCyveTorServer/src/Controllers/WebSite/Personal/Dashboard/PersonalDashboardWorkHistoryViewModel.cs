/*
 * Builds the work-history view. It creates one day model for each date from
 * fromDate.Through(toDate) and then month and week totals from those day models. Work time for a
 * day is the sum over every activeDays entry with that date. Expected time counts only on work
 * days and only when expectedUserWorkHours is set. Overtime is the difference between the two.
 * Each group sums its days and sets IsOk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;

public class PersonalDashboardWorkHistoryViewModel
{
	public DateTime From { get; private set; }
	public DateTime To { get; private set; }
	public PersonalDashboardWorkHistoryDayViewModel[] Days { get; private set; }
	public PersonalDashboardWorkHistoryGroupViewModel[] Weeks { get; private set; }
	public PersonalDashboardWorkHistoryGroupViewModel[] Months { get; private set; }

	public PersonalDashboardWorkHistoryViewModel(
		DateTime from,
		DateTime to,
		PersonalDashboardWorkHistoryDayViewModel[] days,
		PersonalDashboardWorkHistoryGroupViewModel[] weeks,
		PersonalDashboardWorkHistoryGroupViewModel[] months)
	{
		From = from;
		To = to;
		Days = days;
		Weeks = weeks;
		Months = months;
	}

	public static PersonalDashboardWorkHistoryViewModel CreateFromResult(
		Date fromDate,
		Date toDate,
		Date endDate,
		GetActiveTimeDay[] activeDays,
		RangeService rangeService,
		DayOfWeek firstDayOfWeek,
		double? expectedUserWorkHours,
		Dictionary<int, int> getExpectedWorkHoursByUser,
		ActiveTimeSource activeTimeSource)
	{
		// Hours become seconds, for example 8 gives 28800. When hours are not set the value is 0,
		// and the expected time below is forced to 0 in that case anyway.
		var expectedUserWorkHoursInSeconds = expectedUserWorkHours == null ? 0 : 
			Convert.ToInt32(TimeSpan.FromHours(expectedUserWorkHours.Value).TotalSeconds);

		// Each date in the range gets a row even without activity, and such a row has WorkTime 0.
		var days = fromDate.Through(toDate).ToArray();

		var dayViewModels = days.Select(byDate =>
		{
			// Several entries can share a date, and their times are added together.
			var originalWorkDays = activeDays.Where(r => r.Day == byDate).ToArray();

			var totalWorkTime = originalWorkDays.Sum(t =>
				RangeService.GetTotalWorkTime(t, activeTimeSource));

			// Expected time is summed per entry using the default seconds and the per-user map, so
			// a work day with no entries expects 0.
			var expectedWorkTime = rangeService.IsWorkDay(byDate) && expectedUserWorkHours != null ?
				originalWorkDays.Sum(u => RangeService.GetExpectedUserWorkHoursByActiveUsers(u, expectedUserWorkHoursInSeconds, getExpectedWorkHoursByUser)) : 0;

			// Worked 30000 against expected 28800 gives overtime 1200; a shortfall gives a
			// negative value. Without expected hours, overtime is 0.
			var overtime = expectedUserWorkHours == null ? 0 : totalWorkTime - expectedWorkTime;

			return new PersonalDashboardWorkHistoryDayViewModel(
				byDate.StartDateTime(),
				rangeService.IsWorkFreeDay(byDate),
				rangeService.IsWeekend(byDate),
				totalWorkTime,
				expectedWorkTime,
				overtime,
				expectedUserWorkHours != null);
		}).ToArray();

		// Groups days by month start. Groups come out in the order their first day appears, which
		// is date order here.
		var months = dayViewModels
			.GroupBy(a => new Date(a.Date).MonthStartDate())
			.ToDictionary(a => a.Key, a => a.ToArray())
			.Select(a =>
			{
				var totalWorkTime = a.Value.Sum(t => t.WorkTime);
				var overtime = a.Value.Sum(u => u.Overtime);
				var expectedWorkTime = a.Value.Sum(x => x.ExpectedWorkTime);

				// With expected hours set, a period is OK when total work reaches total expected
				// time, for example 100000 against 96000 gives true. Without them, a period is OK
				// when any of its days has the Ok status.
				var weekTypeResult = expectedUserWorkHours == null ? a.Value.Any(y => y.WorkHistoryType == PersonalDashboardWorkHistoryType.Ok) : totalWorkTime >= expectedWorkTime;

				var from = a.Key.StartDateTime();
				// From and To span the whole calendar month, even when the day range covers only
				// part of it.
				var to = a.Key.StartDateTime().AddMonths(1).AddDays(-1);
				return new PersonalDashboardWorkHistoryGroupViewModel(from, to, totalWorkTime, expectedWorkTime, overtime, weekTypeResult);
			}).ToArray();

		var weeks = dayViewModels
			.GroupBy(a => new Date(a.Date).WeekStartDate(firstDayOfWeek))
			.ToDictionary(a => a.Key, a => a.ToArray())
			.Select(a =>
			{
				var totalWorkTime = a.Value.Sum(t => t.WorkTime);
				var overtime = a.Value.Sum(u => u.Overtime);
				var expectedWorkTime = a.Value.Sum(x => x.ExpectedWorkTime);

				var weekTypeResult = expectedUserWorkHours == null ? a.Value.Any(y => y.WorkHistoryType == PersonalDashboardWorkHistoryType.Ok) : totalWorkTime >= expectedWorkTime;

				// The week span runs from its start date plus six days, whether or not all seven
				// days are in the range.
				return new PersonalDashboardWorkHistoryGroupViewModel(a.Key.StartDateTime(), a.Key.StartDateTime().AddDays(6), totalWorkTime, expectedWorkTime, overtime, weekTypeResult);
			}).ToArray();

		// To comes from endDate, not toDate, so the reported end can differ from the last day that
		// has a row.
		return new PersonalDashboardWorkHistoryViewModel(
			fromDate.StartDateTime(),
			endDate.StartDateTime(),
			dayViewModels,
			weeks,
			months);
	}
}
