namespace Oblatix.CyveTor.Shared.ProductivityAndCategories
{
    /// <summary>
    /// A category that applications and documents can be assigned to; a default one cannot be
    /// changed.
    /// </summary>
    public record Category(int Id, string Name, string Color, bool IsDefault);
}
