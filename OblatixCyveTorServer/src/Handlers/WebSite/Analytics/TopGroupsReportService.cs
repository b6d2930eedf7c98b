/*
 * Builds top-groups report rows in two ways. The first queries the top-groups report for one group
 * type, hashes each group key and looks up which category (folder) each hash is assigned to. The
 * second reshapes category totals from the categories report service into the same row type. Dates
 * and day/hour filters arrive as strings and are parsed before querying.
 */
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.CommonQueries;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public class TopGroupsReportService
{
    private readonly TopGroupsReports _topGroupsReports;
    private readonly ICategoryDatabase _categoryDatabase;
    private readonly CategoriesReportService _categoriesReportService;

    public TopGroupsReportService(TopGroupsReports topGroupsReports, ICategoryDatabase categoryDatabase, CategoriesReportService categoriesReportService)
    {
        _topGroupsReports = topGroupsReports;
        _categoryDatabase = categoryDatabase;
        _categoriesReportService = categoriesReportService;
    }

    public async Task<GroupReportViewModel[]> GetReportAsync(int type, string from, string to, int maxResultCount, string daysOfWeek, string hoursOfDay, CommonReportQuery reportQuery, CancellationToken cancellationToken)
    {
        // maxResultCount goes into the query itself, so the report limits the rows and nothing
        // trims them afterwards.
        var query = new GetTopGroupsQuery(from.ToDate(), to.ToDate(), AnalyticsService.ParseDaysOfWeek(daysOfWeek), AnalyticsService.ParseHoursOfDay(hoursOfDay), maxResultCount, reportQuery);

        var results = await _topGroupsReports.GetAsync(query, cancellationToken).ConfigureAwait(false);

        // reportQuery.GroupType must be set; the null-forgiving access and .Value throw if it is
        // null. Every hash lookup below shares this one schema name.
        var schemaName = ReportGroupTypeMap.GetSchemaName(reportQuery.GroupType!.Value);

        // Each hash is computed once and kept next to its group, so the category lookup and the
        // final mapping use the same value.
        var groupsWithKeyHashes = results.GroupReportResults
            .Select(a => (Group: a, KeyHash: ReportHelper.CreateKeyHash(a.Key)))
            .ToArray();

        var categoryGroupKeys = groupsWithKeyHashes.Select(a => new CategoryGroupKey(schemaName, a.KeyHash)).ToArray();

        var categoryGroups = await _categoryDatabase.GetCategoryGroupsAsync(categoryGroupKeys, cancellationToken).ConfigureAwait(false);

        // Keyed by hash alone, which works because every key in this call shares schemaName;
        // ToDictionary throws if two returned category groups have the same hash.
        var groupFolderIds = categoryGroups.ToDictionary(a => a.CategoryGroupKey.GroupKeyHash, a => (int?)a.CategoryId);

        return groupsWithKeyHashes.Select(a =>
        {
            // A group with no assigned category gets a null folder id.
            var folderId = groupFolderIds.GetValueOrDefault(a.KeyHash);

            // The row's group type comes from the type argument, not from reportQuery.GroupType.
            return new GroupReportViewModel(a.Group, folderId, (ReportGroupType)type);
        }).ToArray();
    }

    public async Task<GroupReportViewModel[]?> GetCategoriesReportAsync(string from, string to, int? teamId, string[] userIds, int maxResultCount, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        var result = await _categoriesReportService.GetFoldersAsync(from, to, teamId, userIds, daysOfWeek, hoursOfDay, cancellationToken)
            .ConfigureAwait(false);

        // Null tells the caller that no categories exist, which is distinct from an empty array.
        if (!result.CategoriesDefined)
            return null;

        // Categories are ranked by share of hours and cut to maxResultCount here, and every row is
        // tagged as Activity.
        return result.Categories
            .OrderByDescending(a => a.HourPercentage)
            .Take(maxResultCount)
            .Select(a => new GroupReportViewModel
            {
                DisplayKey = a.DisplayKey,
                DisplayKeyId = a.DisplayKeyId,
                DisplayName = a.DisplayName,
                Color = a.Color,
                GroupType = ReportGroupType.Activity,
                TotalHours = a.TotalHours,
                HourPercentage = a.HourPercentage
            })
            .ToArray();
    }
}
