using System.Text.Json.Serialization;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The DTO for a call to get <see cref="CalendarItemDto"/>.
/// </summary>
/// <param name="NextPage">Contains the URL to the next page - there is a maximum amount of items per page that Office365 returns, so we need to be able to retrieve all pages.</param>
/// <param name="Value">The calendar items</param>
public record GetCalendarItemsResponse(
    [property: JsonPropertyName("@odata.nextLink")]
    string NextPage,

    [property: JsonPropertyName("value")]
    CalendarItemDto[] Value
);
