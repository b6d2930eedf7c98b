/*
 * Holds a time zone name mapped to the JSON property "value".
 */
using System.Text.Json.Serialization;

namespace CyveTor.Server.Plugins.Office365Calendar.DataAccess;

public record Office365TimeZoneDto(string TimeZone)
{
    [JsonPropertyName("value")]
    public string TimeZone { get; init; } = TimeZone;
}
