using Autofac;
using Oblatix.CyveTor.Server.ErrorReports;

namespace Oblatix.CyveTor.Server.Host
{
  public class HostModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<RequestStore>()
        .InstancePerLifetimeScope();
    }
  }
}
