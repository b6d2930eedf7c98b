using System;
using System.Text.Json.Serialization;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The DTO for the ending of a <see cref="CalendarItemDto"/>
/// </summary>
/// <param name="DateTime">The date and time of the item's end</param>
/// <param name="TimeZone">The time zone of the end date</param>
public record EndDto(
    [property: JsonPropertyName("dateTime")]
    DateTime DateTime,

    [property: JsonPropertyName("timeZone")]
    string TimeZone
);
