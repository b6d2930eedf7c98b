/*
 * Builds the dashboard header that sets expected work time against actual work time for the week,
 * month and year that contain a given day. CreateFromResult cuts two day arrays into each of those
 * periods with the DaysIn helpers. It passes the work-day subsets and the per-day expected seconds
 * to WorktimeService.GetExpectedWorkTime, and the active-day subsets and the time source to
 * WorktimeService.GetTotalWorkTime. The six totals and the period start dates then go to the
 * constructor, and the private setters leave the instance unchanged after that.
 */
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard
{
    public class PersonalDashboardHeaderViewModel
    {
        public int? ExpectedWorkTimeWeek { get; private set; }

        public int? ActualWorkTimeWeek { get; private set; }

        public int? ExpectedWorkTimeMonth { get; private set; }

        public int? ActualWorkTimeMonth { get; private set; }

        public int? ExpectedWorkTimeYear { get; private set; }

        public int? ActualWorkTimeYear { get; private set; }

        public DateTime WeekFrom { get; private set; }

        public DateTime MonthFrom { get; private set; }

        public DateTime YearFrom { get; private set; }

        public DateTime To { get; private set; }

        public PersonalDashboardHeaderViewModel(int? expectedWorkTimeWeek, int? actualWorkTimeWeek,
            int? expectedWorkTimeMonth, int? actualWorkTimeMonth, int? expectedWorkTimeYear,
            int? actualWorkTimeYear, DateTime weekFrom, DateTime monthFrom,
            DateTime yearFrom, DateTime to)
        {
            ExpectedWorkTimeWeek = expectedWorkTimeWeek;
            ActualWorkTimeWeek = actualWorkTimeWeek;
            ExpectedWorkTimeMonth = expectedWorkTimeMonth;
            ActualWorkTimeMonth = actualWorkTimeMonth;
            ExpectedWorkTimeYear = expectedWorkTimeYear;
            ActualWorkTimeYear = actualWorkTimeYear;
            WeekFrom = weekFrom;
            MonthFrom = monthFrom;
            YearFrom = yearFrom;
            To = to;
        }

        /// <summary>
        /// Every period filter applies only a lower bound, so any day after dayDate in either array
        /// is counted in all three totals; the caller's arrays decide where each period ends.
        /// </summary>
        public static PersonalDashboardHeaderViewModel CreateFromResult(Date dayDate, GetActiveTimeDay[] workDays,
            GetActiveTimeDay[] activeDays, int expectedUserWorkHoursInSeconds, DayOfWeek dayOfWeek,
            ActiveTimeSource activeTimeSource)
        {
            // Work days feed only the expected totals and active days feed only the actual totals,
            // so the two arrays may hold different sets of days.
            var workWeek = DaysInWeek(dayDate, dayOfWeek, workDays);

            var expectedWorkTimeWeek =
                WorktimeService.GetExpectedWorkTime(workWeek, expectedUserWorkHoursInSeconds);

            var workMonth = DaysInMonth(dayDate, workDays);

            var expectedWorkTimeMonth =
                WorktimeService.GetExpectedWorkTime(workMonth, expectedUserWorkHoursInSeconds);

            var workYear = DaysInYear(dayDate, workDays);

            var expectedWorkTimeYear =
                WorktimeService.GetExpectedWorkTime(workYear, expectedUserWorkHoursInSeconds);

            var activeWeek = DaysInWeek(dayDate, dayOfWeek, activeDays);

            var actualWorkTimeWeek = WorktimeService.GetTotalWorkTime(activeWeek, activeTimeSource);

            var activeMonth = DaysInMonth(dayDate, activeDays);

            var actualWorkTimeMonth = WorktimeService.GetTotalWorkTime(activeMonth, activeTimeSource);

            var activeYear = DaysInYear(dayDate, activeDays);

            var actualWorkTimeYear = WorktimeService.GetTotalWorkTime(activeYear, activeTimeSource);

            // Uses the same week start and the same dayOfWeek as DaysInWeek, so the reported
            // WeekFrom matches the range that was summed.
            var week = dayDate.WeekStartDate(dayOfWeek);

            // To is the start of dayDate itself, while WeekFrom, MonthFrom and YearFrom are the
            // starts of the periods that contain it.
            return new PersonalDashboardHeaderViewModel(expectedWorkTimeWeek, actualWorkTimeWeek,
                expectedWorkTimeMonth, actualWorkTimeMonth,
                expectedWorkTimeYear, actualWorkTimeYear,
                week.StartDateTime(), dayDate.MonthStartDate().StartDateTime(), dayDate.YearStartDate().StartDateTime(),
                dayDate.StartDateTime());
        }

        private static System.Collections.Generic.IEnumerable<GetActiveTimeDay> DaysInYear(Date dayDate,
            GetActiveTimeDay[] days)
        {
            // The comparison is inclusive, so the first day of the year is counted.
            return days.Where(d => d.Day >= dayDate.YearStartDate());
        }

        private static System.Collections.Generic.IEnumerable<GetActiveTimeDay> DaysInMonth(Date dayDate,
            GetActiveTimeDay[] days)
        {
            return days.Where(d => d.Day >= dayDate.MonthStartDate());
        }

        private static System.Collections.Generic.IEnumerable<GetActiveTimeDay> DaysInWeek(Date dayDate,
            DayOfWeek dayOfWeek, GetActiveTimeDay[] days)
        {
            // The week start depends on the caller's first day of week, so changing dayOfWeek
            // moves which days fall into the weekly totals.
            var week = dayDate.WeekStartDate(dayOfWeek);

            return days.Where(f => f.Day >= week);
        }
    }
}
