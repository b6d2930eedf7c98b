// Stand-in for the maker's error-report server, which can't be had here: it stores each report
// posted to it as a file and answers 200.
namespace ErrorReportReceiver;

public static class Receiver
{
    /// <summary>
    /// Listens on the URL and keeps the body of every POST, to any path, as a file in the folder,
    /// printing one line per report.
    /// </summary>
    public static WebApplication Start(string url, string folder)
    {
        Directory.CreateDirectory(folder);

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();

        var count = 0;
        app.MapPost("/{**path}", async (HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            var file = Path.Combine(folder, $"report-{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref count)}.json");
            await File.WriteAllTextAsync(file, body);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.Path}: {Path.GetFileName(file)}, {body.Length} bytes of {request.ContentType}");
            return Results.Ok();
        });

        app.Start();
        return app;
    }
}
