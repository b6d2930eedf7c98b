namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

/// <summary>
/// The hours per server folder; CategoriesDefined is false when there is no folder at all.
/// </summary>
public record CategoriesReportViewModel(bool CategoriesDefined, CategoryReportItem[] Categories, double TotalHours);

/// <summary>
/// A server folder's hours and their share (0 to 100) of the report's total hours.
/// </summary>
public record CategoryReportItem(string DisplayKey, string DisplayKeyId, string DisplayName, string? Color, double TotalHours, double HourPercentage);
