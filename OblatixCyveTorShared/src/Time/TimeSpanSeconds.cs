/*
 * A duration stored as a whole number of seconds; only Seconds is serialized.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>
    /// A duration in whole seconds.
    /// </summary>
    public readonly record struct TimeSpanSeconds(long Seconds)
    {
        public static readonly TimeSpanSeconds Zero = new TimeSpanSeconds(0);

        [JsonIgnore]
        public double TotalMinutes => Seconds / 60d;

        /// <summary>
        /// The cast cuts toward zero, so 90.9 s becomes 90 and -1.5 s becomes -1.
        /// </summary>
        public static TimeSpanSeconds FromTimeSpan(TimeSpan timeSpan) => new TimeSpanSeconds((long)timeSpan.TotalSeconds);

        public static TimeSpanSeconds operator +(TimeSpanSeconds left, TimeSpanSeconds right) => new TimeSpanSeconds(left.Seconds + right.Seconds);

        /// <summary>
        /// Checked, so more than int.MaxValue seconds throws OverflowException instead of wrapping.
        /// </summary>
        public static explicit operator int(TimeSpanSeconds value) => checked((int)value.Seconds);
    }
}
