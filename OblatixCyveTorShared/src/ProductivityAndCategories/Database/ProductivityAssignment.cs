using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Database
{
    /// <summary>
    /// The productivity and the category of an application or document group (by its key); either
    /// may be null.
    /// </summary>
    public record ProductivityAssignment(ReportGroupType GroupType, string Key, ProductivityType? Productivity, int? CategoryId);

    public record ProductivityAssignments(ProductivityAssignment[] All)
    {
        public bool IsProductivityDefined => All.Any(a => a.Productivity != null);

        public bool IsCategoriesDefined => All.Any(a => a.CategoryId != null);
    }
}
