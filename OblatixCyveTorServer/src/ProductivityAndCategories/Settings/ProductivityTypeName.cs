/*
 * Builds display entries that pair each productivity type with a translated label and a CSS colour
 * value; the enumerating overload yields three types in fixed order through the single-type
 * lookup.
 */
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Settings;

public record ProductivityTypeName(ProductivityType ProductivityType, string Name, string Color);

public static class ProductivityTypeNames
{
    /// <summary>
    /// Lazy iterator: nothing is translated until enumeration, and each enumeration translates
    /// again.
    /// </summary>
    public static IEnumerable<ProductivityTypeName> Get(ITranslation translation)
    {
        yield return Get(translation, ProductivityType.Productive);
        yield return Get(translation, ProductivityType.Unproductive);
        yield return Get(translation, ProductivityType.Ignore);
    }
        
    public static ProductivityTypeName Get(ITranslation translation, ProductivityType productivityType)
    {
        // Any other enum value, such as an undefined integer cast to the enum, throws
        // ArgumentOutOfRangeException; colours are CSS variable references, except Ignore, which
        // gets an empty colour.
        return productivityType switch
        {
            ProductivityType.Productive      => new ProductivityTypeName(ProductivityType.Productive, translation.Translate("productivitySection.productive"), "var(--productivity-productive-bg)"),
            ProductivityType.Unproductive    => new ProductivityTypeName(ProductivityType.Unproductive, translation.Translate("productivitySection.unproductive"), "var(--productivity-unproductive-bg)"),
            ProductivityType.Ignore          => new ProductivityTypeName(ProductivityType.Ignore, translation.Translate("ignore"), ""),
            _ => throw new ArgumentOutOfRangeException(nameof(productivityType), productivityType, null)
        };
    }
}
