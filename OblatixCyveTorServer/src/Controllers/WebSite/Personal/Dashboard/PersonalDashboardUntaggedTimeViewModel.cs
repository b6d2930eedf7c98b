/*
 * Splits each day's computer usage into active, untagged active, tagged active and tagged time
 * totals. The report result is grouped into per-date intervals using shiftDayStart, and each group
 * is summed as End minus Start. The computer-usage groups set which days appear. The other three
 * totals are looked up by those dates.
 */
using System;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Intervals;
using System.Linq;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.UntaggedTime;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard
{
    public class PersonalDashboardUntaggedTimeDayViewModel
    {
        public DateTime Date { get; private set; }

        public int ActiveTime { get; private set; }

        public int UntaggedActiveTime { get; private set; }

        public int TaggedActiveTime { get; private set; }

        public int TaggedTime { get; private set; }

        public PersonalDashboardUntaggedTimeDayViewModel(DateTime date, int activeTime, int untaggedActiveTime, int taggedActiveTime, int taggedTime)
        {
            Date = date;
            ActiveTime = activeTime;
            UntaggedActiveTime = untaggedActiveTime;
            TaggedActiveTime = taggedActiveTime;
            TaggedTime = taggedTime;
        }
    }

    public class PersonalDashboardUntaggedTimeViewModel
    {
        public PersonalDashboardUntaggedTimeDayViewModel[] Days { get; private set; }

        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        /// <summary>
        /// shiftDayStart is passed to every grouping call, so all four totals use the same day
        /// boundaries.
        /// </summary>
        public static PersonalDashboardUntaggedTimeViewModel CreateFromResult(
            UntaggedTimeReportResult result, DateTime from, DateTime to, int shiftDayStart)
        {
            // Only dates found here produce rows, so a date that appears only in the tag intervals
            // is dropped.
            var activeTimeByDate = result.GetComputerUsageIntervalsByDate(shiftDayStart);

            // ToDictionary throws on a repeated date, so each grouping call must return a single
            // entry per date.
            var totalUntaggedActiveTimeByDay = result
                .GetUntaggedActiveIntervalsByDate(shiftDayStart)
                .ToDictionary(a => a.Date, a => a.Intervals.Sum(c => c.End - c.Start));

            var totalTaggedActiveTimeByDay = result
                .GetTaggedActiveIntervalsByDate(shiftDayStart)
                .ToDictionary(a => a.Date, a => a.Intervals.Sum(c => c.End - c.Start));

            var totalTaggedTimeByDay = result
                .GetTagIntervalsByDate(shiftDayStart)
                .ToDictionary(a => a.Date, a => a.Intervals.Sum(c => c.End - c.Start));

            var days = activeTimeByDate.Select(a =>
            {
                var total = a.Intervals.Sum(r => r.End - r.Start);

                // When a date is missing, TryGetValue leaves the out value at 0, so a day with no
                // matching intervals reports 0 for that figure.
                totalUntaggedActiveTimeByDay.TryGetValue(a.Date, out var untaggedActiveTime);
                totalTaggedActiveTimeByDay.TryGetValue(a.Date, out var taggedActiveTime);
                totalTaggedTimeByDay.TryGetValue(a.Date, out var taggedTime);

                return new PersonalDashboardUntaggedTimeDayViewModel(a.Date.StartDateTime(), total,
                    untaggedActiveTime,
                    taggedActiveTime, taggedTime);
            }).ToArray();

            // From and To are passed through as they are and do not filter Days.
            return new PersonalDashboardUntaggedTimeViewModel()
                {Days = days, From = from, To = to};
        }
    }
}
