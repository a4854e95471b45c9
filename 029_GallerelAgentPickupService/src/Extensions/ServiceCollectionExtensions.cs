using Gallerel.Agent.PickupService.DataPipelines;
using Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;

namespace Gallerel.Agent.PickupService.Extensions;

/// <summary>
/// Registrations for the AI diagnostics monitor.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the AI diagnostics result that the actions controller shows and clears, and the
    /// monitor processor that turns a diagnostics status into the "Insight-AI" resource.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        services.AddSingleton<AIDiagnosticsResult>();
        return services;
    }
}
