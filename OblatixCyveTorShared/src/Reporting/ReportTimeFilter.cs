namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// The days From to To (both included) of a report, narrowed to some days of week and hours of
    /// day (null: all). Times are compared as the local times the activities were recorded in.
    /// </summary>
    public record ReportTimeFilter(Date From, Date To, DayOfWeek[]? DaysOfWeek, int[]? HoursOfDay)
    {
        /// <summary>
        /// The parts of an activity that the report counts, in local time, none of them across
        /// midnight.
        /// </summary>
        public IEnumerable<(DateTime Start, DateTime End)> Clip(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            var start = Max(startTime.DateTime, From.StartDateTime());
            var end = Min(endTime.DateTime, To.AddDays(1).StartDateTime());

            while (start < end)
            {
                // Pieces end at midnight, and at each full hour when days or hours are narrowed.
                var pieceEnd = Min(end, DaysOfWeek == null && HoursOfDay == null
                    ? start.Date.AddDays(1)
                    : start.Date.AddHours(start.Hour + 1));

                if ((DaysOfWeek == null || DaysOfWeek.Contains(start.DayOfWeek)) && (HoursOfDay == null || HoursOfDay.Contains(start.Hour)))
                    yield return (start, pieceEnd);

                start = pieceEnd;
            }
        }

        private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;
        private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    }
}
