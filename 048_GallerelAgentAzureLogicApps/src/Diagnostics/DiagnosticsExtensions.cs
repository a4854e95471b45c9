/*
 * Registers the core diagnostics service as a singleton through an extension method that returns
 * the collection for chaining.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Services;

using Swashbuckle.AspNetCore.SwaggerUI;

namespace Gallerel.Agent.AzureLogicApps.Diagnostics;

/// <summary>
/// Adds diagnostics support to ServiceCollection
/// </summary>
public static class DiagnosticsExtensions
{
  /// <summary>
  /// Adds diagnostics
  /// </summary>
  public static IServiceCollection AddDiagnostics(this IServiceCollection services)
  {
    // Nothing is added when IDiagnosticsService is already registered, so a host can register its
    // own implementation before calling this.
    services.TryAddSingleton<IDiagnosticsService, DiagnosticsService>();

    return services;
  }
}
