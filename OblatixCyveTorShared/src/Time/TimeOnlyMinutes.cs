namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>
    /// A time of day in whole minutes since midnight; 1440 is the midnight that ends the day.
    /// </summary>
    public readonly record struct TimeOnlyMinutes(int MinutesOfDay)
    {
        public static TimeOnlyMinutes FromTimeSpan(TimeSpan timeOfDay) => new TimeOnlyMinutes((int)timeOfDay.TotalMinutes);
    }
}
