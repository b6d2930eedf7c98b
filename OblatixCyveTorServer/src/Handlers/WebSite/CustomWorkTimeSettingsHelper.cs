/*
 * Builds per-user work-time overrides from the global settings snapshot and answers lookups
 * against them. The two builders return empty dictionaries when the application-level feature is
 * off or custom work time cannot be updated. Otherwise each custom entry maps its owner id to
 * either its own value or the application default. The per-user getters fall back to null, or to
 * the passed defaults, when a user has no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShift;

namespace Oblatix.CyveTor.Server.Handlers.WebSite
{
  public static class CustomWorkTimeSettingsHelper
  {
    /// <summary>
    /// Returns null when the user has no entry, which leaves the default to the caller.
    /// </summary>
    public static int? GetExpectedDurationForUser(int userId, Dictionary<int, int> expectedUserWorkHoursInSecondsByUser)
    {
      return expectedUserWorkHoursInSecondsByUser.TryGetValue(userId, out var expectedDurationSeconds)
        ? expectedDurationSeconds
        : null;
    }

    public static Tuple<int?, int?> GetRequiredPresenceForUser(
      int userId,
      int? requiredPresenceFrom,
      int? requiredPresenceTo,
      Dictionary<int, Tuple<int, int>> expectedPresenceByUser)
    {
      if (!expectedPresenceByUser.TryGetValue(userId, out var userExpectedPresenceSeconds))
      {
        // The user has no entry, so the caller's defaults are returned unchanged.
        return new Tuple<int?, int?>(requiredPresenceFrom, requiredPresenceTo);
      }

      return new Tuple<int?, int?>(
        userExpectedPresenceSeconds.Item1,
        userExpectedPresenceSeconds.Item2);
    }

    public static int? GetRequiredPresenceFromForUser(int userId, Dictionary<int, Tuple<int, int>> expectedPresenceByUser)
    {
      return expectedPresenceByUser.TryGetValue(userId, out var requiredPresence) ? requiredPresence.Item1 : null;
    }

    public static int? GetRequiredPresenceToForUser(int userId, Dictionary<int, Tuple<int, int>> expectedPresenceByUser)
    {
      return expectedPresenceByUser.TryGetValue(userId, out var requiredPresence) ? requiredPresence.Item2 : null;
    }

    public static Dictionary<int, int> GetExpectedWorkHoursByUser(IGlobalAppSettingsSnapshot settingsSnapshot)
    {
      var applicationExpectedWorkHours = settingsSnapshot.GetWorkTimeExpectedWorkHours();

      if (!applicationExpectedWorkHours.Enabled || !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime())
      {
        return new Dictionary<int, int>();
      }

      // Custom hours are converted to whole seconds, for example 8 hours becomes 28800; entries
      // without enabled custom hours get the application default instead. ToDictionary throws if
      // two entries share an OwnerId.
      var expectedUserWorkHours = settingsSnapshot.GetWorkTimeCustomWorkTime().ToDictionary(
        a => a.OwnerId,
        a => (a.ExpectedWorkHours?.Enabled ?? false
          ? Convert.ToInt32(TimeSpan.FromHours(a.ExpectedWorkHours.Hours!.Value).TotalSeconds)
          : applicationExpectedWorkHours.Hours.ExpectedWorkHoursToSeconds()));

      return expectedUserWorkHours;
    }

    public static Dictionary<int, Tuple<int, int>> GetExpectedPresenceByUser(IGlobalAppSettingsSnapshot settingsSnapshot)
    {
      var applicationRequiredPresenceSettings = settingsSnapshot.GetWorkTimeRequiredPresence();

      var dayStartShift = settingsSnapshot.GetDayStartShift();

      if (!applicationRequiredPresenceSettings.Enabled || !settingsSnapshot.CanUpdateWorkTimeCustomWorkTime())
      {
        return new Dictionary<int, Tuple<int, int>>();
      }

      // Each tuple holds the start and end of required presence in seconds, converted with the
      // day-start shift applied; a user without enabled custom presence gets the application
      // window.
      var expectedUserWorkHours = settingsSnapshot.GetWorkTimeCustomWorkTime().ToDictionary(
        a => a.OwnerId,
        a => (a.RequiredPresence?.Enabled ?? false
          ? new Tuple<int, int>(
            a.RequiredPresence.StartTimeOfDay!.Value.StartTimeSpanToSecondsWithDayStartShift(dayStartShift),
            a.RequiredPresence.EndTimeOfDay!.Value.EndTimeSpanToSecondsWithDayStartShift(dayStartShift))
          : new Tuple<int, int>(
            applicationRequiredPresenceSettings.StartTimeOfDay.StartTimeSpanToSecondsWithDayStartShift(dayStartShift),
            applicationRequiredPresenceSettings.EndTimeOfDay.EndTimeSpanToSecondsWithDayStartShift(dayStartShift))));

      return expectedUserWorkHours;
    }
  }
}
