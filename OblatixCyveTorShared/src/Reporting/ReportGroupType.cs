namespace Oblatix.CyveTor.Shared.Reporting
{
    /// <summary>
    /// What a report groups time by; the numbers are what requests send.
    /// </summary>
    public enum ReportGroupType : byte
    {
        Activity = 0,
        Applications = 1,
        ApplicationsAndTitles = 2,
        Documents = 3,
        Tags = 4,
        Locations = 5,
        ActivityApps = 6,
        ActivityWebsites = 7,
        ActivityCombinedTags = 8
    }
}
