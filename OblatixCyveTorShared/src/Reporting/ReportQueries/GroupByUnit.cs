namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries
{
    /// <summary>
    /// The time unit a report groups by.
    /// </summary>
    public enum GroupByUnit
    {
        Day,
        Week
    }
}
