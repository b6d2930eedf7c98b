namespace Oblatix.CyveTor.Shared.Categories
{
    /// <summary>
    /// A server folder: a named set of report groups.
    /// </summary>
    public record Category(int CategoryId, string Name)
    {
        public Category SetName(string name) => this with { Name = name };
    }
}
