using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Workplaces;

/// <summary>
/// A user's day split by workplace; a workplace without active time is null.
/// </summary>
public record DayWorkplaceSummary(DateOnly Date, WorkplaceSummary? Office, WorkplaceSummary? Remote);

/// <summary>
/// The active time at one workplace on a day, from its first start to its last end, and the
/// productive and unproductive application time in it (null when productivity is not defined).
/// </summary>
public record WorkplaceSummary(TimeSpanSeconds ActiveTime, TimeOnlyMinutesInterval Interval, TimeSpanSeconds? ProductiveTime, TimeSpanSeconds? UnproductiveTime);
