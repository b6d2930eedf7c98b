/*
 * Checks that an error report posted by a signed-in user is written as a JSON file in the data
 * directory's errorReports folder and is forwarded to the receiver when a URL is configured. A
 * failure to forward neither loses the report nor fails the request.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class ErrorReportTests
{
    private static (string, string)[] Report(string comment) => [("email", "bob@example.com"), ("comment", comment), ("errorDetails", "at Main()")];

    /// <summary>
    /// A folder that was never created yields no reports, so the Single checks fail on the count
    /// instead of on a missing directory.
    /// </summary>
    private static JObject[] Files(string folder) =>
        Directory.Exists(folder) ? Directory.GetFiles(folder).Select(a => JObject.Parse(File.ReadAllText(a))).ToArray() : [];

    [Fact]
    public async Task A_signed_in_report_is_kept_and_arrives_at_the_receiver_and_an_anonymous_one_is_refused()
    {
        var receiverFolder = Directory.CreateTempSubdirectory("cyvetor-receiver-").FullName;
        // The receiver listens on a free local port and stores what it gets in a fresh temporary
        // folder, so its file can be compared with the server's copy.
        var receiverUrl = $"http://127.0.0.1:{TestServer.FreePort()}";
        await using var receiver = ErrorReportReceiver.Receiver.Start(receiverUrl, receiverFolder);
        using var server = new TestServer().WithUser(1, "bob")
            .WithFile("settings.json", $$$"""{"errorReports":{"url":"{{{receiverUrl}}}/report"}}""").Start();
        using var bob = await server.SignInAsync("bob");

        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.PostFormAsync("ui-api/errorReport", Report("anonymous"))).StatusCode);
        (await bob.PostFormAsync("ui-api/errorReport", Report("It broke"))).EnsureSuccessStatusCode();

        // Both copies must carry the same three fields that the form sent.
        foreach (var report in new[] { Files(Path.Combine(server.DataDirectory, "errorReports")).Single(), Files(receiverFolder).Single() })
            Assert.Equal(("bob@example.com", "It broke", "at Main()"), ((string)report["email"]!, (string)report["comment"]!, (string)report["errorDetails"]!));
        Directory.Delete(receiverFolder, true);
    }

    [Fact]
    public async Task Without_a_url_or_with_the_receiver_down_the_report_is_kept_and_the_post_succeeds()
    {
        using (var server = new TestServer().WithUser(1, "bob").Start())
        {
            using var bob = await server.SignInAsync("bob");
            (await bob.PostFormAsync("ui-api/errorReport", Report("no url"))).EnsureSuccessStatusCode();
            Assert.Single(Files(Path.Combine(server.DataDirectory, "errorReports")));
        }

        using (var server = new TestServer().WithUser(1, "bob")
                   .WithFile("settings.json", $$$"""{"errorReports":{"url":"http://127.0.0.1:{{{TestServer.FreePort()}}}/report"}}""").Start())
        {
            using var bob = await server.SignInAsync("bob");
            (await bob.PostFormAsync("ui-api/errorReport", Report("receiver down"))).EnsureSuccessStatusCode();
            Assert.Single(Files(Path.Combine(server.DataDirectory, "errorReports")));
            Assert.Contains("HttpRequestException", server.ReadFile("Logs/CyveTorServer.log"));
        }
    }
}
