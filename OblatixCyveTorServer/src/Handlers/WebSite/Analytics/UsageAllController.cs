/*
 * Serves analytics endpoints under ui-api/analytics/usageAll, each requiring authorization. The
 * main GET runs one top-groups query per requested group type and merges the results into a single
 * page ranked by hours. It then attaches each group's category folder by looking up
 * schema-plus-hash keys. The other two endpoints hand folder and category requests to the
 * categories report service.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
#pragma warning disable 1591

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

[Route("ui-api/analytics/usageAll")]
public class UsageAllController : Controller
{
    private readonly TopGroupsReports _topGroupsReports;
    private readonly AnalyticsService _analyticsService;
    private readonly ICategoryDatabase _categoryDatabase;
    private readonly CategoriesReportService _categoriesReportService;

    public UsageAllController(TopGroupsReports topGroupsReports, AnalyticsService analyticsService, ICategoryDatabase categoryDatabase, CategoriesReportService categoriesReportService)
    {
        _topGroupsReports = topGroupsReports;
        _analyticsService = analyticsService;
        _categoryDatabase = categoryDatabase;
        _categoriesReportService = categoriesReportService;
    }

    [Authorize]
    [HttpGet]
    [Route("")]
    public async Task<GroupReportViewModel[]> Get(string types, string from, string to, int? teamId, string[] userIds, int maxResultCount, string daysOfWeek, string hoursOfDay, int startAt, CancellationToken cancellationToken)
    {
        // types is a comma-separated list of integer group-type codes, such as "1,3". int.Parse
        // throws on any non-numeric entry, including an empty string.
        var reportGroupTypes = types.Split(",").Select(a => (ReportGroupType)int.Parse(a)).ToArray();

        var results = new List<TopGroupsReportsResult>();

        foreach (var type in reportGroupTypes)
        {
            // A report query is built for each type, so the team and user filters are applied to
            // each type separately.
            var reportQuery = await _analyticsService.CreateReportQueryAsync(type, teamId, userIds, cancellationToken);

            if (!reportQuery.GroupType.HasValue)
                throw new InvalidOperationException("CommonReportQuery.GroupType must not be null.");

            // Each type fetches startAt + maxResultCount rows because paging happens only after
            // merging. For example, with startAt 10 and maxResultCount 5, each type returns its
            // top 15. Any group ranked 10 to 14 overall must be among its own type's top 15.
            var result = await _topGroupsReports.GetAsync(
                    new GetTopGroupsQuery(
                        from.ToDate(),
                        to.ToDate(),
                        AnalyticsService.ParseDaysOfWeek(daysOfWeek),
                        AnalyticsService.ParseHoursOfDay(hoursOfDay),
                        startAt + maxResultCount,
                        reportQuery),
                    cancellationToken);

            results.Add(result);
        }

        // This grand total over all types is passed to every row built below.
        var totalHours = results.Sum(a => a.TotalHours);

        // Rows from all types are merged and ordered by hours before Skip and Take, so the page
        // comes from the combined ranking rather than from any single type.
        var groupsWithKeyHashes = results
            .SelectMany(a => a.GroupReportResults)
            .OrderByDescending(a => a.TotalHours)
            .Select(a => (Group: a, KeyHash: ReportHelper.CreateKeyHash(a.Key)))
            .Skip(startAt)
            .Take(maxResultCount)
            .ToArray();

        // Each key uses the schema of its own group's type, since rows of several types share this
        // array. The array keeps the same order as groupsWithKeyHashes.
        var categoryGroupKeys = groupsWithKeyHashes.Select(a => new CategoryGroupKey(ReportGroupTypeMap.GetSchemaName(a.Group.ReportGroupType), a.KeyHash)).ToArray();

        var categoryGroups = await _categoryDatabase.GetCategoryGroupsAsync(categoryGroupKeys, cancellationToken);

        // Keyed by schema and hash, so the same key text under two schemas keeps each its own folder.
        var groupFolderIds = categoryGroups.ToDictionary(a => a.CategoryGroupKey, a => (int?)a.CategoryId);

        return groupsWithKeyHashes.Select((a, i) =>
        {
            // Index i pairs each row with the key built from it at the same position, so a missing
            // category yields a null folder id.
            var folderId = groupFolderIds.GetValueOrDefault(categoryGroupKeys[i]);

            // Rows carry their own group type and the combined totalHours rather than a per-type
            // total.
            return new GroupReportViewModel(a.Group, folderId, a.Group.ReportGroupType, totalHours);
        }).ToArray();
    }

    [Authorize]
    [HttpGet]
    [Route("getGroupsInServerFolder")]
    public async Task<GroupReportViewModel[]> GetGroupsInServerFolder(string folderName, string from, string to, int? teamId, string[] userIds, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        // folderName arrives URL-encoded in the query string and is decoded before it is used for
        // the category lookup.
        var folderNameDecoded = QueryStringHelper.UrlDecode(folderName);

        var result = await _categoriesReportService.GetGroupsInCategoryAsync(folderNameDecoded, from, to, teamId, userIds, daysOfWeek, hoursOfDay, cancellationToken);

        return result;
    }

    [Authorize]
    [HttpGet]
    [Route("getFolders")]
    public async Task<CategoriesReportViewModel> GetFolders(string from, string to, int? teamId, string[] userIds, string daysOfWeek, string hoursOfDay, CancellationToken cancellationToken)
    {
        // The service result is returned unchanged.
        var result = await _categoriesReportService.GetFoldersAsync(from, to, teamId, userIds, daysOfWeek, hoursOfDay, cancellationToken);

        return result;
    }
}
