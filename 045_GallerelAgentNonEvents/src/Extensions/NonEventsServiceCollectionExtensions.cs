/*
 * Registers the non-event agent's services. It adds shared defaults, then three
 * collector/processor groups for non-event monitoring, ACK/NAK monitoring and agent performance,
 * then one duration statistics service exposed under several interfaces. Every AddCollector and
 * AddProcessor call uses the same MonitorUnionType and SourceType type arguments, and every
 * processor is given the same "Monitoring" argument.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.DataPipelines.Agent;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;

namespace Gallerel.Agent.NonEvents.Extensions;
public static class NonEventsServiceCollectionExtensions
{
    public static IServiceCollection AddNonEvents(this IServiceCollection services)
    {
        // The TryAdd calls act as defaults: a registration the host made earlier for the same
        // service type stays in place. The open generic lets the tracker resolve for any type
        // argument.
        services.TryAddTransient(typeof(IResourceLifecycleTracker<>), typeof(Gallerel.Libraries.Agent.Services.ResourceLifecycleTracker<>));
        services.TryAddTransient<IScheduleLifecycleService, ScheduleLifecycleService>();
        services.TryAddScoped<INonEventsViewModelService, NonEventsViewModelService>();
        services.TryAddScoped<INonEventDiagnosticsService, NonEventDiagnosticsService>();
        // TimeProvider.System is used only when no other TimeProvider was registered first.
        services.TryAddSingleton(TimeProvider.System);

        services.AddCollector<NonEventMonitorDataCollector, NonEventMonitorBackgroundService, MonitorUnionType, SourceType, Gallerel.Agent.NonEvents.Settings.AgentSettingsModel>();
        // The non-event collector gets six processors, one for each interval-evaluation variant.
        services.AddProcessor<FullIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddProcessor<PartialIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddProcessor<PartialIntervalMultipleDaysNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddProcessor<PartialIntervalSlidingWindowNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddProcessor<PartialIntervalSlidingWindowMultipleDaysNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddProcessor<MonthlyIntervalNonEventProcessor, MonitorUnionType, SourceType>("Monitoring");

        services.AddCollector<AckNakMonitorDataCollector, AckNakMonitorBackgroundService, MonitorUnionType, SourceType, Gallerel.Agent.NonEvents.Settings.AgentSettingsModel>();
        services.AddProcessor<AckNakMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // The concrete service is registered once as a singleton, and each interface below
        // resolves it from the container. All four interfaces and the hosted updater's
        // dependencies therefore share one instance and its state. Registering each interface
        // directly against the type would create separate instances.
        services.AddSingleton<DurationStatisticsService>();
        services.AddSingleton<IMonitoredViewReporter>(sp => sp.GetRequiredService<DurationStatisticsService>());
        services.AddSingleton<IDurationStatisticsPipeline>(sp => sp.GetRequiredService<DurationStatisticsService>());
        services.AddSingleton<IDurationStatisticsActions>(sp => sp.GetRequiredService<DurationStatisticsService>());
        services.AddSingleton<IDurationStatisticsUpdater>(sp => sp.GetRequiredService<DurationStatisticsService>());
        // Added as a hosted service, so the host starts and stops it along with the application.
        services.AddHostedService<DurationStatisticsUpdateService>();

        services.AddCollector<AgentPerformanceDataCollector, AgentPerformanceBackgroundService, MonitorUnionType, SourceType, Gallerel.Agent.NonEvents.Settings.AgentSettingsModel>();
        services.AddProcessor<AgentMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        return services;
    }
}
