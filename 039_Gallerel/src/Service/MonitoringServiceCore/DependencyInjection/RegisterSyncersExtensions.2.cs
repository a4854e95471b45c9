using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Core;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection;

public static class RegisterSyncersExtensions
{
	/// <summary>
	/// The global state is a singleton so its state is shared across scopes, while each scoped
	/// syncer is created anew for every scope.
	/// </summary>
	public static IServiceCollection RegisterSyncers(this IServiceCollection services)
	{
		// Register the recurrence syncer as a scoped service
		services.AddScoped<RecurrenceSyncer>();
		// Register the notification syncer as a scoped service
		services.AddScoped<NotificationSyncer>();
		// Register the alarm plugin syncer as a scoped service
		services.AddScoped<AlarmPluginSyncer>();
		// Register the notification syncer global state as a singleton service
		services.AddSingleton<NotificationSyncerGlobalState>();
		
		return services;
	}
}
