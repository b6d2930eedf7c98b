// Reads a Graph-style answer of calendar items and a time-zone answer through the calendar models,
// then checks the sub-domains given on the command line.
using System.Text.Json;
using CyveTor.Office365Calendar.Models;
using CyveTor.Server.Plugins.Scoro.Settings;
using TimeZoneDto = CyveTor.Server.Plugins.Office365Calendar.DataAccess.Office365TimeZoneDto;

var folder = AppContext.BaseDirectory;

var response = JsonSerializer.Deserialize<GetCalendarItemsResponse>(File.ReadAllText(Path.Combine(folder, "calendar-items.json")))!;
foreach (var dto in response.Value)
{
    var item = new CalendarItem(dto.Id, dto.Categories, dto.Subject, Start.FromDto(dto.Start), End.FromDto(dto.End), Location.FromDto(dto.Location)!, dto.IsAllDay);
    Console.WriteLine($"{item.Subject}: {item.Start.DateTime:yyyy-MM-dd HH:mm} - {item.End.DateTime:yyyy-MM-dd HH:mm} {item.End.TimeZone}, " +
                      $"location {item.Location?.DisplayName ?? "(none)"}, all day {item.IsAllDay}");
}

var timeZone = JsonSerializer.Deserialize<TimeZoneDto>(File.ReadAllText(Path.Combine(folder, "timezone.json")))!;
Console.WriteLine($"Time zone: {timeZone.TimeZone}");

foreach (var subDomain in args)
    Console.WriteLine($"Sub-domain \"{subDomain}\": {(SubDomainValidator.IsValid(subDomain) ? "valid" : "invalid")}");
