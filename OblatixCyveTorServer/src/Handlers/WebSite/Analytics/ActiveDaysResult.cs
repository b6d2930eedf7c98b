/*
 * Holds one active-time report split into groups. Each group copies its id, name, average start
 * and end times and active days from a query result in the constructor. WorkedWorkDays,
 * WorkedWorkFreeDays and AllWorkDays must be assigned afterwards, because the counts and absent
 * days are computed from them each time they are read.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
public class ActiveDaysResult
{
    public ActiveDaysGroupViewModel[] Groups { get; set; }
    public Date FromDate { get; set; }
    public Date ToDate { get; set; }
}
public class ActiveDaysGroupViewModel
{
    public string GroupId { get; set; }
    public string GroupName { get; set; }
    public TimeSpan? ActiveAverageStartTime { get; set; }
    public TimeSpan? ActiveAverageEndTime { get; set; }
    public GetActiveTimeDay[] ActiveDays { get; set; }
    public DateTime? FirstActivityDate { get; set; }
    public GetActiveTimeDay[] WorkedWorkDays { get; set; }
    public GetActiveTimeDay[] WorkedWorkFreeDays { get; set; }
    public int NoOfWorkingWorkDays { get { return WorkedWorkDays.Length; } }
    public int NoOfWorkingWorkFreeDays { get { return WorkedWorkFreeDays.Length; } }
    public DateTime[] AllWorkDays { get; set; }
    public DateTime[] AbsentDays
    {
        get
        {
            // Except also drops duplicate dates. For example, work days Mon, Tue and Wed with only
            // Tue worked give Mon and Wed, so two absent days.
            return AllWorkDays.Except(WorkedWorkDays.Select(a => a.Day.StartDateTime())).ToArray();
        }
    }
    public int NoOfAbsentDays { get { return AbsentDays.Length; } }

    public bool WasEverActiveBeforeRange { get; set; }

    public ActiveDaysGroupViewModel(GetActiveTimeGroup activeTimeGroup)
    {
        GroupId = activeTimeGroup.GroupId;
        GroupName = activeTimeGroup.GroupName;
        ActiveAverageStartTime = activeTimeGroup.ActiveAverageStartTime;
        ActiveAverageEndTime = activeTimeGroup.ActiveAverageEndTime;
        ActiveDays = activeTimeGroup.ActiveDays;
    }
}
