/*
 * Streams, for each user and hour, the seconds spent in activity groups, labelled with an activity
 * type taken from that user's effective productivity assignments. GetAsync loads the settings
 * snapshot, the filtered timelines, their owners and the assignments, and maps assignment groups
 * to activity-report group ids once up front. It then runs the local iterator once per distinct
 * activity type, except the ignored one. That iterator batches users who share the same set of
 * groups for the type, so one database query per report group type covers all their timelines.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;




public class UserHourGroupTimeReader
{
	private readonly ITimelineService _timelineService;
	private readonly IUserDatabase _userDatabase;
	private readonly IActivityReportDatabase _activityReportDatabase;
	private readonly CommonReportingQueries _commonReportingQueries;
	private readonly GlobalAppSettings _appSettings;
	private readonly ProductivityAssignmentsReader _productivityAssignmentsReader;




	public UserHourGroupTimeReader(
		ITimelineService timelineService,
		IUserDatabase userDatabase,
		IActivityReportDatabase activityReportDatabase,
		CommonReportingQueries commonReportingQueries,
		GlobalAppSettings appSettings,
		ProductivityAssignmentsReader productivityAssignmentsReader
	)
	{
		this._timelineService = timelineService;
		this._userDatabase = userDatabase;
		this._activityReportDatabase = activityReportDatabase;
		this._commonReportingQueries = commonReportingQueries;
		this._appSettings = appSettings;
		this._productivityAssignmentsReader = productivityAssignmentsReader;
	}




	public async IAsyncEnumerable<UserHourGroupTime<TActivityType>> GetAsync<TActivityType>(
		UserHourGroupTimeQuery query,
		Func<AssignmentValue, TActivityType?> getActivityType,
		TActivityType ignoreActivityType,
		[EnumeratorCancellation] CancellationToken cancellationToken = default
	) where TActivityType : struct
	{
		using var __ = Profiler.Task("UserHourGroupTimeReader.GetAsync");

		var appSettings = this._appSettings.GetSnapshot();
		var dayStartShift = appSettings.GetDayStartShift();

		// Built once from the query's dates and the day-start shift, then reused by every per-type
		// database query below.
		var hourQueryByTable = this._commonReportingQueries.GetHourQueryByTable(query.From.ToDate(), query.To.ToDate(), forTimeline: true, dayStartShift);

		var timelines = (await this._timelineService
			.GetTimelinesAsync(cancellationToken)
			.ConfigureAwait(false))
			.Where(t => query.TimelineFilter?.Invoke(t) ?? true)
			.ToArray();

		// ToDictionary throws if two timelines share a PublishKey; the map later turns each result
		// row back into its owner's user id.
		var ownerIdByTimelinePublishKey = timelines.ToDictionary(t => t.PublishKey, t => t.OwnerId);
		var users = await this._userDatabase
			.GetAsync(UserDatabaseQuery.All.WithUserIds([.. timelines.Select(t => t.OwnerId).Distinct()]), cancellationToken)
			.ConfigureAwait(false);

		var productivityAssignments = await this._productivityAssignmentsReader
			.GetAsync(cancellationToken)
			.ConfigureAwait(false);

		// Browser assignments are left out of the assignment set passed in here.
		var assignmentsByUserId = AssignmentResolver.GetEffectiveAssignmentsByUserId(users, productivityAssignments.AllExcludingBrowsers);

		var groupIdByAssignmentKey = await this.GetGroupIdByAssignmentKeyAsync(
			assignmentsByUserId.Values.SelectMany(kv => kv.Keys).Distinct(),
			cancellationToken)
			.ConfigureAwait(false);

		// Lazy sequence; getActivityType returning null drops an assignment, and Distinct keeps
		// each type once, so each type is queried once.
		var activityTypes = assignmentsByUserId.Values
			.SelectMany(x => x.Values)
			.Select(getActivityType)
			.WhereNotNull()
			.Distinct()
			.Where(at => !at.Equals(ignoreActivityType));

		foreach (var activityType in activityTypes)
		{
			await foreach (var item in GetProductivityHoursAsync(activityType).ConfigureAwait(false))
			{
				yield return item;
			}
		}

		async IAsyncEnumerable<UserHourGroupTime<TActivityType>> GetProductivityHoursAsync(TActivityType activityType)
		{
			using var profiling = Profiler.Task("GetProductivityHoursAsync");

			// Users are grouped by the set of their assignment groups that map to this activity
			// type, compared as sets. For example, users 1 and 2 both having {A, B} share one key
			// and one query, while a user with no matching groups gets an empty set, which yields
			// no queries.
			var timelinesByOwnerIds = assignmentsByUserId
				.GroupBy(
					kv => kv.Value
						.DistinctBy(k => k.Key)
						.Where(agk => activityType.Equals(getActivityType(agk.Value)))
						.Select(agk => agk.Key)
						.ToHashSet(),
					HashSet<AssignmentGroup>.CreateSetComparer())
				.ToDictionary(g => g.Key as IReadOnlySet<AssignmentGroup>, g => g.Select(x => x.Key).ToHashSet() as IReadOnlySet<int>);

			foreach (var (assignmentGroups, userIds) in timelinesByOwnerIds)
			{
				var timelinePublishKeys = timelines
					.Where(t => userIds.Contains(t.OwnerId))
					.Select(t => t.PublishKey)
					.ToArray();

				// The database call takes a single report group type, so the set is split by that
				// type.
				var groups = assignmentGroups
					.Distinct()
					.GroupBy(a => a.GroupType.ToReportGroupType());

				foreach (var groupedGroups in groups)
				{
					// Groups with no id in the activity-report database are dropped here rather
					// than failing the lookup.
					var groupingIds = groupedGroups
						.Where(groupIdByAssignmentKey.ContainsKey)
						.Select(agk => groupIdByAssignmentKey[agk])
						.ToArray();

					var hours = await this._activityReportDatabase.GetTotalSecondsByTimelineHourAsync(
						timelinePublishKeys,
						groupingIds,
						groupedGroups.Key,
						hourQueryByTable,
						cancellationToken)
						.ConfigureAwait(false);

					foreach (var hour in hours)
					{
						// The reported date comes from the day-start shift, not the calendar date
						// of the hour, so the day-of-week filter uses the same shifted day.
						var date = hour.Hour.StartDateTime.ShiftedStartDate(dayStartShift);
						// Null DaysOfWeek or HoursOfDay means no filtering on that part.
						if (query.DaysOfWeek is not null && ! query.DaysOfWeek.Contains(date.DayOfWeek))
						{
							continue;
						}

						var hourOfDay = new TimeOnlyHours(hour.Hour.HourOfDay);
						if (query.HoursOfDay is not null && !query.HoursOfDay.ContainsStartHour(hourOfDay))
						{
							continue;
						}

						yield return new UserHourGroupTime<TActivityType>(
							ownerIdByTimelinePublishKey[hour.TimelinePublishKey],
							date,
							hourOfDay,
							activityType,
							new TimeSpanSeconds(hour.TotalSeconds));
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps each assignment group to its activity-report group id by going through the report's
	/// common key.
	/// </summary>
	private async Task<Dictionary<AssignmentGroup, int>> GetGroupIdByAssignmentKeyAsync(
		IEnumerable<AssignmentGroup> assignementGroupKeys,
		CancellationToken cancellationToken)
	{
		// The common key combines the report group type and a hash of the group key; ToDictionary
		// throws if two groups produce the same key.
		var assignmentGroupKeyByCommonKey = assignementGroupKeys.ToDictionary(
			agk => new ActivityReportCommonKey(
				(byte)agk.GroupType.ToReportGroupType(),
				ReportHelper.CreateKeyHash(agk.GroupKey)),
			agk => agk);

		var groupIdByCommonKey = await this._activityReportDatabase
			.GetCommonGroupIdsAsync(assignmentGroupKeyByCommonKey.Keys, cancellationToken)
			.ConfigureAwait(false);

		// Common keys the database does not return are absent, so their groups have no id and are
		// skipped by the caller.
		return groupIdByCommonKey.ToDictionary(kv => assignmentGroupKeyByCommonKey[kv.Key], kv => kv.Value);
	}
}
