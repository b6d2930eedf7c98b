namespace Oblatix.CyveTor.Shared.Categories
{
    /// <summary>
    /// The server folders and the report groups in them. A group is in one folder at most.
    /// </summary>
    public interface ICategoryDatabase
    {
        Task<Category[]> GetAllCategoriesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The groups among the keys that are in a folder.
        /// </summary>
        Task<CategoryGroup[]> GetCategoryGroupsAsync(CategoryGroupKey[] keys, CancellationToken cancellationToken);

        /// <summary>
        /// Puts the groups into the folder of that name (in any letter case), which is created when
        /// the name is new, and returns the folder.
        /// </summary>
        Task<Category> SetCategoryAsync(CategoryGroup[] groups, string categoryName, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the groups out of their folders.
        /// </summary>
        Task ClearCategoryAsync(CategoryGroupKey[] keys, CancellationToken cancellationToken);

        Task UpdateCategoryAsync(Category category, CancellationToken cancellationToken);

        /// <summary>
        /// Removes the folder and takes its groups out.
        /// </summary>
        Task DeleteCategoryAsync(int categoryId, CancellationToken cancellationToken);
    }
}
