// Stand-in for the maker's error-report server, which can't be had here.
// Usage: ErrorReportReceiver <loopback url> <folder>
using ErrorReportReceiver;

if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: ErrorReportReceiver <url, e.g. http://127.0.0.1:8090> <folder>");
    return 1;
}

var app = Receiver.Start(args[0], args[1]);
Console.WriteLine($"Receiving error reports on {app.Urls.First()}, kept in {Path.GetFullPath(args[1])}; Ctrl+C stops.");
await app.WaitForShutdownAsync();
return 0;
