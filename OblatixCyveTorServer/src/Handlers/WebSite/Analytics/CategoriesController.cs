/*
 * Exposes endpoints for categories, called server folders in the routes. The reads list every
 * category, list the default set plus a fixed Neutral entry, or fetch one by name. The writes
 * assign a report group to a folder, clear that assignment, rename a folder or delete one. Each
 * write first checks ModifyNotAllowed and returns without doing anything when that holds, then
 * asserts EditServerFolders before touching the database. Group keys pair the type's schema name
 * with a hash of displayKey, so set and clear reach the same key for the same type and displayKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Categories;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;
public class CategoryViewModel
{
    public int CategoryId { get; set; }
    public string Name { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Order is 0 unless given; only GetDefaults supplies it, for sorting.
    /// </summary>
    public CategoryViewModel(int categoryId, string name, int order = 0)
    {
        CategoryId = categoryId;
        Name = name;
        Order = order;
    }
}

[Route("ui-api/analytics/serverFolders")]
public class ServerFoldersController : Controller
{
    private readonly ICategoryDatabase _categoryDatabase;
    private readonly IAuthorizer _authorizer;

    public ServerFoldersController(ICategoryDatabase categoryDatabase, IAuthorizer authorizer)
    {
        _categoryDatabase = categoryDatabase;
        _authorizer = authorizer;
    }

    [Authorize]
    [HttpGet]
    [Route("getAll")]
    public async Task<object> GetAll(CancellationToken cancellationToken)
    {
        var categories = await _categoryDatabase.GetAllCategoriesAsync(cancellationToken);

        // Every entry here keeps the default Order of 0.
        return categories.Select(a => new CategoryViewModel(a.CategoryId, a.Name));
    }

    [Authorize]
    [HttpGet]
    [Route("getDefaults")]
    public async Task<object> GetDefaults(CancellationToken cancellationToken)
    {
        var categories = await _categoryDatabase.GetAllCategoriesAsync(cancellationToken);

        // A stored category is kept when its name matches a default name, ignoring case. The name
        // and order returned come from the default entry, not from the stored category.
        List<CategoryViewModel> result = categories
            .Where(a => DefaultCategories.GetNames().Contains(a.Name, StringComparer.InvariantCultureIgnoreCase))
            .Select(a =>
                new CategoryViewModel(
                    a.CategoryId,
                    DefaultCategories.GetByName(a.Name).Name,
                    DefaultCategories.GetByName(a.Name).Order)
                ).ToList();

        // Neutral is always added with id 0 and order 5, whatever is stored. OrderBy is stable, so
        // entries with equal order keep their list order.
        result.Add(new CategoryViewModel(0, "Neutral", 5));

        return result.OrderBy(a => a.Order);
    }

    [Authorize]
    [HttpGet]
    [Route("getSingle")]
    public async Task<object> GetSingle(string displayKey, CancellationToken cancellationToken)
    {
        var categories = await _categoryDatabase.GetAllCategoriesAsync(cancellationToken);

        // displayKey is URL-decoded before a case-insensitive match. Single throws when no
        // category or more than one category matches.
        return (categories.Select(a => new CategoryViewModel(a.CategoryId, a.Name))).Single(a =>
            a.Name.Equals(QueryStringHelper.UrlDecode(displayKey), StringComparison.InvariantCultureIgnoreCase));
    }

    [Authorize]
    [HttpPost]
    [Route("setServerFolder")]
    public async Task<CategoryViewModel> SetServerFolder(string folderName, int type, string displayKey, string name)
    {
        // When the caller holds ModifyNotAllowed, the method returns null instead of raising an
        // error.
        var readOnly = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);
        if (readOnly)
            return null;

        await _authorizer.AssertAuthorizationAsync(Operation.EditServerFolders, CancellationToken.None);

        // In an unchecked context the byte cast keeps only the low 8 bits of type, so 257 maps to
        // the same group type as 1.
        var schemaName = ReportGroupTypeMap.GetSchemaName((ReportGroupType)(byte)type);
        var group = CategoryGroup.CreateNew(new CategoryGroupKey(schemaName, ReportHelper.CreateKeyHash(displayKey)), displayKey, name, (ReportGroupType)(byte)type);

        var category = await _categoryDatabase.SetCategoryAsync(new[] { group }, folderName, CancellationToken.None);

        return new CategoryViewModel(category.CategoryId, category.Name);
    }

    [Authorize]
    [HttpPost]
    [Route("clearServerFolder")]
    public async Task ClearServerFolder(int type, string displayKey)
    {
        var readOnly = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);
        if (readOnly)
            return;

        await _authorizer.AssertAuthorizationAsync(Operation.EditServerFolders, CancellationToken.None);

        var schemaName = ReportGroupTypeMap.GetSchemaName((ReportGroupType)(byte)type);
        var key = new CategoryGroupKey(schemaName, ReportHelper.CreateKeyHash(displayKey));

        // The key is built exactly as in SetServerFolder, so clearing reaches the same assignment.
        await _categoryDatabase.ClearCategoryAsync(new[] { key }, CancellationToken.None);
    }

    [Authorize]
    [HttpPost]
    [Route("updateServerFolder")]
    public async Task UpdateServerFolder(string displayKey, string newName)
    {
        var readOnly = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);
        if (readOnly)
            return;

        await _authorizer.AssertAuthorizationAsync(Operation.EditServerFolders, CancellationToken.None);

        var categories = await _categoryDatabase.GetAllCategoriesAsync(CancellationToken.None);

        // displayKey here is a folder name. It is trimmed and matched ignoring case, and newName
        // is passed on as given. If nothing matches, nothing happens; more than one match makes
        // SingleOrDefault throw.
        var category = categories.SingleOrDefault(a => a.Name.Equals(displayKey.Trim(), StringComparison.InvariantCultureIgnoreCase));
        if (category != null)
            await _categoryDatabase.UpdateCategoryAsync(category.SetName(newName), CancellationToken.None);
    }

    [Authorize]
    [HttpPost]
    [Route("deleteServerFolder")]
    public async Task DeleteServerFolder(string displayKey)
    {
        var readOnly = await _authorizer.IsAuthorizedAsync(Operation.ModifyNotAllowed, CancellationToken.None);
        if (readOnly)
            return;

        await _authorizer.AssertAuthorizationAsync(Operation.EditServerFolders, CancellationToken.None);

        var categories = await _categoryDatabase.GetAllCategoriesAsync(CancellationToken.None);

        // The lookup works as in UpdateServerFolder, and the delete then goes by the matched
        // category's id.
        var category = categories.SingleOrDefault(a => a.Name.Equals(displayKey.Trim(), StringComparison.InvariantCultureIgnoreCase));
        if (category != null)
            await _categoryDatabase.DeleteCategoryAsync(category.CategoryId, CancellationToken.None);
    }
}
