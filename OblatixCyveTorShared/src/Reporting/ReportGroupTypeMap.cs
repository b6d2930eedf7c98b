namespace Oblatix.CyveTor.Shared.Reporting
{
    public static class ReportGroupTypeMap
    {
        /// <summary>
        /// The timeline schema whose activities a group type reports; a number that is no group
        /// type throws.
        /// </summary>
        public static string GetSchemaName(ReportGroupType type) => type switch
        {
            ReportGroupType.Activity => "CyveTor/ComputerUsage",
            ReportGroupType.Applications or ReportGroupType.ApplicationsAndTitles or ReportGroupType.ActivityApps => "CyveTor/Applications",
            ReportGroupType.Documents or ReportGroupType.ActivityWebsites => "CyveTor/Documents",
            ReportGroupType.Tags or ReportGroupType.ActivityCombinedTags => "CyveTor/Tags",
            ReportGroupType.Locations => "CyveTor/Locations",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown report group type")
        };
    }
}
