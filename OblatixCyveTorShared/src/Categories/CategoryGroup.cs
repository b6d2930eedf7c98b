using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Shared.Categories
{
    /// <summary>
    /// A report group put into the server folder CategoryId.
    /// </summary>
    public record CategoryGroup(CategoryGroupKey CategoryGroupKey, string DisplayKey, string Name, ReportGroupType ReportGroupType, int CategoryId)
    {
        /// <summary>
        /// A group that is in no folder yet.
        /// </summary>
        public static CategoryGroup CreateNew(CategoryGroupKey categoryGroupKey, string displayKey, string name, ReportGroupType reportGroupType)
        {
            return new CategoryGroup(categoryGroupKey, displayKey, name, reportGroupType, 0);
        }
    }
}
