using System.Text.Json.Serialization;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The DTO for a calendar, with the Graph fields that <see cref="Office365Calendar"/> holds.
/// </summary>
/// <param name="Id">The ID of the calendar</param>
/// <param name="Name">The calendar's name</param>
/// <param name="Color">The calendar's color theme</param>
/// <param name="IsDefault">Determine whether this is the user's default calendar</param>
public record CalendarDto(
    [property: JsonPropertyName("id")]
    string Id,

    [property: JsonPropertyName("name")]
    string Name,

    [property: JsonPropertyName("color")]
    string Color,

    [property: JsonPropertyName("isDefaultCalendar")]
    bool IsDefault
);
