/*
 * Starts the server first without a settings file and then with one choosing Windows
 * authentication. It checks that the public endpoint reports CyveTor by default and Windows when
 * that is set, and that a log file exists after start.
 */
namespace CyveTorServer.Tests;

public class HostStartTests
{
    [Fact]
    public async Task Started_host_answers_the_authentication_type_unset_and_set()
    {
        using (var server = new TestServer().Start())
        {
            Assert.Equal("CyveTor", await server.Client.GetStringAsync("ui-api/public/authenticationType"));
            Assert.True(File.Exists(Path.Combine(server.DataDirectory, "Logs", "CyveTorServer.log")));
        }

        using (var server = new TestServer().WithFile("settings.json", """{"authentication":{"type":"Windows"}}""").Start())
        {
            Assert.Equal("Windows", await server.Client.GetStringAsync("ui-api/public/authenticationType"));
        }
    }
}
