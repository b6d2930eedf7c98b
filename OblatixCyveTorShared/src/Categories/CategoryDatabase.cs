/*
 * Stores categories and their group assignments together in one JSON file, with groups linked to
 * categories by CategoryId. Every public method works synchronously inside Read or Change and
 * returns a task that is already complete. The file's content is cached in _file after the first
 * load, so later edits to the file on disk are not seen.
 */
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.Categories
{
    /// <summary>
    /// The server folders kept in categories.json: read on first use, rewritten whole on each
    /// change, under one lock.
    /// </summary>
    public class CategoryDatabase : ICategoryDatabase
    {
        private readonly string _filePath;
        private readonly object _sync = new object();
        private CategoriesFile? _file;

        public CategoryDatabase(string filePath)
        {
            _filePath = filePath;
        }

        public Task<Category[]> GetAllCategoriesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Read(a => a.Categories.ToArray()));
        }

        public Task<CategoryGroup[]> GetCategoryGroupsAsync(CategoryGroupKey[] keys, CancellationToken cancellationToken)
        {
            var wanted = keys.ToHashSet();
            return Task.FromResult(Read(a => a.Groups.Where(b => wanted.Contains(b.CategoryGroupKey)).ToArray()));
        }

        public Task<Category> SetCategoryAsync(CategoryGroup[] groups, string categoryName, CancellationToken cancellationToken)
        {
            return Task.FromResult(Change(file =>
            {
                // Names match ignoring case, so setting "Work" reuses an existing "work" category.
                var category = file.Categories.FirstOrDefault(a => string.Equals(a.Name, categoryName, StringComparison.OrdinalIgnoreCase));
                if (category == null)
                {
                    // A new id is one above the highest; with no categories, DefaultIfEmpty gives
                    // 0, so the first id is 1.
                    category = new Category(file.Categories.Select(a => a.CategoryId).DefaultIfEmpty().Max() + 1, categoryName);
                    file.Categories.Add(category);
                }

                var keys = groups.Select(a => a.CategoryGroupKey).ToHashSet();
                // Existing entries for the same keys are removed first, so each key ends up
                // assigned to this category alone.
                file.Groups.RemoveAll(a => keys.Contains(a.CategoryGroupKey));
                file.Groups.AddRange(groups.Select(a => a with { CategoryId = category.CategoryId }));
                return category;
            }));
        }

        public Task ClearCategoryAsync(CategoryGroupKey[] keys, CancellationToken cancellationToken)
        {
            var cleared = keys.ToHashSet();
            return Task.FromResult(Change(file => file.Groups.RemoveAll(a => cleared.Contains(a.CategoryGroupKey))));
        }

        public Task UpdateCategoryAsync(Category category, CancellationToken cancellationToken)
        {
            return Task.FromResult(Change(file =>
            {
                var index = file.Categories.FindIndex(a => a.CategoryId == category.CategoryId);
                if (index >= 0)
                    file.Categories[index] = category;
                // The index is returned only to fit Change. An unknown id changes nothing, but the
                // file is still rewritten.
                return index;
            }));
        }

        public Task DeleteCategoryAsync(int categoryId, CancellationToken cancellationToken)
        {
            return Task.FromResult(Change(file =>
            {
                // The category's groups are removed as well, so none is left pointing at a deleted
                // id.
                file.Groups.RemoveAll(a => a.CategoryId == categoryId);
                return file.Categories.RemoveAll(a => a.CategoryId == categoryId);
            }));
        }

        private T Read<T>(Func<CategoriesFile, T> read)
        {
            lock (_sync)
                return read(Load());
        }

        private T Change<T>(Func<CategoriesFile, T> change)
        {
            lock (_sync)
            {
                var result = change(Load());
                JsonFile.Write(_filePath, _file);
                return result;
            }
        }

        private CategoriesFile Load()
        {
            // When JsonFile.Read yields null, an empty set is used, and it is written to the file
            // on the first change.
            return _file ??= JsonFile.Read<CategoriesFile>(_filePath) ?? new CategoriesFile();
        }

        private class CategoriesFile
        {
            public List<Category> Categories { get; set; } = [];
            public List<CategoryGroup> Groups { get; set; } = [];
        }
    }
}
