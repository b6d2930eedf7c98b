using Oblatix.CyveTor.Shared.ProductivityAndCategories;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration;

/// <summary>
/// Represents a category display model.
/// </summary>
/// <param name="Id">The category unique identifier.</param>
/// <param name="Name">The category's name.</param>
/// <param name="Color">The category's color.</param>
/// <param name="IsReadOnly">Indicates whether the category is read-only.</param>
public record CategoryModel(int Id, string Name, string Color, bool IsReadOnly)
{
    /// <summary>
    /// Creates a category model from a domain category.
    /// </summary>
    /// <param name="category">The domain category.</param>
    /// <returns>The category display model.</returns>
    public static CategoryModel Create(Category category)
    {
        // IsReadOnly takes its value from IsDefault, so default categories are the ones shown as
        // read-only.
        return new CategoryModel(category.Id, category.Name, category.Color, category.IsDefault);
    }
}
