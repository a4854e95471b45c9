/*
 * Wraps each non-keyed IDataRotationService registration in a
 * CertificatePendingDataRotationService decorator, keeping its lifetime and position. CreateInner
 * rebuilds the inner service from the original descriptor, and the decorator also gets a
 * SecretManagementModel options monitor and a logger.
 */
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.AspNetCore.Services;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class DataRotationExtensions
{
  public static IServiceCollection AddCertificatePendingDataRotationGuard(this IServiceCollection services)
  {
    ArgumentNullException.ThrowIfNull(services);

    for (var i = 0; i < services.Count; i++)
    {
      // The lambda captures this per-iteration local, so the original registration stays reachable
      // after its slot is overwritten.
      var descriptor = services[i];
      if (descriptor.ServiceType != typeof(IDataRotationService) || descriptor.IsKeyedService)
        continue;

      // Overwriting in place keeps the count and order, so the loop never revisits a wrapped
      // entry.
      services[i] = ServiceDescriptor.Describe(
        typeof(IDataRotationService),
        serviceProvider => new CertificatePendingDataRotationService(
          CreateInner(serviceProvider, descriptor),
          serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<SecretManagementModel>>(),
          serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CertificatePendingDataRotationService>>()),
        descriptor.Lifetime);
    }

    return services;
  }

  static IDataRotationService CreateInner(IServiceProvider serviceProvider, ServiceDescriptor descriptor)
  {
    // Tries instance, then factory, then type; a registration with none of these throws when the
    // decorator is resolved.
    return descriptor switch
    {
      { ImplementationInstance: not null } => (IDataRotationService)descriptor.ImplementationInstance,
      { ImplementationFactory: not null } => (IDataRotationService)descriptor.ImplementationFactory(serviceProvider),
      { ImplementationType: not null } => (IDataRotationService)ActivatorUtilities.CreateInstance(serviceProvider, descriptor.ImplementationType),
      _ => throw new InvalidOperationException("The IDataRotationService registration has no implementation.")
    };
  }
}
