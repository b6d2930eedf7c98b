/*
 * Tests the named UI requests posted to ui-api/requests/{name}. Each test starts its own server
 * from settings.json assignments and timelines, signs in as alice and checks the parsed JSON
 * answer. The workplace tests share one data set, and the Location and Summary helpers flatten a
 * report into short strings with whole hours, so one Assert.Equal can compare a whole day or a
 * whole summary.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class UiRequestTests
{
    /// <summary>
    /// Posts the body as UTF-8 JSON and parses the response body without checking the status code.
    /// </summary>
    private static async Task<JToken> SendAsync(HttpClient client, string name, string body = "") =>
        JToken.Parse(await (await client.PostAsync($"ui-api/requests/{name}", new StringContent(body, Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());

    [Fact]
    public async Task Productivity_and_categories_are_defined_by_the_assignments()
    {
        // Three settings cases. With no assignments, both flags are false. One application
        // assignment, written with the type as the string "Applications", sets only productivity.
        // Adding a groupType 3 entry with a categoryId also sets categories, and there the
        // application type is given as the number 1.
        foreach (var (assignments, expected) in new[]
                 {
                     ("[]", (false, false)),
                     ("""[{"groupType":"Applications","key":"word","productivity":"Productive"}]""", (true, false)),
                     ("""[{"groupType":1,"key":"word","productivity":"Productive"},{"groupType":3,"key":"a.pdf","categoryId":2}]""", (true, true))
                 })
        {
            // In the $$$ raw string, single and double braces are literal JSON, and only
            // {{{assignments}}} is interpolated. A fresh server starts for each case, so the
            // settings never mix.
            using var server = new TestServer().WithUser(1, "alice").WithFile("settings.json", $$$"""{"productivity":{"assignments":{{{assignments}}}}}""").Start();
            using var client = await server.SignInAsync("alice");

            var response = await SendAsync(client, "GetIsProductivityDefinedRequest");
            // The two flags are compared as one tuple, so a failure shows both values together.
            Assert.Equal(expected, ((bool)response["isProductivityDefined"]!, (bool)response["isCategoriesDefined"]!));
        }
    }

    /// <summary>
    /// Alice: Monday 9-17 in the office (HQ), Tuesday 8-12 at home, Wednesday 8-16 in the office
    /// until 12. Word (productive) Monday 9-12 and Wednesday 13-14, a game (unproductive) Monday
    /// 12-13.
    /// </summary>
    private static TestServer StartWithWorkplaces(string assignments) =>
        new TestServer().WithUser(1, "alice")
            .WithFile("settings.json", $$$"""{"workplaces":{"officeLocations":["HQ"]},"productivity":{"assignments":{{{assignments}}}}}""")
            .WithTimeline("usage", 1, "CyveTor/ComputerUsage",
                ("2026-12-07T09:00:00+01:00", "2026-12-07T17:00:00+01:00", "Active"),
                ("2026-12-08T08:00:00+01:00", "2026-12-08T12:00:00+01:00", "Active"),
                ("2026-12-09T08:00:00+01:00", "2026-12-09T16:00:00+01:00", "Active"))
            .WithTimeline("locations", 1, "CyveTor/Locations",
                ("2026-12-07T08:30:00+01:00", "2026-12-07T18:00:00+01:00", "HQ"),
                ("2026-12-08T08:00:00+01:00", "2026-12-08T12:00:00+01:00", "Home"),
                ("2026-12-09T08:00:00+01:00", "2026-12-09T12:00:00+01:00", "HQ"))
            .WithTimeline("applications", 1, "CyveTor/Applications",
                ("2026-12-07T09:00:00+01:00", "2026-12-07T12:00:00+01:00", "word"),
                ("2026-12-07T12:00:00+01:00", "2026-12-07T13:00:00+01:00", "game"),
                ("2026-12-09T13:00:00+01:00", "2026-12-09T14:00:00+01:00", "word"))
            .Start();

    /// <summary>
    /// Returns "-" for a day without time at that kind of place. Otherwise it prints whole hours
    /// and the start and end hours, using integer division. For example, 14400 seconds, minutes of
    /// day 480 and 720, and 100 become "4h 8-12 100%". A null percent prints as a bare "%".
    /// </summary>
    private static string Location(JToken location) => location.Type == JTokenType.Null
        ? "-"
        : $"{(long)location["activityTime"]!["seconds"]! / 3600}h {(int)location["startTime"]!["minutesOfDay"]! / 60}-{(int)location["endTime"]!["minutesOfDay"]! / 60} {(decimal?)location["productivityPercent"]}%";

    /// <summary>
    /// Prints workingDays, workingDaysOnlyInOffice and multipleLocationDays, then activity,
    /// productive and unproductive time in whole hours, then the productivity percent.
    /// </summary>
    private static string Summary(JToken summary) =>
        $"{summary["workingDays"]} {summary["workingDaysOnlyInOffice"]} {summary["multipleLocationDays"]} {(long)summary["activityTime"]!["seconds"]! / 3600}h " +
        $"{(long)summary["productiveTime"]!["seconds"]! / 3600}h {(long)summary["unproductiveTime"]!["seconds"]! / 3600}h {(decimal)summary["productivityPercent"]!}%";

    [Fact]
    public async Task Workplace_report_splits_each_day_into_office_and_remote_time()
    {
        using var server = StartWithWorkplaces("""[{"groupType":1,"key":"word","productivity":"Productive"},{"groupType":1,"key":"game","productivity":"Unproductive"}]""");
        using var client = await server.SignInAsync("alice");

        // Asks for alice's report over Monday 7 to Wednesday 9 December, both days included.
        var report = await SendAsync(client, "GetWorkplaceReportRequest", """{"userId":1,"from":"2026-12-07","to":"2026-12-09"}""");

        // Days come newest first. On Monday all 8 active hours fall inside the HQ visit, and 3
        // productive out of 4 rated hours gives 75%. Tuesday is all at home, with no application
        // use, so it shows 0%. On Wednesday HQ covers 8-12, and the remaining 12-16 counts as
        // remote, where Word 13-14 gives 100%.
        Assert.Equal(
            ["2026-12-09 4h 8-12 0% 4h 12-16 100%", "2026-12-08 - 4h 8-12 0%", "2026-12-07 8h 9-17 75% -"],
            report["days"]!.Select(a => $"{a["date"]} {Location(a["office"]!)} {Location(a["remote"]!)}"));
        // Office covers two days, Monday and Wednesday. Only Monday is spent entirely in the
        // office, and Wednesday uses two places. That gives 8 + 4 = 12 hours, with 3 hours of Word
        // and 1 hour of the game, which is 3 / (3 + 1) = 75%.
        Assert.Equal("2 1 1 12h 3h 1h 75%", Summary(report["office"]!));
        // Remote covers Tuesday and Wednesday, with 4 + 4 = 8 hours. Only Tuesday is entirely
        // remote, and the single rated hour is Word on Wednesday, so the percent is 100%.
        Assert.Equal("2 1 1 8h 1h 0h 100%", Summary(report["remote"]!));

        // An unknown user id and a range whose from date is after its to date both give an empty
        // report with zeroed summaries, not an error.
        foreach (var body in new[] { """{"userId":9,"from":"2026-12-07","to":"2026-12-09"}""", """{"userId":1,"from":"2026-12-10","to":"2026-12-09"}""" })
        {
            var empty = await SendAsync(client, "GetWorkplaceReportRequest", body);
            Assert.Empty(empty["days"]!);
            Assert.Equal("0 0 0 0h 0h 0h 0%", Summary(empty["office"]!));
            Assert.Equal("0 0 0 0h 0h 0h 0%", Summary(empty["remote"]!));
        }
    }

    [Fact]
    public async Task Without_productivity_assignments_days_have_no_productivity_percent()
    {
        using var server = StartWithWorkplaces("[]");
        using var client = await server.SignInAsync("alice");

        var report = await SendAsync(client, "GetWorkplaceReportRequest", """{"userId":1,"from":"2026-12-07","to":"2026-12-07"}""");

        // With no assignments the percent is null and prints as a bare "%", while hours and times
        // still appear.
        Assert.Equal("8h 9-17 %", Location(report["days"]![0]!["office"]!));
        // The summary's percent falls back to 0 instead of null, and no time counts as productive
        // or unproductive.
        Assert.Equal("1 1 0 8h 0h 0h 0%", Summary(report["office"]!));
    }

    [Fact]
    public async Task Requests_need_a_signed_in_user_and_a_known_name()
    {
        using var server = new TestServer().WithUser(1, "alice").Start();
        using var client = await server.SignInAsync("alice");

        // Server.Client sends no token, so it gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.PostAsync("ui-api/requests/GetIsProductivityDefinedRequest", null)).StatusCode);
        // An unknown request name gives 404 even for a signed-in user.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("ui-api/requests/GetNothingRequest", null)).StatusCode);
    }
}
