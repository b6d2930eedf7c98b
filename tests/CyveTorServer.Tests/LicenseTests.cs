/*
 * Checks the license endpoints with one administrator and one plain user. Reading answers the
 * trial to the administrator and no content to the plain user, and every key checked here is
 * answered Invalid. Saving stores the raw input in settings.json, while the reported license stays
 * the trial.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class LicenseTests
{
    /// <summary>
    /// Signs in both users up front, so each test only picks the client it needs.
    /// </summary>
    private static async Task<(TestServer Server, HttpClient Admin, HttpClient Plain)> StartAsync()
    {
        var server = new TestServer().WithUser(1, "admin", isAdministrator: true).WithUser(2, "plain").Start();
        return (server, await server.SignInAsync("admin"), await server.SignInAsync("plain"));
    }

    [Fact]
    public async Task Get_answers_the_trial_to_an_administrator_and_nothing_to_a_plain_user()
    {
        var (server, admin, plain) = await StartAsync();
        using (server)
        {
            var license = await admin.GetJsonAsync("ui-api/license");
            Assert.Equal("trial", (string)license["licenseType"]!);
            Assert.Equal(1, (int)license["quantity"]!);

            var response = await plain.GetAsync("ui-api/license");
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }
    }

    [Fact]
    public async Task Check_refuses_every_key_and_answers_all_null_to_a_plain_user()
    {
        var (server, admin, plain) = await StartAsync();
        using (server)
        {
            Assert.Equal("Invalid", (string)(await admin.GetJsonAsync("ui-api/license/check?licenseName=Acme&licenseKey=ABCD-EFGH-1234"))["errorMessage"]!);
            Assert.Equal("Invalid", (string)(await admin.GetJsonAsync("ui-api/license/check?licenseName=&licenseKey="))["errorMessage"]!);
            // The plain user's check still succeeds, but every property of its answer is null.
            Assert.All(((JObject)await plain.GetJsonAsync("ui-api/license/check?licenseName=Acme&licenseKey=ABCD")).Properties(), a => Assert.Equal(JTokenType.Null, a.Value.Type));
        }
    }

    [Fact]
    public async Task Post_stores_the_trial_or_the_licence_which_does_not_verify()
    {
        var (server, admin, plain) = await StartAsync();
        using (server)
        {
            string Stored() => (string)JObject.Parse(server.ReadFile("settings.json"))["licensing"]!["license"]!;

            (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "license", licenseName = "Acme", licenseKey = "ABCD-1234" })).EnsureSuccessStatusCode();
            // The licence is stored as the name, a newline and the key, yet reading still reports
            // the trial because this key does not verify.
            Assert.Equal("Acme\nABCD-1234", Stored());
            Assert.Equal("trial", (string)(await admin.GetJsonAsync("ui-api/license"))["licenseType"]!);

            (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "trial" })).EnsureSuccessStatusCode();
            Assert.Equal("trial", Stored());

            (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "Trial", licenseName = "X", licenseKey = "Y" })).EnsureSuccessStatusCode();
            // Trial matches in any letter case, and the name and key sent along with it are
            // dropped.
            Assert.Equal("trial", Stored());

            // A plain user's save is forbidden and leaves the stored value untouched.
            Assert.Equal(HttpStatusCode.Forbidden, (await plain.PostAsJsonAsync("ui-api/license", new { licenseType = "license", licenseName = "A", licenseKey = "B" })).StatusCode);
            Assert.Equal("trial", Stored());
        }
    }
}
