/*
 * Records a time span for one typed group and exposes that group through the non-generic activity
 * interface.
 */
using System.Diagnostics.CodeAnalysis;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

public record ProductivityAndCategoriesActivity<TGroup>(TGroup Group, DateTimeOffset StartTime, DateTimeOffset EndTime) : IProductivityAndCategoriesActivity where TGroup : IProductivityAndCategoriesGroup
{
    [NotNull]
    public TGroup Group { get; init; } = Group;

    /// <summary>
    /// Explicit implementation lets code holding only the interface read the typed group as its
    /// base interface.
    /// </summary>
    IProductivityAndCategoriesGroup IProductivityAndCategoriesActivity.Group => Group;
}
