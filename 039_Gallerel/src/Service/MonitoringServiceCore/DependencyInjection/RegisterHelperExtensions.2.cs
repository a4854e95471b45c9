/*
 * Registers the service's helper and syncer classes with lifetimes that decide sharing: singletons
 * live for the whole app, scoped ones once per scope, and SourceHelper is created anew per
 * resolution.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Core;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection;

public static class RegisterHelperExtensions
{
	public static IServiceCollection RegisterHelpers(this IServiceCollection services)
	{
		// Register the helper classes for dependency injection
		services.AddSingleton<SourceETagHelper>();
		services.AddSingleton<SourceSyncer>();
		services.AddTransient<SourceHelper>();
		// These scoped helpers can consume one another; TestAlarmPluginHelper takes
		// DistributeAlarmHelper in its constructor.
		services.AddScoped<AutoHealingsHelper>();
		services.AddScoped<TestAlarmPluginHelper>();
		services.AddScoped<DistributeAlarmHelper>();
		
		return services;
	}
}
