/*
 * Autofac registrations for the server host. Per-request services get one instance per lifetime
 * scope. File-backed stores under the data directory, the user cache, error reporting and
 * licensing are singletons for the whole process.
 */
using Autofac;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.CyveTor.Server.ErrorReports;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Categories;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authorization;

namespace Oblatix.CyveTor.Server.Host
{
  public class HostModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      // One RequestStore per scope lets middleware such as the demo middleware fill it and later
      // handlers read the same instance.
      builder.RegisterType<RequestStore>()
        .InstancePerLifetimeScope();

      builder.RegisterType<WebRequest>().As<IWebRequest>().InstancePerLifetimeScope();
      builder.RegisterType<Uris>().As<IUris>().InstancePerLifetimeScope();
      // Both interfaces resolve to the same Authorizer instance within a scope.
      builder.RegisterType<Authorizer>().As<IAuthorizer>().As<IAuthorizationTokenAccessor>().InstancePerLifetimeScope();
      builder.RegisterType<RequestUserRequiredAuthorizationHandler>().As<IAuthorizationHandler>().InstancePerLifetimeScope();

      // The path is built when the singleton is first resolved, so DataDirectory must already be
      // set by then.
      builder.Register(_ => new UserDatabase(Path.Combine(WebHostController.DataDirectory, "users.json"))).As<IUserDatabase>().SingleInstance();
      builder.RegisterType<UserCache>().SingleInstance();
      builder.Register(_ => new TimelineService(Path.Combine(WebHostController.DataDirectory, "timelines"))).As<ITimelineService>().SingleInstance();
      builder.Register(_ => new CategoryDatabase(Path.Combine(WebHostController.DataDirectory, "categories.json"))).As<ICategoryDatabase>().SingleInstance();

      builder.Register(c => new ErrorReportService(c.Resolve<GlobalAppSettings>(), Path.Combine(WebHostController.DataDirectory, "errorReports")))
        .As<IErrorReportService>().SingleInstance();

      builder.RegisterType<LicenseDataProvider>().SingleInstance();
      // The reader and the writer share one LicenseStore instance.
      builder.RegisterType<LicenseStore>().As<ILicenseReader>().As<ILicenseWriter>().SingleInstance();
    }
  }
}
