namespace Oblatix.CyveTor.Server.Categories
{
    /// <summary>
    /// The server folders that stand for degrees of productivity, in their order; Neutral, order
    /// 5, is not a stored folder and falls between them.
    /// </summary>
    public static class DefaultCategories
    {
        private static readonly DefaultCategory[] Categories =
        [
            new DefaultCategory("Very productive", 3, "#1b7f3b"),
            new DefaultCategory("Productive", 4, "#5cb85c"),
            new DefaultCategory("Unproductive", 6, "#f0ad4e"),
            new DefaultCategory("Very unproductive", 7, "#d9534f")
        ];

        public static IEnumerable<string> GetNames() => Categories.Select(a => a.Name);

        /// <summary>
        /// The default folder of that name in any letter case, or null.
        /// </summary>
        public static DefaultCategory? GetByName(string name) =>
            Categories.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.InvariantCultureIgnoreCase));
    }

    public record DefaultCategory(string Name, int Order, string Color);
}
