using System.Globalization;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A calendar day, without time of day or offset.
    /// </summary>
    public readonly record struct Date(DateOnly Value) : IComparable<Date>
    {
        public Date(DateTime dateTime) : this(DateOnly.FromDateTime(dateTime))
        {
        }

        public DayOfWeek DayOfWeek => Value.DayOfWeek;

        /// <summary>
        /// The day's midnight.
        /// </summary>
        public DateTime StartDateTime() => Value.ToDateTime(TimeOnly.MinValue);

        public Date AddDays(int days) => new Date(Value.AddDays(days));

        public Date MonthStartDate() => new Date(new DateOnly(Value.Year, Value.Month, 1));

        public Date YearStartDate() => new Date(new DateOnly(Value.Year, 1, 1));

        /// <summary>
        /// The last day on or before this one that falls on firstDayOfWeek.
        /// </summary>
        public Date WeekStartDate(DayOfWeek firstDayOfWeek) => AddDays(-(((int)DayOfWeek - (int)firstDayOfWeek + 7) % 7));

        /// <summary>
        /// This day and every following one up to and including last; none when last is earlier.
        /// </summary>
        public IEnumerable<Date> Through(Date last)
        {
            for (var day = this; day <= last; day = day.AddDays(1))
                yield return day;
        }

        public int CompareTo(Date other) => Value.CompareTo(other.Value);

        public static bool operator <(Date left, Date right) => left.CompareTo(right) < 0;
        public static bool operator >(Date left, Date right) => left.CompareTo(right) > 0;
        public static bool operator <=(Date left, Date right) => left.CompareTo(right) <= 0;
        public static bool operator >=(Date left, Date right) => left.CompareTo(right) >= 0;

        public static implicit operator DateTime(Date date) => date.StartDateTime();

        public override string ToString() => Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
