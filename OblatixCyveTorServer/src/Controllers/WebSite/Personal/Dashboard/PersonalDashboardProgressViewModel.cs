/*
 * Builds the dashboard progress figures for one day. Start time, end time and active time come
 * from the activeDays entry that matches dayDate. The average, longest time and date span come
 * only from the other entries. The start-time series takes in every entry, the chosen day
 * included, as PersonalDashboardStartTime pairs of date and seconds.
 */
using System;
using Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;
using System.Linq;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard
{
    public class PersonalDashboardStartTime
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// Seconds taken from the day's average start time.
        /// </summary>
        public int StartTime { get; private set; }

        public PersonalDashboardStartTime(DateTime date, int startTime)
        {
            Date = date;
            StartTime = startTime;
        }
    }

    public class PersonalDashboardProgressViewModel
    {
        public int? StartTime { get; private set; }

        public int? EndTime { get; private set; }

        public int? ExpectedUserWorkHoursInSeconds { get; private set; }

        public int? ActiveTimeInSeconds { get; private set; }

        public int? RequiredPresenceFromInSeconds { get; private set; }

        public int? RequiredPresenceToInSeconds { get; private set; }

        public int? AvgWorktime { get; private set; }

        public int? LongestAtWork { get; private set; }

        public DateTime? AvgFromDate { get; private set; }

        public DateTime? AvgToDate { get; private set; }

        public PersonalDashboardStartTime[] StartTimes { get; private set; }

        public static PersonalDashboardProgressViewModel CreateFromResult(Date dayDate, GetActiveTimeDay[] activeDays,
            double? expectedUserWorkHours, int? requiredPresenceFromInSeconds, int? requiredPresenceToInSeconds,
            RangeService rangeService, ActiveTimeSource activeTimeSource)
        {
            var result = new PersonalDashboardProgressViewModel();

            // Takes only the first entry for the day, and null when the day has no activity; then
            // StartTime, EndTime and ActiveTimeInSeconds stay null.
            var currentDay = activeDays.FirstOrDefault(a => a.Day == dayDate);

            // Turns the time of day into whole seconds, for example 08:30 gives 30600.
            result.StartTime = currentDay?.ActiveAverageStartTime != null
                ? Convert.ToInt32(currentDay.ActiveAverageStartTime.TotalSeconds)
                : null;
            result.EndTime = currentDay?.ActiveAverageEndTime != null
                ? Convert.ToInt32(currentDay.ActiveAverageEndTime.TotalSeconds)
                : null;
            result.ActiveTimeInSeconds = currentDay != null
                ? RangeService.GetTotalWorkTime(currentDay, activeTimeSource)
                : null;

            // Leaves out the chosen day so that the average and longest time describe only the
            // other days.
            var actives = currentDay == null
                ? activeDays
                : activeDays.Except(new[] { currentDay }).ToArray();

            // Average, Min and Max throw on an empty sequence, so when there is no other day the
            // four figures stay null.
            if (actives.Any())
            {
                // Average over ints returns a double and the cast truncates it: 3600 and 3601
                // average to 3600.5, which becomes 3600.
                result.AvgWorktime = (int)actives.Select(a => RangeService.GetTotalWorkTime(a, activeTimeSource)).Average(a => a);
                result.AvgFromDate = actives.Min(a => a.Day.StartDateTime());
                result.AvgToDate = actives.Max(a => a.Day.StartDateTime());
                result.LongestAtWork = actives.Max(a => RangeService.GetTotalWorkTime(a, activeTimeSource));
            }

            // Hours become seconds, for example 7.5 gives 27000, and null stays null.
            result.ExpectedUserWorkHoursInSeconds = expectedUserWorkHours != null
                ? Convert.ToInt32(TimeSpan.FromHours((double)expectedUserWorkHours).TotalSeconds)
                : null;
            result.RequiredPresenceFromInSeconds = requiredPresenceFromInSeconds;
            result.RequiredPresenceToInSeconds = requiredPresenceToInSeconds;

            // Unlike the averages, this series includes the current day, and it is sorted by date.
            result.StartTimes = activeDays
                .Select(a => new PersonalDashboardStartTime(a.Day.StartDateTime(),
                    Convert.ToInt32(a.ActiveAverageStartTime.TotalSeconds))).OrderBy(a => a.Date).ToArray();

            return result;
        }
    }
}
