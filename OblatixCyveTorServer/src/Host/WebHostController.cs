/*
 * Handles process-wide setup and a single web host. InitializeDirectoriesAndLogs must run before
 * Start, because Start reads DataDirectory for settings.json and for the data protection keys.
 * While DataDirectory is still empty, both resolve against the working directory, which
 * ResetWorkingDirectory points at the application folder. Start builds the Autofac-backed
 * application around one GlobalAppSettings, starts it, and keeps it in _host for Stop.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Authentication.CookieAuthentication;
using Oblatix.CyveTor.Server.Demo;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Shell;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Serviceability;
using Microsoft.AspNetCore.DataProtection;

namespace Oblatix.CyveTor.Server.Host
{
    /// <summary>
    /// Starts and stops the web host: ASP.NET Core MVC on Autofac, listening on ASPNETCORE_URLS
    /// (http://localhost:8080 when unset), with its data in CYVETOR_DATA_DIR.
    /// </summary>
    public class WebHostController
    {
        public const string DefaultUrl = "http://localhost:8080";

        /// <summary>
        /// Null before Start, after a failed Start and after Stop. Stop does nothing while it is
        /// null.
        /// </summary>
        private WebApplication? _host;

        /// <summary>
        /// Set by <see cref="InitializeDirectoriesAndLogs"/>.
        /// </summary>
        public static string DataDirectory { get; private set; } = "";

        public static void ResetWorkingDirectory()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        /// <summary>
        /// Creates the data directory and its Logs folder and points the application log there.
        /// </summary>
        public static void InitializeDirectoriesAndLogs()
        {
            var dataDirectory = Environment.GetEnvironmentVariable("CYVETOR_DATA_DIR");
            // An unset or empty variable falls back to CyveTorServer under the common application
            // data folder. A relative value becomes absolute against the current working
            // directory, so the result depends on whether ResetWorkingDirectory ran first.
            DataDirectory = string.IsNullOrEmpty(dataDirectory)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CyveTorServer")
                : Path.GetFullPath(dataDirectory);

            var logsDirectory = Directory.CreateDirectory(Path.Combine(DataDirectory, "Logs"));
            FileLoggerWriter.FilePath = Path.Combine(logsDirectory.FullName, "CyveTorServer.log");
        }

        /// <summary>
        /// Returns the URL the host listens on, or null when it did not start; the error is
        /// logged.
        /// </summary>
        public string? Start(bool console, ServerStartupArguments arguments)
        {
            using var _ = Profiler.Task("WebHostController.Start");

            try
            {
                var globalAppSettings = new GlobalAppSettings(Path.Combine(DataDirectory, "settings.json"));

                var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
                // A set ASPNETCORE_URLS is left to the host, and UseUrls only supplies the
                // default.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
                    builder.WebHost.UseUrls(DefaultUrl);

                builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
                builder.Services.Configure<ConsoleLifetimeOptions>(a => a.SuppressStatusMessages = true);

                builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
                builder.Host.ConfigureContainer<ContainerBuilder>(container =>
                {
                    // The container shares one GlobalAppSettings. Each lifetime scope, such as a
                    // request, resolves its own snapshot once and reuses it.
                    container.RegisterInstance(globalAppSettings);
                    container.Register(_ => globalAppSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>().InstancePerLifetimeScope();
                    // Client settings come from a snapshot taken once at startup, not per request.
                    container.RegisterClientSettings(globalAppSettings.GetSnapshot());
                    container.RegisterAssemblyModules(typeof(WebHostController).Assembly);
                });

                builder.Services.AddHttpContextAccessor();
                // Keys persist under DataProtectionKeys in the data directory, so protected values
                // stay readable across restarts while that folder is kept.
                builder.Services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(Path.Combine(DataDirectory, "DataProtectionKeys")));
                builder.Services.AddCyveTorAuthentication(() => new CookieValidator());
                builder.Services.AddControllers()
                    .AddApplicationPart(typeof(WebHostController).Assembly)
                    .AddNewtonsoftJson();

                var host = builder.Build();
                // This needs the built service provider, so it runs after Build and before the
                // host takes requests.
                DeploymentFilePasswords.Initialize(host.Services.GetRequiredService<IDataProtectionProvider>());

                // A refused operation (AuthorizationToken.AssertAuthorized) is answered with 403.
                host.Use(async (context, next) =>
                {
                    // The when filter lets the exception propagate once the response has started,
                    // because the status code can no longer change then.
                    try
                    {
                        await next(context);
                    }
                    catch (UnauthorizedAccessException) when (!context.Response.HasStarted)
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    }
                });
                // Pipeline order: the 403 mapping wraps everything, and authentication runs before
                // the optional demo middleware and HomeMiddleware. Authorization runs last, just
                // before the controllers.
                host.UseAuthentication();
                // The demo flag is read once here, so a change takes effect only on the next
                // Start.
                if (globalAppSettings.GetSnapshot().Get<bool>("demo.enabled"))
                    host.UseMiddleware<DemoUserMiddleware>();
                host.UseMiddleware<HomeMiddleware>();
                host.UseAuthorization();
                host.MapControllers();
                host.Start();
                _host = host;

                var url = host.Urls.First();
                ApplicationLog.WriteInfo($"Web host started on {url} with data in {DataDirectory}");
                if (console)
                    ConsoleHelper.OutputLine($"Listening on {url}");

                return url;
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
                ConsoleHelper.WriteError(exception.Message);
                return null;
            }
        }

        public void Stop()
        {
            if (_host == null)
                return;

            // Stop and dispose run synchronously, so Stop returns only after the host has shut
            // down.
            _host.StopAsync().GetAwaiter().GetResult();
            _host.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _host = null;
            ApplicationLog.WriteInfo("Web host stopped");
        }
    }
}
