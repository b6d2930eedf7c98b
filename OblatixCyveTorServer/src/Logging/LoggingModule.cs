/*
 * Registers the file log writer as one shared instance for the whole container.
 */
using Autofac;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.Logging
{
  public class LoggingModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<FileLoggerWriter>().SingleInstance();
    }
  }
}
