/*
 * Immutable records for Office 365 calendar data; the Dto records map camelCase JSON names for
 * System.Text.Json, and Start is built from a StartDto.
 */
using System;
using System.Text.Json.Serialization;

namespace CyveTor.Office365Calendar.Models;

public record LocationDto([property: JsonPropertyName("displayName")] string DisplayName);

public record Office365Calendar(
    string Id,
    string Name,
    string Color,
    bool IsDefault);

public record Office365CalendarItemStartEnd(
    DateTimeOffset StartTime,
    DateTimeOffset EndTime);

public record Office365TimeZone(
    string TimeZone);

/// <summary>
/// Reads TimeZone from a JSON property named "value".
/// </summary>
public record Office365TimeZoneDto(
    [property: JsonPropertyName("value")]
    string TimeZone);

public record Start(DateTime DateTime, string TimeZone)
{
    /// <summary>
    /// Maps fields one to one, and a null dto throws NullReferenceException.
    /// </summary>
    public static Start FromDto(StartDto dto) => new(dto.DateTime, dto.TimeZone);
}

public record StartDto(
    [property: JsonPropertyName("dateTime")]
    DateTime DateTime,
    [property: JsonPropertyName("timeZone")]
    string TimeZone);
