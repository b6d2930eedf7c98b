using Autofac;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsConfigurationExtensions
{
	/// <summary>
	/// Returns the builder so registrations can be chained.
	/// </summary>
	public static ContainerBuilder RegisterClientSettings(
		this ContainerBuilder builder,
		IGlobalAppSettingsSnapshot appSettingsSnapshot)
	{
		// SingleInstance means every resolve shares one cache for the container's lifetime.
		builder.RegisterType<ClientSettingsCache>().As<IClientSettingsCache>().SingleInstance();

		return builder;
	}
}
