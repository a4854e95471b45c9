/*
 * Registers DiagnosticsService as the application-wide IDiagnosticsService, leaving any earlier
 * registration in place, and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Gallerel.Agent.Core.Services;

namespace Gallerel.Agent.AzureLogicApps.Extensions.Diagnostics
{
    public static class DiagnosticsExtensions
    {
        public static IServiceCollection AddDiagnostics(this IServiceCollection services)
        {
            services.TryAddSingleton<IDiagnosticsService, DiagnosticsService>();

            return services;
        }
    }
}
