/*
 * Checks the two setup flows an administrator uses to prepare tracker settings. The current flow
 * answers a JSON file as a download and stores a copy under deployment.content; the obsolete flow
 * answers XML and stores under deployment.file. In both, stored passwords differ from the plain
 * text sent and reads answer them as null. The account check answers 0 for success, 1 for invalid
 * and 2 for locked, while the obsolete check answers true or false. Screenshot settings change
 * through query parameters, except under OpenID Connect.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class SetupTests
{
    [Fact]
    public async Task Setup_post_answers_and_stores_the_tracker_file_and_get_clears_its_password()
    {
        using var server = new TestServer().WithUser(1, "admin", isAdministrator: true)
            .WithFile("settings.json", """{"authentication":{"type":"Windows"}}""").Start();
        using var admin = await server.SignInAsync("admin");

        // ServerUrl carries surrounding spaces that come back trimmed, and UpdateClientPassword
        // makes the posted password be stored.
        var response = await admin.PostFormAsync("ui-api/setup",
            ("DataFolderOption", "custom"), ("DataFolder", @"D:\Data"), ("ServerUrl", " http://srv:8080 "),
            ("ClientUsername", @"DOM\joe"), ("ClientPassword", "pw"), ("UpdateClientPassword", "true"));

        Assert.Equal("attachment; filename=CyveTorTrackerSettings.json", response.Content.Headers.ContentDisposition!.ToString());
        var file = JObject.Parse(await response.Content.ReadAsStringAsync());
        // The download holds the trimmed URL, the account and the custom data folder that
        // DataFolderOption selects.
        Assert.Equal(("http://srv:8080", @"DOM\joe", @"D:\Data"), ((string)file["server"]!["url"]!, (string)file["server"]!["username"]!, (string)file["paths"]!["dataDir"]!));

        var stored = JObject.Parse(server.ReadFile("settings.json"))["deployment"]!["content"]!;
        Assert.Equal(@"DOM\joe", (string)stored["server"]!["username"]!);
        Assert.NotEqual("pw", (string)stored["server"]!["password"]!);

        var get = await admin.GetJsonAsync("ui-api/setup");
        Assert.Equal("http://srv:8080", (string)get["server"]!["url"]!);
        // The read-back keeps the URL but answers the password as null.
        Assert.Equal(JTokenType.Null, get["server"]!["password"]!.Type);

        // Keeping the stored password, checking a domain account: no domain here, so Invalid.
        Assert.Equal("1", await admin.CheckUserAsync(@"DOM\joe"));
    }

    [Fact]
    public async Task Check_user_answers_success_locked_or_invalid_for_cyvetor_users()
    {
        using var server = new TestServer().WithUser(1, "admin", isAdministrator: true).WithUser(2, "Joe").WithUser(3, "locked", lockSecret: "s").Start();
        using var admin = await server.SignInAsync("admin");

        // Names match regardless of case, a locked account answers 2, and unknown or empty names
        // answer 1.
        Assert.Equal("0", await admin.CheckUserAsync("JOE"));
        Assert.Equal("2", await admin.CheckUserAsync("locked"));
        Assert.Equal("1", await admin.CheckUserAsync("nobody"));
        Assert.Equal("1", await admin.CheckUserAsync(""));
    }

    [Fact]
    public async Task Setup_obsolete_post_answers_xml_with_bom_stores_protected_passwords_and_get_resets_them()
    {
        using var server = new TestServer().WithUser(1, "admin", isAdministrator: true).Start();
        using var admin = await server.SignInAsync("admin");

        // The form exercises trimming of the license name and the password, repeated weekday
        // fields, an applications list with blank lines and stray spaces, and a custom logon
        // account.
        var response = await admin.PostFormAsync("ui-api/setup-obsolete",
            ("licenseType", "license"), ("licenseName", " Acme "), ("licenseKey", "ABC-123"), ("serverUrl", "http://srv"),
            ("publishTagTimeline", "true"), ("publishApplicationsTimeline", "true"), ("publishInterval", "120"),
            ("loadTagsFromServerOption", "Strict"), ("password", " dbpw "), ("hideIcon", "true"), ("showAwayView", "true"),
            ("trackingScheduleEnabled", "true"), ("trackingScheduleWeekdays", "1"), ("trackingScheduleWeekdays", "2"),
            ("trackingScheduleFrom", "8:00"), ("trackingScheduleTo", "16:30"),
            ("applicationTracking", "only"), ("applicationsList", "word.exe\n\n excel.exe \r\n"), ("webSiteTracking", "all"),
            ("logOnAs", "custom"), ("clientUsername", @"DOM\joe"), ("clientPassword", "cpw"), ("updateClientPassword", "true"), ("updatePassword", "true"));

        var bytes = await response.Content.ReadAsByteArrayAsync();
        Assert.Equal("attachment; filename=CyveTorSettings.xml", response.Content.Headers.ContentDisposition!.ToString());
        // The download begins with the UTF-8 byte order mark, followed by an XML declaration.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        var xml = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
        Assert.StartsWith("<?xml", xml);
        // The license element joins the trimmed name and the key with a newline.
        Assert.Contains("<Value>Acme\nABC-123</Value>", xml);

        var stored = JObject.Parse(server.ReadFile("settings.json"))["deployment"]!["file"]!;
        Assert.False(string.IsNullOrEmpty((string?)stored["server"]!["password"]));
        Assert.NotEqual("cpw", (string)stored["server"]!["password"]!);
        Assert.NotEqual("dbpw", (string)stored["database"]!["password"]!);
        // Strict tag loading is stored as 2.
        Assert.Equal(2, (int)stored["server"]!["approveTagsType"]!);
        // Showing the away view stores the coming-from-away notification as off.
        Assert.False((bool)stored["privacyAndNotifications"]!["comingFromAwayNotification"]!);
        // Publishing both timelines stores two entries, the first with home server and the second
        // with none.
        Assert.Equal(new[] { "server", null }, stored["server"]!["timelines"]!.Select(a => (string?)a["home"]));
        // Each chosen weekday gets the same interval, and 8:00 is padded to 08:00.
        Assert.Equal(
            """[{"dayOfWeek":1,"enabled":[{"from":"08:00","to":"16:30"}]},{"dayOfWeek":2,"enabled":[{"from":"08:00","to":"16:30"}]}]""",
            stored["tracking"]!["schedule"]!["days"]!.ToString(Newtonsoft.Json.Formatting.None));
        // Blank lines are dropped and the other lines are trimmed.
        Assert.Equal(new[] { "word.exe", "excel.exe" }, stored["tracking"]!["trackingLists"]!["processWhitelist"]!.Select(a => (string)a!));

        var get = await admin.GetJsonAsync("ui-api/setup-obsolete");
        Assert.Equal(JTokenType.Null, get["password"]!.Type);
        Assert.Equal(JTokenType.Null, get["servers"]![0]!["password"]!.Type);
        Assert.Equal(@"DOM\joe", (string)get["servers"]![0]!["username"]!);
        Assert.Equal(120, (int)get["timelinePublisher"]!["publishInterval"]!);
        // hideIcon set to true reads back as show false.
        Assert.False((bool)get["trayIcon"]!["show"]!);

        // Saved again as reloaded (database password blank, not updated): the stored one is kept.
        await admin.PostFormAsync("ui-api/setup-obsolete", ("serverUrl", "http://srv"), ("password", ""));
        // With updatePassword absent, the blank password leaves the stored one in place.
        Assert.False(string.IsNullOrEmpty((string?)JObject.Parse(server.ReadFile("settings.json"))["deployment"]!["file"]!["database"]?["password"]));

        // The account check takes its password in the body; no domain here, so false.
        var check = await admin.PostFormAsync("ui-api/setup-obsolete/checkUser", ("clientUsername", @"DOM\joe"), ("clientPassword", "pw"), ("updateClientPassword", "true"));
        Assert.Equal("false", await check.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Screenshots_settings_are_enabled_and_disabled_except_under_openid_connect()
    {
        using (var server = new TestServer().WithUser(1, "admin", isAdministrator: true).Start())
        {
            using var admin = await server.SignInAsync("admin");
            // Enabling with a custom path and a day limit stores both.
            await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=30", null);
            Assert.Equal("""{"enabled":true,"dir":"/shots","keepDays":30}""", (await admin.GetJsonAsync("ui-api/screenshotsSettings")).ToString(Newtonsoft.Json.Formatting.None));

            // Disabling changes only the flag; the path and the limit are kept.
            await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null);
            Assert.Equal("""{"enabled":false,"dir":"/shots","keepDays":30}""", (await admin.GetJsonAsync("ui-api/screenshotsSettings")).ToString(Newtonsoft.Json.Formatting.None));

            // With isPathDefault the path sent is ignored and the directory goes back to null, and
            // without daysLimitValue the limit is cleared too.
            await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/other&isPathDefault=true", null);
            Assert.Equal("""{"enabled":true,"dir":null,"keepDays":null}""", (await admin.GetJsonAsync("ui-api/screenshotsSettings")).ToString(Newtonsoft.Json.Formatting.None));
        }

        const string openId = """{"authentication":{"type":"OpenIdConnect"},"screenshots":{"enabled":true,"dir":"/shots","keepDays":3}}""";
        using (var server = new TestServer().WithUser(1, "admin", isAdministrator: true).WithFile("settings.json", openId).Start())
        {
            using var admin = await server.SignInAsync("admin");
            // Under OpenID Connect the post changes nothing, and the file keeps its exact content.
            // The read answers enabled with no directory or limit, even though the file holds
            // both.
            await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null);
            Assert.Equal("""{"enabled":true,"dir":null,"keepDays":null}""", (await admin.GetJsonAsync("ui-api/screenshotsSettings")).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(openId, server.ReadFile("settings.json"));
        }
    }
}
