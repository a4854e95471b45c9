/*
 * Registers the NonEvents agent's services with the dependency injection container. Shared
 * lifecycle, view-model and clock services go in first. Then each monitor gets a collector paired
 * with its background service and one or more processors, all typed on MonitorUnionType and
 * SourceType. A single DurationStatisticsService instance is exposed through several interfaces
 * and refreshed by a hosted service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Catalog;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Services;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.Agent;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;

namespace Gallerel.Agent.NonEvents.Extensions
{
	/// <summary>
	/// Service collection extension specifically for Gallerel.Agent.NonEvents monitors and processors.
	/// </summary>
	public static class NonEventsServiceCollectionExtensions
	{
		/// <summary>
		/// Adds NonEvents-specific application services (monitors, processors, data collectors).
		/// </summary>
		/// <param name="services">Service collection to add services to</param>
		/// <returns>Service collection for fluent chaining</returns>
		public static IServiceCollection AddNonEvents(this IServiceCollection services)
		{
			// Generic resource lifecycle tracker - shared infrastructure for non-event schedules
			services.TryAddTransient(typeof(IResourceLifecycleTracker<>), typeof(ResourceLifecycleTracker<>));
			// The TryAdd calls leave any earlier registration of the same service type in place,
			// so a host can substitute its own implementation before calling this method.
			services.TryAddTransient<IScheduleLifecycleService, ScheduleLifecycleService>();

        // Scoped, so one instance is shared within each scope rather than across the application.
        services.TryAddScoped<INonEventsViewModelService, NonEventsViewModelService>();
        // Registers the system clock as a singleton instance; a test can register a fake
        // TimeProvider first and TryAdd keeps it.
        services.TryAddSingleton(TimeProvider.System);

			// MonitorAggregator (Monitor item)
			services.AddCollector<NonEventMonitorDataCollector, NonEventMonitorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
			// Six processors share the same union and source types and the same "Monitoring"
			// string, so they are registered alongside one another rather than replacing each
			// other.
			services.AddProcessor<FullIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
			services.AddProcessor<PartialIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
			services.AddProcessor<PartialIntervalMultipleDaysNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
			services.AddProcessor<PartialIntervalSlidingWindowNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
			services.AddProcessor<PartialIntervalSlidingWindowMultipleDaysNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
			services.AddProcessor<MonthlyIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");

			// AckNak monitor
			services.AddCollector<AckNakMonitorDataCollector, AckNakMonitorBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
			services.AddProcessor<AckNakMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

			// Duration statistics monitoring service
			services.AddSingleton<DurationStatisticsService>();
			// Each interface resolves the concrete singleton registered above, so every consumer
			// shares one instance and one set of statistics; mapping interfaces directly to the
			// class would create a separate instance per interface.
			services.AddSingleton<IMonitoredViewReporter>(sp => sp.GetRequiredService<DurationStatisticsService>());
			services.AddSingleton<IDurationStatisticsPipeline>(sp => sp.GetRequiredService<DurationStatisticsService>());
			services.AddSingleton<IDurationStatisticsActions>(sp => sp.GetRequiredService<DurationStatisticsService>());
			services.AddSingleton<IDurationStatisticsUpdater>(sp => sp.GetRequiredService<DurationStatisticsService>());
			// The host starts this service at startup and stops it at shutdown.
			services.AddHostedService<DurationStatisticsUpdateService>();

			// AgentHealthMonitor (Agent Performance Monitor item)
			services.AddCollector<AgentPerformanceDataCollector, AgentPerformanceBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
			services.AddProcessor<AgentMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

			// Returns the same collection so calls can be chained.
			return services;
		}
	}
}
