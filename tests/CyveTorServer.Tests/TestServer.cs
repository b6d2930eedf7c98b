/*
 * Runs the real CyveTor host in-process against a throwaway data directory, so tests can check
 * what it does over plain HTTP. Tests first chain WithUser, WithTimeline and WithFile, which write
 * users.json, timelines/{key}.json and other files into that directory, then call Start, because
 * the server reads these files as it starts. Start sets process-wide environment variables for the
 * data directory and the listening URL, and test parallelization is disabled for the assembly, so
 * only one server is configured at a time. SignInAsync gets a password-grant token and returns a
 * client that sends it, while Client stays anonymous.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Microsoft.AspNetCore.Identity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Shell;
using Oblatix.CyveTor.Shared.Users;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveTorServer.Tests;

/// <summary>
/// The real host, started through WebHostController on a free loopback port with a temporary data
/// directory. Files put into the data directory before Start are what the server reads.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly WebHostController _controller = new();
    /// <summary>
    /// Holds every user added so far. Each WithUser call rewrites users.json from this whole list,
    /// so after two calls the file holds both users, not just the last one.
    /// </summary>
    private readonly List<ServerUser> _users = [];

    public TestServer()
    {
        // Each instance gets its own new directory under the system temp path, and Dispose deletes
        // it.
        DataDirectory = Directory.CreateTempSubdirectory("cyvetor-test-").FullName;
    }

    public string DataDirectory { get; }
    /// <summary>
    /// Client is unset until Start assigns it and sends no credentials, so requests through it are
    /// anonymous.
    /// </summary>
    public HttpClient Client { get; private set; } = null!;

    public TestServer WithFile(string relativePath, string content)
    {
        var path = Path.Combine(DataDirectory, relativePath);
        // Creates missing parent folders such as timelines/ first. GetDirectoryName cannot be null
        // here because the path always lies under DataDirectory.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Overwrites any earlier content at that path, and returns this so setup calls can chain
        // before Start.
        File.WriteAllText(path, content);
        return this;
    }

    /// <summary>
    /// Adds a CyveTor user with the given password to users.json.
    /// </summary>
    public TestServer WithUser(int userId, string username, bool isAdministrator = false, string password = "secret", bool deleted = false, string? lockSecret = null)
    {
        // UserKey is the lower-cased username, so "Alice" gives "alice". DisplayName adds " Name",
        // giving "Alice Name".
        var user = new ServerUser
        {
            UserId = userId, UserType = "CyveTor", UserKey = username.ToLower(), Username = username, DisplayName = username + " Name",
            IsAdministrator = isAdministrator, Deleted = deleted, LockSecret = lockSecret
        };
        // The hash is made from the same user object that gets serialized, after all its other
        // fields are set.
        user.PasswordHash = new PasswordHasher<ServerUser>().HashPassword(user, password);
        _users.Add(user);
        return WithFile("users.json", JsonConvert.SerializeObject(_users));
    }

    /// <summary>
    /// Writes timelines/{key}.json; each activity's group display name is its key in upper case.
    /// </summary>
    public TestServer WithTimeline(string key, int ownerId, string schemaName, params (string Start, string End, string Group)[] activities) =>
        WithTimeline(key, ownerId, "PC" + ownerId, schemaName, activities);

    /// <summary>
    /// Builds the timeline file from an anonymous object. publishKey repeats the key, the schema
    /// name goes under schema.type.name, and each (Start, End, Group) tuple becomes an activity
    /// with a group of key and upper-cased displayName. The shorter overload passes "PC" plus the
    /// owner id as the environment id, so owner 1 gives "PC1".
    /// </summary>
    public TestServer WithTimeline(string key, int ownerId, string environmentId, string schemaName, params (string Start, string End, string Group)[] activities) =>
        WithFile($"timelines/{key}.json", JsonConvert.SerializeObject(new
        {
            timelineKey = key, publishKey = key, ownerId, environmentId, schema = new { type = new { name = schemaName } },
            activities = activities.Select(a => new { startTime = a.Start, endTime = a.End, group = new { key = a.Group, displayName = a.Group.ToUpper() } })
        }));

    public TestServer Start()
    {
        // These variables apply to the whole process and stay set after Dispose. The next Start
        // overwrites them with its own directory and port.
        Environment.SetEnvironmentVariable("CYVETOR_DATA_DIR", DataDirectory);
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", $"http://127.0.0.1:{FreePort()}");
        // Runs after the variables are set, so it works with this server's data directory.
        WebHostController.InitializeDirectoriesAndLogs();

        // A missing URL fails the test here instead of at the first request. The returned URL
        // becomes the base address for every client.
        var url = _controller.Start(false, new ServerStartupArguments([]));
        Assert.NotNull(url);
        Client = new HttpClient { BaseAddress = new Uri(url!) };
        return this;
    }

    public Task<HttpResponseMessage> RequestTokenAsync(string username, string password) =>
        Client.PostAsync("api/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = username, ["password"] = password
        }));

    /// <summary>
    /// A client that sends the bearer token of the signed-in user.
    /// </summary>
    public async Task<HttpClient> SignInAsync(string username, string password = "secret")
    {
        var response = await RequestTokenAsync(username, password);
        // A non-success status throws, so a wrong password fails the sign-in call instead of
        // returning a client without a token.
        response.EnsureSuccessStatusCode();
        var token = JObject.Parse(await response.Content.ReadAsStringAsync())["access_token"]!.ToString();
        // Only the base address is shared with Client. The caller owns the new client, and the
        // tests dispose it with using.
        var client = new HttpClient { BaseAddress = Client.BaseAddress };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public string ReadFile(string relativePath) => File.ReadAllText(Path.Combine(DataDirectory, relativePath));

    public void Dispose()
    {
        // The null-conditional covers a server disposed without Start. The host is stopped before
        // the data directory and everything the tests wrote into it are deleted.
        Client?.Dispose();
        _controller.Stop();
        Directory.Delete(DataDirectory, true);
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system choose a free loopback port. The listener is released
        // when the method returns, and Start hands that port to the server through
        // ASPNETCORE_URLS.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
