/*
 * Checks library types on their own: the calendar DTOs read Graph-style JSON names and convert to
 * model records, time zone DTOs from two namespaces both read a value property, and the sub-domain
 * validator accepts and rejects sample names.
 */
using System.Text.Json;
using CyveTor.Office365Calendar.Models;
using CyveTor.Server.Plugins.Scoro.Settings;
using PluginTimeZoneDto = CyveTor.Server.Plugins.Office365Calendar.DataAccess.Office365TimeZoneDto;

namespace CyveTorServer.Tests;

public class LibrariesTests
{
    [Fact]
    public void Graph_json_names_fill_the_calendar_dtos_and_convert()
    {
        // The @odata.nextLink name must land in NextPage, and the nested start, end and location
        // objects must land in their DTOs.
        var items = JsonSerializer.Deserialize<GetCalendarItemsResponse>("""
            {"@odata.nextLink":"https://graph/next","value":[{"id":"1","categories":["Work"],"subject":"Planning",
             "start":{"dateTime":"2026-12-14T09:00:00","timeZone":"UTC"},"end":{"dateTime":"2026-12-14T10:30:00","timeZone":"Europe/Prague"},
             "location":{"displayName":"Room 4"},"isAllDay":true}]}
            """)!;
        var calendars = JsonSerializer.Deserialize<GetCalendarResponse>("""
            {"value":[{"id":"c1","name":"Calendar","color":"auto","isDefaultCalendar":true}]}
            """)!;

        Assert.Equal("https://graph/next", items.NextPage);
        var item = items.Value.Single();
        Assert.Equal(("1", "Planning", true), (item.Id, item.Subject, item.IsAllDay));
        // FromDto keeps the date-time as given and the time zone name as a plain string, and the
        // records compare by value.
        Assert.Equal(new Start(new DateTime(2026, 12, 14, 9, 0, 0), "UTC"), Start.FromDto(item.Start));
        Assert.Equal(new End(new DateTime(2026, 12, 14, 10, 30, 0), "Europe/Prague"), End.FromDto(item.End));
        Assert.Equal(new Location("Room 4"), Location.FromDto(item.Location));
        Assert.Equal(new CalendarDto("c1", "Calendar", "auto", true), calendars.Value.Single());
    }

    [Fact]
    public void Location_from_a_null_dto_is_null_while_end_from_null_throws()
    {
        Assert.Null(Location.FromDto(null));
        // Location accepts a null dto and End does not; the test pins both behaviours.
        Assert.Throws<NullReferenceException>(() => End.FromDto(null!));
    }

    [Fact]
    public void Time_zone_dtos_read_the_value_property()
    {
        Assert.Equal("W. Europe Standard Time", JsonSerializer.Deserialize<PluginTimeZoneDto>("""{"value":"W. Europe Standard Time"}""")!.TimeZone);
        Assert.Equal("UTC", JsonSerializer.Deserialize<Office365TimeZoneDto>("""{"value":"UTC"}""")!.TimeZone);
    }

    /// <summary>
    /// Letters, digits, hyphens and mixed case pass; an empty string, null, a trailing newline, a
    /// dot and a space fail.
    /// </summary>
    [Theory]
    [InlineData("acme", true)]
    [InlineData("my-Company-2", true)]
    [InlineData("", false)]
    [InlineData(null, false)]
    [InlineData("acme\n", false)]
    [InlineData("acme.example", false)]
    [InlineData("my company", false)]
    public void Sub_domain_rules(string? subDomain, bool valid)
    {
        Assert.Equal(valid, SubDomainValidator.IsValid(subDomain));
    }
}
