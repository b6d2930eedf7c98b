/*
 * Builds and narrows day-work-summary queries. Each Filter extension returns a copy of the query
 * whose Filter keeps the timelines of one user, of one team, or of one user in one environment.
 * ToGetActivityTimeTimelinesQuery then turns the finished query into a timeline query over the
 * same From–To range that also checks the schema type.
 */
using Oblatix.CyveTor.Server.ActivityTimes.Timelines;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using System;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public static class DayWorkSummaryQueryExtensions
{
    public static DayWorkSummaryQuery<TGroup> FilterForUser<TGroup>(this DayWorkSummaryQuery<TGroup> query, int UserId)
    {
        // The with-expression replaces Filter instead of combining with it, so when two Filter
        // calls are chained only the last one counts.
        return query with
        {
            Filter = (Timeline a) => a.OwnerId == UserId
        };
    }

    public static DayWorkSummaryQuery<TGroup> FilterForTeam<TGroup>(this DayWorkSummaryQuery<TGroup> query, Team team)
    {
        return query with
        {
            Filter = (Timeline a) => team.Includes(a.OwnerId, a.EnvironmentId)
        };
    }

    public static DayWorkSummaryQuery<TGroup> FilterForUserEnvironment<TGroup>(this DayWorkSummaryQuery<TGroup> query, UserEnvironment userEnvironment)
    {
        return query with
        {
            Filter = (Timeline a) => a.OwnerId == userEnvironment.UserId && a.EnvironmentId == userEnvironment.EnvironmentId
        };
    }

    public static ActivityTimeTimelineQuery ToGetActivityTimeTimelinesQuery<TGroup>(this DayWorkSummaryQuery<TGroup> query, Shared.AppSettings.ServerActiveTimeSettings activeTimeSettings)
    {
        // The configured source builds the schema filter, and IncludeTaggedTimes tells it whether
        // to let tagged-time schemas through.
        Func<string, bool> timelineSchemaFilter = activeTimeSettings.Source.GetTimelineSchemaFilter(query.IncludeTaggedTimes);

        // A timeline passes only if its schema type name passes the schema filter and the query's
        // Filter accepts it. A null Filter lets every timeline through.
        return new ActivityTimeTimelineQuery(query.From, query.To, a => timelineSchemaFilter(a.Schema.Type.Name) && (query.Filter?.Invoke(a) ?? true));
    }
}
