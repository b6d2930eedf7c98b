/*
 * Holds the per-day and per-period work figures for the work-history view. The day model works out
 * its status from its own fields each time WorkHistoryType is read. The group model only carries
 * the totals and the IsOk flag that its builder sets.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard
{
    public class PersonalDashboardWorkHistoryDayViewModel
    {
        /// <summary>
        /// Records whether expected hours were configured, which changes how worked days are
        /// classified.
        /// </summary>
        private readonly bool _expectedUserWorkHoursEnabled;

        public DateTime Date { get; private set; }

        public bool IsWorkFreeDay { get; private set; }

        public bool IsWeekend { get; private set; }

        /// <summary>
        /// WorkTime, ExpectedWorkTime and Overtime can be set from outside, and the status is
        /// computed when it is read, so changing them changes WorkHistoryType.
        /// </summary>
        public int WorkTime { get; set; }

        public int ExpectedWorkTime { get; set; }

        public int Overtime { get; set; }

        public PersonalDashboardWorkHistoryType? WorkHistoryType => GetWorkHistoryType();

        public PersonalDashboardWorkHistoryDayViewModel(DateTime date, bool isWorkFreeDay, bool isWeekend, int workTime,
            int expectedWorkTime,
            int overtime, bool expectedUserWorkHoursEnabled)
        {
            _expectedUserWorkHoursEnabled = expectedUserWorkHoursEnabled;
            Date = date;
            IsWorkFreeDay = isWorkFreeDay;
            IsWeekend = isWeekend;
            WorkTime = workTime;
            ExpectedWorkTime = expectedWorkTime;
            Overtime = overtime;
        }

        /// <summary>
        /// Weekends and work-free days give null with no work and Ok with work. Other days with no
        /// work give Vaccation. With expected hours enabled, a worked day is Overtime only when
        /// Overtime is above 0: Overtime 1200 gives Overtime, and -600 gives Ok. With expected
        /// hours disabled, WorkTime is already known to be positive here, so the result is
        /// Overtime.
        /// </summary>
        private PersonalDashboardWorkHistoryType? GetWorkHistoryType()
        {
            if (IsWeekend || IsWorkFreeDay)
                return WorkTime <= 0 ? null : PersonalDashboardWorkHistoryType.Ok;

            if (WorkTime <= 0) return PersonalDashboardWorkHistoryType.Vaccation;

            return _expectedUserWorkHoursEnabled
                ? Overtime > 0 ? PersonalDashboardWorkHistoryType.Overtime : PersonalDashboardWorkHistoryType.Ok
                : WorkTime > 0
                    ? PersonalDashboardWorkHistoryType.Overtime
                    : PersonalDashboardWorkHistoryType.Ok;
        }
    }

    public class PersonalDashboardWorkHistoryGroupViewModel
    {
        public DateTime From { get; private set; }

        public DateTime To { get; private set; }

        public int WorkTime { get; private set; }

        public int ExpectedWorkTime { get; private set; }

        public int Overtime { get; private set; }

        /// <summary>
        /// Set by the builder from the group totals or the day statuses, not computed here.
        /// </summary>
        public bool IsOk { get; private set; }

        public PersonalDashboardWorkHistoryGroupViewModel(DateTime @from, DateTime to, int workTime,
            int expectedWorkTime,
            int overtime, bool isOk)
        {
            From = @from;
            To = to;
            WorkTime = workTime;
            ExpectedWorkTime = expectedWorkTime;
            Overtime = overtime;
            IsOk = isOk;
        }
    }
}
