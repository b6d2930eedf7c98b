/*
 * Wraps the stored assignments in a ProductivityAssignments object, taking a fresh settings
 * snapshot on every call.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Database
{
    /// <summary>
    /// Reads the productivity assignments of the setting productivity.assignments.
    /// </summary>
    public class ProductivityAssignmentsReader
    {
        private readonly GlobalAppSettings _globalAppSettings;

        public ProductivityAssignmentsReader(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public Task<ProductivityAssignments> GetAsync(CancellationToken cancellationToken)
        {
            // A missing or null setting becomes an empty array, so ProductivityAssignments is
            // never built from null.
            return Task.FromResult(new ProductivityAssignments(
                _globalAppSettings.GetSnapshot().Get<ProductivityAssignment[]>("productivity.assignments") ?? []));
        }
    }
}
