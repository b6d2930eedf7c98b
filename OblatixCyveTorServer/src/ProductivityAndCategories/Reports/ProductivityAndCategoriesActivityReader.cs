/*
 * Produces one user's application and document activity as time intervals attributed to
 * productivity-and-categories groups of the requested type. The public iterator loads the user and
 * selects the timelines to read. It resolves the user's effective assignments and maps them to
 * groups through a provider taken from the service provider for that group type. It then reads
 * each timeline's activity, attaches a group to each activity, and joins the intervals within each
 * group before yielding them. A missing user, no matching timelines or no mapped groups each end
 * the sequence with nothing yielded.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Server.Reporting.Activities;
using Oblatix.CyveTor.Server.Reporting.Activities.Database;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Linq.Extensions;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Security.Users;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Shared.IO;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports
{
  public class ProductivityAndCategoriesActivityReader
  {
    private readonly IUserDatabase _userDatabase;

    private readonly LocalActivityReaderWithCaching _localActivityReader;

    private readonly ITimelineService _timelineService;

    private readonly ProductivityAssignmentsReader _assignmentsReader;

    private readonly TimelineFilterFuncFactory _timelineFilterFuncFactory;

    private readonly IServiceProvider _serviceProvider;

    public ProductivityAndCategoriesActivityReader(
      IUserDatabase userDatabase,
      LocalActivityReaderWithCaching localActivityReader,
      ITimelineService timelineService,
      ProductivityAssignmentsReader assignmentsReader,
      TimelineFilterFuncFactory timelineFilterFuncFactory,
      IServiceProvider serviceProvider)
    {
      _userDatabase = userDatabase;
      _localActivityReader = localActivityReader;
      _timelineService = timelineService;
      _assignmentsReader = assignmentsReader;
      _timelineFilterFuncFactory = timelineFilterFuncFactory;
      _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Every early exit uses yield break, so callers see an empty sequence rather than an exception
    /// for an unknown user or nothing to report.
    /// </summary>
    public async IAsyncEnumerable<ProductivityAndCategoriesActivity<TGroup>> GetActivitiesAsync<TGroup>(
      int userId, DateTime fromTime, DateTime toTime, string cacheId,
      [EnumeratorCancellation]CancellationToken cancellationToken = default)
      where TGroup : IProductivityAndCategoriesGroup
    {
      var user = await _userDatabase.GetUserAsync(userId, cancellationToken);
      if (user == null)
      {
        yield break;
      }

      // Timelines must pass the ViewTimelines operation filter, belong to the requested user and
      // have an applications or documents schema type; all three conditions are required.
      var timelineOperationFilter = await _timelineFilterFuncFactory.CreateForOperationAsync(Operation.ViewTimelines, cancellationToken);
      var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken))
        .Where(t => timelineOperationFilter(t) && t.OwnerId == userId && t.Schema.Type.Name is "CyveTor/Applications" or "CyveTor/Documents")
        .ToArray();

      if (!timelines.Any())
      {
        yield break;
      }

      var groupProvider = _serviceProvider.GetRequiredService<IProductivityAndCategoriesActivityReaderGroupProvider<TGroup>>();
      var assignments = await _assignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
      // The resolver is given a single user, so Single expects exactly one entry back and throws
      // if there is none or more than one.
      var (_, effectiveAssignments) = AssignmentResolver.GetEffectiveAssignmentsByUserId(user.ToNonNullable(), assignments.All).Single();
      var groupByAssignmentGroup = await GetGroupsAsync(effectiveAssignments, groupProvider, cancellationToken).ConfigureAwait(false);
      if (!groupByAssignmentGroup.Any())
      {
        yield break;
      }

      // The whole result is materialised with ToArrayAsync because the grouping below needs every
      // activity before any group's intervals can be joined.
      var activities =
        await GetActivitiesAsync(timelines, fromTime, toTime, cacheId, cancellationToken)
          .Select(a =>
          {
            // The lookup key pairs the activity's report group type, converted to an assignment
            // group type, with its key. Activities whose key has no mapped group get the default
            // and are dropped by the following Where.
            var group = groupByAssignmentGroup.GetValueOrDefault(new AssignmentGroup(a.Group.ReportGroupType.ToAssignmentGroupType(), a.Group.Key));
            return new
            {
              Activity = a,
              Group = group,
            };
          })
          .Where(x => x.Group != null)
          .Select(x => new
          {
            Group = x.Group,
            Interval = Interval.Create(x.Activity.StartTime, x.Activity.EndTime),
          })
          .ToArrayAsync(cancellationToken)
          .ConfigureAwait(false);

      // Activities are grouped by the group object itself, so key equality follows that type's
      // equality. Each group's intervals are passed through JoinIntervals, and each resulting
      // interval becomes one yielded activity.
      var combinedActivities = activities
        .GroupBy(x => x.Group)
        .Select(g => new
        {
          g.Key,
          Intervals = g.Select(x => x.Interval).JoinIntervals(),
        })
        .SelectMany(x => x.Intervals.Select(i => new ProductivityAndCategoriesActivity<TGroup>(x.Key, i.Start, i.End)));

      foreach (var activity in combinedActivities)
      {
        yield return activity;
      }
    }

    /// <summary>
    /// Timelines are read one after another through the caching reader, with the same range and
    /// cache id for each. Only activities whose group is an application or document pass; a null
    /// group fails the pattern and is skipped.
    /// </summary>
    private async IAsyncEnumerable<ActivityReportActivity> GetActivitiesAsync(
      IEnumerable<Timeline> timelines,
      DateTime fromTime, DateTime toTime,
      string cacheId,
      [EnumeratorCancellation]CancellationToken cancellationToken)
    {
      foreach (var t in timelines)
      {
        var activities = await _localActivityReader.GetActivitiesAsync(t, fromTime, toTime, cacheId, cancellationToken);
        foreach (var activity in activities)
        {
          if (activity.Group?.ReportGroupType is ActivityReportGroup.Application or ActivityReportGroup.Document)
          {
            yield return activity;
          }
        }
      }
    }

    /// <summary>
    /// The provider is called once with every assignment value. Each assignment group is then
    /// paired with the group found for its value, and pairs with no group are left out, so the
    /// result can be smaller than the input.
    /// </summary>
    private async Task<IReadOnlyDictionary<AssignmentGroup, TGroup>> GetGroupsAsync<TGroup>(
      IReadOnlyDictionary<AssignmentGroup, AssignmentValue> assignments,
      IProductivityAndCategoriesActivityReaderGroupProvider<TGroup> groupProvider,
      CancellationToken cancellationToken)
      where TGroup : IProductivityAndCategoriesGroup
    {
      var groups = await groupProvider.GetGroupsAsync(assignments.Values, cancellationToken).ConfigureAwait(false);
      return assignments.Select(kv => new
        {
          AssignmentGroup = kv.Key,
          ActivityGroup = groups.GetValueOrDefault(kv.Value),
        })
        .Where(x => x.ActivityGroup != null)
        .ToDictionary(x => x.AssignmentGroup, x => x.ActivityGroup);
    }
  }
}
