namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.ActiveTime
{
    /// <summary>
    /// Where active time comes from.
    /// </summary>
    public enum ActiveTimeSource
    {
        /// <summary>
        /// The group "Active" of the CyveTor/ComputerUsage timelines.
        /// </summary>
        ComputerUsage
    }
}
