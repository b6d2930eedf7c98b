/*
 * Tests the usage ranking at ui-api/analytics/usageAll and the server folders that admins attach
 * to application or document keys. StartWithUsage builds one fixed data set, and UsageAsync
 * reduces each ranked entry to key, hours, share rounded to two places and folder id. The folder
 * tests set folders through setServerFolder and then read them back through the folder listing,
 * the usage ranking or the folder reports. Each test starts a fresh server, so folder ids begin at
 * 1 every time.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class UsageTests
{
    /// <summary>
    /// The range covers the whole of the 7th through the 9th. The test data includes activity on
    /// the 6th and the 10th to show that the edges are cut off.
    /// </summary>
    private const string Range = "from=2026-12-07&to=2026-12-09";

    /// <summary>
    /// Monday 7 to Wednesday 9 December 2026. Applications: chrome 5 h (alice 1, bob 4), word 3.5 h
    /// (alice), excel 2 h (alice 1, bob 1); documents: report 1.5 h (alice). 12 h in all; what lies
    /// outside the days does not count.
    /// </summary>
    private static TestServer StartWithUsage(string settings = """{"teams":[{"id":7,"name":"Dev","userIds":[2]}]}""") =>
        new TestServer().WithUser(1, "alice", isAdministrator: true).WithUser(2, "bob").WithFile("settings.json", settings)
            .WithTimeline("alice-apps", 1, "CyveTor/Applications",
                ("2026-12-07T09:00:00+01:00", "2026-12-07T11:00:00+01:00", "word"),
                ("2026-12-07T13:00:00+01:00", "2026-12-07T14:00:00+01:00", "chrome"),
                ("2026-12-08T09:00:00+01:00", "2026-12-08T10:30:00+01:00", "word"),
                ("2026-12-09T15:00:00+01:00", "2026-12-09T16:00:00+01:00", "excel"),
                ("2026-12-10T09:00:00+01:00", "2026-12-10T12:00:00+01:00", "word"))
            .WithTimeline("bob-apps", 2, "CyveTor/Applications",
                ("2026-12-06T22:00:00+01:00", "2026-12-07T02:00:00+01:00", "chrome"),
                ("2026-12-07T09:00:00+01:00", "2026-12-07T11:00:00+01:00", "chrome"),
                ("2026-12-09T10:00:00+01:00", "2026-12-09T11:00:00+01:00", "excel"))
            .WithTimeline("alice-docs", 1, "CyveTor/Documents",
                ("2026-12-07T09:00:00+01:00", "2026-12-07T10:00:00+01:00", "report"),
                ("2026-12-08T09:00:00+01:00", "2026-12-08T09:30:00+01:00", "report"))
            .WithTimeline("alice-usage", 1, "CyveTor/ComputerUsage", ("2026-12-07T08:00:00+01:00", "2026-12-07T18:00:00+01:00", "Active"))
            .Start();

    /// <summary>
    /// The hour share is rounded to two places, so 5 of 12 hours compares as 41.67. A missing
    /// folderId becomes null.
    /// </summary>
    private static async Task<(string Key, double Hours, double Share, int? Folder)[]> UsageAsync(HttpClient client, string query) =>
        (await client.GetJsonAsync($"ui-api/analytics/usageAll?{Range}&{query}"))
        .Select(a => ((string)a["displayKey"]!, (double)a["totalHours"]!, Math.Round((double)a["hourPercentage"]!, 2), (int?)a["folderId"])).ToArray();

    [Fact]
    public async Task Server_folders_are_set_listed_found_renamed_cleared_and_deleted()
    {
        using var server = StartWithUsage();
        using var admin = await server.SignInAsync("alice");
        const string folders = "ui-api/analytics/serverFolders";

        // The first folder gets categoryId 1 and order 0, and the response body is that folder's
        // JSON.
        Assert.Equal("""{"categoryId":1,"name":"Work","order":0}""",
            (await (await admin.PostAsync($"{folders}/setServerFolder?folderName=Work&type=1&displayKey=word&name=Word", null)).Content.ReadAsStringAsync()));
        await admin.PostAsync($"{folders}/setServerFolder?folderName=very%20PRODUCTIVE&type=1&displayKey=chrome&name=Chrome", null);
        // A second folder name gets the next id, 2, and keeps its mixed case exactly as given.
        Assert.Equal("""[{"categoryId":1,"name":"Work","order":0},{"categoryId":2,"name":"very PRODUCTIVE","order":0}]""", (await admin.GetJsonAsync($"{folders}/getAll")).ToString(Newtonsoft.Json.Formatting.None));
        // Looking up the folder as "wORK" still finds Work, so the lookup ignores case.
        Assert.Equal(1, (int)(await admin.GetJsonAsync($"{folders}/getSingle?displayKey=wORK"))["categoryId"]!);
        // The defaults differ from getAll in names, orders and which ids appear, so they are not a
        // copy of the stored folders.
        Assert.Equal("""[{"categoryId":2,"name":"Very productive","order":3},{"categoryId":0,"name":"Neutral","order":5}]""", (await admin.GetJsonAsync($"{folders}/getDefaults")).ToString(Newtonsoft.Json.Formatting.None));
        // Word now carries folder 1 in the usage ranking.
        Assert.Equal(1, (await UsageAsync(admin, "types=1&maxResultCount=5")).Single(a => a.Key == "word").Folder);

        // " work " with spaces and different case still finds Work, and renames it to Office.
        await admin.PostAsync($"{folders}/updateServerFolder?displayKey=%20work%20&newName=Office", null);
        Assert.Equal("Office", (string)(await admin.GetJsonAsync($"{folders}/getSingle?displayKey=office"))["name"]!);

        // Clearing removes only the type 1 assignment of word. The folder itself stays until it is
        // deleted.
        await admin.PostAsync($"{folders}/clearServerFolder?type=1&displayKey=word", null);
        Assert.Null((await UsageAsync(admin, "types=1&maxResultCount=5")).Single(a => a.Key == "word").Folder);

        await admin.PostAsync($"{folders}/deleteServerFolder?displayKey=Office", null);
        // A lookup of a deleted folder name answers with 500, not 404.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.GetAsync($"{folders}/getSingle?displayKey=Office")).StatusCode);
        // Only "very PRODUCTIVE" is left.
        Assert.Single(await admin.GetJsonAsync($"{folders}/getAll"));
    }

    [Fact]
    public async Task A_demo_viewer_changes_no_folder_and_a_plain_user_is_refused()
    {
        using (var server = StartWithUsage())
        {
            using var plain = await server.SignInAsync("bob");
            // Bob is not an administrator, so both setting and deleting folders are refused with
            // 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await plain.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=1&displayKey=word&name=Word", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await plain.PostAsync("ui-api/analytics/serverFolders/deleteServerFolder?displayKey=Work", null)).StatusCode);
        }

        // These settings have no teams, only demo mode, and alice is still an administrator.
        using (var server = StartWithUsage("""{"demo":{"enabled":true}}"""))
        {
            using var viewer = await server.SignInAsync("alice");
            var response = await viewer.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=1&displayKey=word&name=Word", null);
            // In demo mode the call succeeds with 204, yet no folder is stored and no
            // categories.json file is written.
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Empty(await viewer.GetJsonAsync("ui-api/analytics/serverFolders/getAll"));
            Assert.False(File.Exists(Path.Combine(server.DataDirectory, "categories.json")));
        }
    }

    [Fact]
    public async Task Usage_of_applications_and_documents_is_ranked_together_with_folders_and_shares()
    {
        using var server = StartWithUsage();
        using var admin = await server.SignInAsync("alice");
        // Report is a document (type 3). On a fresh server it gets folder 1.
        await admin.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=3&displayKey=report&name=Report", null);

        // Applications and documents are ranked together by hours, out of 12 in all. Chrome has 5
        // hours: alice's 1, bob's Monday 2, and 2 of the 4 hours in bob's span that starts on
        // Sunday night. Its share is 5 / 12 = 41.67%. Word has 2 + 1.5 = 3.5 hours, or 29.17%, and
        // report has 1 + 0.5 = 1.5 hours, or 12.5%.
        Assert.Equal(
            [("chrome", 5, 41.67, null), ("word", 3.5, 29.17, null), ("excel", 2, 16.67, null), ("report", 1.5, 12.5, 1)],
            await UsageAsync(admin, "types=1,3&maxResultCount=10"));
        // A types list that is not all numbers gives 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.GetAsync($"ui-api/analytics/usageAll?{Range}&types=1,x&maxResultCount=10")).StatusCode);
    }

    [Fact]
    public async Task The_same_key_as_an_application_and_as_a_document_keeps_each_its_own_folder()
    {
        using var same = new TestServer().WithUser(1, "alice", isAdministrator: true)
            .WithTimeline("apps", 1, "CyveTor/Applications", ("2026-12-07T09:00:00+01:00", "2026-12-07T11:00:00+01:00", "notes"))
            .WithTimeline("docs", 1, "CyveTor/Documents", ("2026-12-07T11:00:00+01:00", "2026-12-07T12:00:00+01:00", "notes")).Start();
        using var alice = await same.SignInAsync("alice");
        await alice.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=1&displayKey=notes&name=Notes", null);
        await alice.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Fun&type=3&displayKey=notes&name=Notes", null);
        // The same key appears once per type, each with its own folder. The shares are 2 / 3 =
        // 66.67% and 1 / 3 = 33.33% of the 3 hours.
        Assert.Equal([("notes", 2, 66.67, 1), ("notes", 1, 33.33, 2)], await UsageAsync(alice, "types=1,3&maxResultCount=10"));
    }

    [Fact]
    public async Task Usage_pages_are_cut_from_the_merged_ranking()
    {
        using var server = StartWithUsage();
        using var admin = await server.SignInAsync("alice");

        // The merged ranking is chrome, word, excel, report. startAt=1 skips chrome, and a page
        // size of 2 gives word and excel.
        Assert.Equal(["word", "excel"], (await UsageAsync(admin, "types=1,3&startAt=1&maxResultCount=2")).Select(a => a.Key));
        // Only one entry exists from position 3 on, so the page is shorter than its size.
        Assert.Equal(["report"], (await UsageAsync(admin, "types=1,3&startAt=3&maxResultCount=2")).Select(a => a.Key));
        // Without maxResultCount the list comes back empty.
        Assert.Empty(await UsageAsync(admin, "types=1,3"));
    }

    [Fact]
    public async Task Usage_counts_only_the_asked_days_hours_team_and_users()
    {
        using var server = StartWithUsage();
        using var admin = await server.SignInAsync("alice");

        // Monday 9:00 to 11:00: word 9-11 and bob's chrome 9-11.
        Assert.Equal([("chrome", 2, 50, null), ("word", 2, 50, null)], await UsageAsync(admin, "types=1&maxResultCount=10&daysOfWeek=1&hoursOfDay=9,10"));
        // Team 7 holds only bob: chrome 2 + 2 hours and excel 1 hour, so 4 / 5 = 80% and 1 / 5 =
        // 20%.
        Assert.Equal([("chrome", 4, 80, null), ("excel", 1, 20, null)], await UsageAsync(admin, "types=1&maxResultCount=10&teamId=7"));
        // An unknown team id gives an empty list, not an error.
        Assert.Empty(await UsageAsync(admin, "types=1&maxResultCount=10&teamId=8"));
        // Alice alone has word 3.5, chrome 1 and excel 1.
        Assert.Equal(["word", "chrome", "excel"], (await UsageAsync(admin, "types=1&maxResultCount=10&userIds=1")).Select(a => a.Key));
        // userIds can repeat in the query, and both users' keys are merged into three entries.
        Assert.Equal(3, (await UsageAsync(admin, "types=1&maxResultCount=10&userIds=1&userIds=2")).Length);
    }

    [Fact]
    public async Task Folder_reports_give_hours_per_folder_and_the_groups_inside_one()
    {
        using var server = StartWithUsage();
        using var admin = await server.SignInAsync("alice");
        // Before any folder is set, categoriesDefined is false.
        Assert.False((bool)(await admin.GetJsonAsync($"ui-api/analytics/usageAll/getFolders?{Range}"))["categoriesDefined"]!);

        await admin.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=1&displayKey=word&name=Word", null);
        await admin.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Work&type=3&displayKey=report&name=Report", null);
        await admin.PostAsync("ui-api/analytics/serverFolders/setServerFolder?folderName=Productive&type=1&displayKey=excel&name=Excel", null);

        var folders = await admin.GetJsonAsync($"ui-api/analytics/usageAll/getFolders?{Range}");
        // The total counts all 12 hours, including keys with no folder, such as chrome.
        Assert.Equal(12, (double)folders["totalHours"]!);
        // Work adds word 3.5 and report 1.5 to get 5 hours, or 41.67% of 12. Productive holds
        // excel's 2 hours with a colour, while Work has none. Chrome is in no folder and is not
        // listed.
        Assert.Equal([("Work", 5.0, 41.67, null), ("Productive", 2.0, 16.67, "#5cb85c")],
            folders["categories"]!.Select(a => ((string)a["displayName"]!, (double)a["totalHours"]!, Math.Round((double)a["hourPercentage"]!, 2), (string?)a["color"])));

        // The folder name is matched without regard to case. Work's members keep their own types,
        // 1 for word and 3 for report.
        var groups = await admin.GetJsonAsync($"ui-api/analytics/usageAll/getGroupsInServerFolder?folderName=work&{Range}");
        Assert.Equal([("word", 3.5, 1), ("report", 1.5, 3)], groups.Select(a => ((string)a["displayKey"]!, (double)a["totalHours"]!, (int)a["groupType"]!)));
        // An unknown folder name gives an empty list.
        Assert.Empty(await admin.GetJsonAsync($"ui-api/analytics/usageAll/getGroupsInServerFolder?folderName=None&{Range}"));
    }
}
