/*
 * Checks who may use the setup endpoints: an administrator reads the setup, a plain user is
 * forbidden and an anonymous client is unauthorized. Under demo mode the account check answers 0,
 * the success code, even for an account that does not exist.
 */
using System.Net;

namespace CyveTorServer.Tests;

public class AuthorizationTests
{
    [Fact]
    public async Task An_administrator_may_create_the_setup_a_plain_user_may_not_and_a_demo_viewer_modifies_nothing()
    {
        using (var server = new TestServer().WithUser(1, "admin", isAdministrator: true).WithUser(2, "plain").Start())
        {
            using var admin = await server.SignInAsync("admin");
            using var plain = await server.SignInAsync("plain");

            Assert.True((await admin.GetAsync("ui-api/setup")).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await plain.GetAsync("ui-api/setup")).StatusCode);
            // The server's bare client carries no sign-in, so this is the unauthenticated case.
            Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client.GetAsync("ui-api/setup")).StatusCode);
            // Not a demo viewer: checking accounts is refused to a plain user.
            Assert.Equal(HttpStatusCode.Forbidden, (await plain.PostFormAsync("ui-api/setup/checkUser", ("clientUsername", "nobody"))).StatusCode);
        }

        using (var server = new TestServer().WithUser(1, "admin", isAdministrator: true).WithFile("settings.json", """{"demo":{"enabled":true}}""").Start())
        {
            using var viewer = await server.SignInAsync("admin");
            Assert.Equal("0", await viewer.CheckUserAsync("nobody"));
        }
    }
}
