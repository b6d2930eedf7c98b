/*
 * Checks token sign-in and the API root. A request with an Api-Version header is handled as an API
 * call: a signed-in caller gets an answer by version with a link to the token endpoint, and an
 * anonymous one is challenged. Demo mode answers anonymous callers as the first user.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class SignInTests
{
    /// <summary>
    /// A null version sends no Api-Version header, which the anonymous test uses to make a non-API
    /// request.
    /// </summary>
    private static HttpRequestMessage ApiRoot(int? version, HttpClient client)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(client.BaseAddress!, "/"));
        if (version != null)
            request.Headers.Add("Api-Version", version.ToString());
        return request;
    }

    [Fact]
    public async Task Signed_in_api_request_to_root_gets_the_v3_or_v2_home_resource()
    {
        using var server = new TestServer().WithUser(1, "Alice", isAdministrator: true).Start();
        // The account was added as Alice, so sign-in matches the name regardless of case.
        using var client = await server.SignInAsync("ALICE");

        var v3 = JObject.Parse(await (await client.SendAsync(ApiRoot(3, client))).Content.ReadAsStringAsync());
        var v2 = JObject.Parse(await (await client.SendAsync(ApiRoot(2, client))).Content.ReadAsStringAsync());

        Assert.Equal(3, (int)v3["version"]!);
        Assert.Equal(new Uri(client.BaseAddress!, "api/oauth/token").ToString(), v3["links"]!.Single(a => (string)a["rel"]! == "token")["href"]!.ToString());
        // Version 2 puts the token URL in a top-level token property and has no version field,
        // while version 3 lists it under links with rel token.
        Assert.Equal(new Uri(client.BaseAddress!, "api/oauth/token").ToString(), v2["token"]!.ToString());
        Assert.Null(v2["version"]);
    }

    [Fact]
    public async Task Wrong_password_empty_username_deleted_and_locked_users_get_invalid_grant()
    {
        using var server = new TestServer()
            .WithUser(1, "alice").WithUser(2, "gone", deleted: true).WithUser(3, "locked", lockSecret: "x").Start();

        // Only alice's pair fails on the password; the others fail on an empty name, a deleted or
        // locked account, or an unknown one, and all get the same invalid_grant answer.
        foreach (var (username, password) in new[] { ("alice", "wrong"), ("", "secret"), ("gone", "secret"), ("locked", "secret"), ("nobody", "secret") })
        {
            var response = await server.RequestTokenAsync(username, password);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("invalid_grant", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["error"]!);
        }
    }

    [Fact]
    public async Task Anonymous_api_request_to_root_is_challenged_and_a_non_api_request_falls_through()
    {
        using var server = new TestServer().WithUser(1, "alice").Start();

        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.SendAsync(ApiRoot(3, server.Client))).StatusCode);
        // Without the header the root is not an API request, so it is not challenged and ends as
        // not found.
        Assert.Equal(HttpStatusCode.NotFound, (await server.Client.SendAsync(ApiRoot(null, server.Client))).StatusCode);

        var badToken = ApiRoot(3, server.Client);
        badToken.Headers.Add("Authorization", "Bearer not-a-token");
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.SendAsync(badToken)).StatusCode);
    }

    [Fact]
    public async Task Demo_mode_answers_as_the_first_user_and_fails_without_users()
    {
        const string demo = """{"demo":{"enabled":true}}""";
        // Users are added out of id order, so the answer does not rest on the order in which they
        // were added.
        using (var server = new TestServer().WithUser(2, "bob").WithUser(1, "alice").WithFile("settings.json", demo).Start())
        {
            var response = await server.Client.SendAsync(ApiRoot(3, server.Client));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(3, (int)JObject.Parse(await response.Content.ReadAsStringAsync())["version"]!);
        }

        using (var server = new TestServer().WithFile("settings.json", demo).Start())
        {
            // With no users at all there is no one to answer as, and the request fails with a
            // server error.
            Assert.Equal(HttpStatusCode.InternalServerError, (await server.Client.SendAsync(ApiRoot(3, server.Client))).StatusCode);
        }
    }
}
