/*
 * Registers the alarm plugins as singletons under IAlarmPluginBase, so a consumer taking
 * IEnumerable<IAlarmPluginBase> receives them all in registration order; the event log plugin is
 * added only on Windows.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

using Gallerel.Plugin.Alarm.EventLog;
using Gallerel.Plugin.Alarm.Webhook;
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection;

public static class RegisterPluginsExtensions
{
	public static IServiceCollection RegisterPlugins(this IServiceCollection services)
	{
		// Two plugin classes share the name EmailAlarm, so both are written with their full
		// namespaces.
		services.AddSingleton<IAlarmPluginBase, Gallerel.Plugin.Alarm.Email.EmailAlarm>();
		services.AddSingleton<IAlarmPluginBase, Gallerel.Plugin.Alarm.EmailOptions.EmailAlarm>();
		services.AddSingleton<IAlarmPluginBase, HttpAlarm>(); 

		//registering eventLogAlarm fails when executing in a linux container, so skipping that
		if (Environment.OSVersion.Platform == PlatformID.Win32NT)
		{
			services.AddSingleton<IAlarmPluginBase, EventLogAlarm>();
		}
		
		return services;
	}
}
