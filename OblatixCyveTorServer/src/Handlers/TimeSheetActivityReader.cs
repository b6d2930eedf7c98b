/*
 * Turns the generic activity reader's output into time-sheet rows for one user's timeline. Each
 * batch the reader yields is walked one activity at a time. Activities with no group list are
 * dropped, group keys become tag labels, and only billable ones are kept when requested. Each
 * remaining activity becomes a TimeSheetActivity, which is split at day boundaries and passed to
 * the caller's callback.
 */
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Tags;
using System;
using Oblatix.CyveTor.Shared.DayStartShift;
using Oblatix.CyveTor.Shared.Helpers;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Handlers
{
  public class TimeSheetActivityReader
  {
    private readonly IActivityReader _activityReader;

    public TimeSheetActivityReader(IActivityReader activityReader)
    {
      _activityReader = activityReader;
    }

    public Task EnumerateActivitiesAsync(
      ServerUser user,
      Timeline timeline,
      TimelineEnvironment timelineEnvironment,
      DateTime fromTime,
      DateTime toTime,
      bool onlyBillable,
      int dayStartShift,
      Action<TimeSheetActivity> onActivityReady,
      CancellationToken cancellationToken)
    {
      // One already-finished task is reused as the return value of every batch callback, since the
      // callback does all its work synchronously.
      var completedTask = Task.FromResult(true);

      const bool withNotes = true;

      return _activityReader
        .EnumerateActivitiesAsync(
          timeline,
          fromTime.AddHours(dayStartShift),
          toTime.AddHours(dayStartShift),
          (readerResult, ct) =>
          {
            foreach (var activityKvp in readerResult.Activities)
            {
              // Checks the outer cancellation token, not the ct passed into the callback.
              cancellationToken.ThrowIfCancellationRequested();

              if (!activityKvp.Value.GroupListId.HasValue)
              {
                continue;
              }

              var tagKeys = readerResult.GroupLists[activityKvp.Value.GroupListId.Value].GroupIds
                .Select(a => readerResult.Groups[a].Key).ToArray();
              var tags = TagUtil.GetLabels(tagKeys);



              if (onlyBillable && !tags.Contains(Shared.Tags.Labels.TagLabels.Billable, StringComparer.OrdinalIgnoreCase))
              {
                continue;
              }

              var item = new TimeSheetActivity
              {
                DisplayName = TagUtil.GetTagCombinationDisplayName(TagUtil.GetDisplayKey(tagKeys)),
                StartTime = activityKvp.Value.StartTime,
                EndTime = activityKvp.Value.EndTime,
                DayStartShift = dayStartShift,
                Notes = activityKvp.Value.Notes,
                User = user.DisplayName,
                Source = TimelineDevice.CreateName(timeline.GetDeviceDisplayName(timelineEnvironment), user.DisplayName),
                Labels = tags
              };

              // One activity can produce several rows when it crosses a shifted day boundary.
              item.GetActivitySplitByDays(dayStartShift).Each(onActivityReady);
            }

            return completedTask;
          },
          withNotes,
          cancellationToken);
    }
  }
}
