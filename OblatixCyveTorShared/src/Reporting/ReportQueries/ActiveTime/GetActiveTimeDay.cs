namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// One day of active time: when it began and ended (times of day), how much of it there was,
    /// and whose it was.
    /// </summary>
    public record GetActiveTimeDay(Date Day, TimeSpan ActiveAverageStartTime, TimeSpan ActiveAverageEndTime, TimeSpan ActiveTime, int[] UserIds);
}
