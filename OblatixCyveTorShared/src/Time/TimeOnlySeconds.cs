namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>
    /// A time of day in whole seconds since midnight.
    /// </summary>
    public readonly record struct TimeOnlySeconds(int SecondsOfDay)
    {
        /// <summary>
        /// The time since midnight.
        /// </summary>
        public TimeSpanSeconds ToTimeSpanSeconds() => new TimeSpanSeconds(SecondsOfDay);
    }
}
