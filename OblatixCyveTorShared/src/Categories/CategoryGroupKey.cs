namespace Oblatix.CyveTor.Shared.Categories
{
    /// <summary>
    /// A report group by its timeline schema and the hash of its key.
    /// </summary>
    public record CategoryGroupKey(string SchemaName, string GroupKeyHash);
}
