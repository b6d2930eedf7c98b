using System.Net;
using System.Net.Sockets;
using Oblatix.CyveTor.Server.Host;
using Server.Shell;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveTorServer.Tests;

/// <summary>
/// The real host, started through WebHostController on a free loopback port with a temporary data
/// directory. Files put into the data directory before Start are what the server reads.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly WebHostController _controller = new();

    public TestServer()
    {
        DataDirectory = Directory.CreateTempSubdirectory("cyvetor-test-").FullName;
    }

    public string DataDirectory { get; }
    public HttpClient Client { get; private set; } = null!;

    public TestServer WithFile(string relativePath, string content)
    {
        var path = Path.Combine(DataDirectory, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return this;
    }

    public TestServer Start()
    {
        Environment.SetEnvironmentVariable("CYVETOR_DATA_DIR", DataDirectory);
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", $"http://127.0.0.1:{FreePort()}");
        WebHostController.InitializeDirectoriesAndLogs();

        var url = _controller.Start(false, new ServerStartupArguments([]));
        Assert.NotNull(url);
        Client = new HttpClient { BaseAddress = new Uri(url!) };
        return this;
    }

    public string ReadFile(string relativePath) => File.ReadAllText(Path.Combine(DataDirectory, relativePath));

    public void Dispose()
    {
        Client?.Dispose();
        _controller.Stop();
        Directory.Delete(DataDirectory, true);
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
