/*
 * Builds folder reports from two top-groups reports, one for applications and one for documents.
 * GetGroupsAsync runs both with the same filters, looks up each group's folder by the hash of its
 * key, and sums the total hours. GetFoldersAsync totals the hours per folder, and
 * GetGroupsInCategoryAsync lists the groups of one folder. Both public methods read the folder
 * list first and skip the reports when there is nothing to show.
 */
using Oblatix.CyveTor.Server.Categories;
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// Reports the server folders over the applications and documents: each folder's hours are the
/// hours of its groups, and shares are of all application and document hours.
/// </summary>
public class CategoriesReportService
{
    /// <summary>
    /// These are the two group types whose groups can be put in folders; their reports are added
    /// together.
    /// </summary>
    private static readonly ReportGroupType[] FolderGroupTypes = [ReportGroupType.Applications, ReportGroupType.Documents];

    private readonly TopGroupsReports _topGroupsReports;
    private readonly AnalyticsService _analyticsService;
    private readonly ICategoryDatabase _categoryDatabase;

    public CategoriesReportService(TopGroupsReports topGroupsReports, AnalyticsService analyticsService, ICategoryDatabase categoryDatabase)
    {
        _topGroupsReports = topGroupsReports;
        _analyticsService = analyticsService;
        _categoryDatabase = categoryDatabase;
    }

    public async Task<CategoriesReportViewModel> GetFoldersAsync(string from, string to, int? teamId, string[] userIds, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        var categories = await _categoryDatabase.GetAllCategoriesAsync(cancellationToken).ConfigureAwait(false);
        // No folders gives an empty model whose first value is false, and no report query runs.
        if (categories.Length == 0)
            return new CategoriesReportViewModel(false, [], 0);

        var (groups, totalHours) = await GetGroupsAsync(from, to, teamId, userIds, daysOfWeek, hoursOfDay, cancellationToken).ConfigureAwait(false);

        var items = categories.Select(category =>
        {
            // Groups without a folder count only in totalHours, so the shares can add up to less
            // than 100.
            var hours = groups.Where(a => a.FolderId == category.CategoryId).Sum(a => a.Group.TotalHours);
            return new CategoryReportItem(
                category.Name,
                category.CategoryId.ToString(),
                category.Name,
                DefaultCategories.GetByName(category.Name)?.Color,
                hours,
                totalHours > 0 ? hours / totalHours * 100 : 0);
        }).ToArray();

        return new CategoriesReportViewModel(true, items, totalHours);
    }

    /// <summary>
    /// The groups of the folder of that name (in any letter case), largest first; none when there
    /// is no such folder.
    /// </summary>
    public async Task<GroupReportViewModel[]> GetGroupsInCategoryAsync(string categoryName, string from, string to, int? teamId, string[] userIds, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        var categories = await _categoryDatabase.GetAllCategoriesAsync(cancellationToken).ConfigureAwait(false);
        // Names match ignoring case with invariant rules, and the first match wins when names
        // repeat.
        var category = categories.FirstOrDefault(a => string.Equals(a.Name, categoryName, StringComparison.InvariantCultureIgnoreCase));
        if (category == null)
            return [];

        // The reports run only after the folder is found. totalHours still covers all folders and
        // unfiled groups, so each row's share is of all hours.
        var (groups, totalHours) = await GetGroupsAsync(from, to, teamId, userIds, daysOfWeek, hoursOfDay, cancellationToken).ConfigureAwait(false);

        return groups
            .Where(a => a.FolderId == category.CategoryId)
            .OrderByDescending(a => a.Group.TotalHours)
            .Select(a => new GroupReportViewModel(a.Group, a.FolderId, a.Group.ReportGroupType, totalHours))
            .ToArray();
    }

    /// <summary>
    /// Returns every group of both types with its folder id or null, together with the sum of both
    /// reports' total hours.
    /// </summary>
    private async Task<((GroupReportResult Group, int? FolderId)[] Groups, double TotalHours)> GetGroupsAsync(string from, string to, int? teamId, string[] userIds, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        var groups = new List<(GroupReportResult Group, int? FolderId)>();
        var totalHours = 0d;

        foreach (var type in FolderGroupTypes)
        {
            var reportQuery = await _analyticsService.CreateReportQueryAsync(type, teamId, userIds, cancellationToken).ConfigureAwait(false);
            var result = await _topGroupsReports.GetAsync(
                new GetTopGroupsQuery(from.ToDate(), to.ToDate(), AnalyticsService.ParseDaysOfWeek(daysOfWeek), AnalyticsService.ParseHoursOfDay(hoursOfDay), int.MaxValue, reportQuery),
                cancellationToken).ConfigureAwait(false);

            var schemaName = ReportGroupTypeMap.GetSchemaName(type);
            // Folders are stored against a hash of the group key, so each key is hashed once and
            // the hash is reused for the lookup.
            var groupsWithKeyHashes = result.GroupReportResults.Select(a => (Group: a, KeyHash: ReportHelper.CreateKeyHash(a.Key))).ToArray();
            // One database call per type fetches the folder links for all of its groups, keyed by
            // schema name and key hash.
            var folderIds = (await _categoryDatabase.GetCategoryGroupsAsync(
                    groupsWithKeyHashes.Select(a => new CategoryGroupKey(schemaName, a.KeyHash)).ToArray(),
                    cancellationToken).ConfigureAwait(false))
                .ToDictionary(a => a.CategoryGroupKey.GroupKeyHash, a => a.CategoryId);

            // A group with no stored link gets a null folder.
            groups.AddRange(groupsWithKeyHashes.Select(a => (a.Group, folderIds.TryGetValue(a.KeyHash, out var id) ? (int?)id : null)));
            // The totals come from each report, not from the listed groups.
            totalHours += result.TotalHours;
        }

        return (groups.ToArray(), totalHours);
    }
}
