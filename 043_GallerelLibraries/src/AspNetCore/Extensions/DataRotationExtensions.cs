/*
 * Wraps each existing non-keyed IDataRotationService registration in a
 * CertificatePendingDataRotationService with the same lifetime, so consumers resolving the
 * interface get the guard, with the original as its inner service. It must run after the rotation
 * services are registered. Registrations added later are not wrapped, and a second call wraps the
 * already wrapped entries again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Services;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using System;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    /// <summary>
    /// Extension methods for adding certificate data-rotation guards to host service collections.
    /// </summary>
    public static class DataRotationExtensions
    {
        /// <summary>
        /// Wraps every non-keyed <see cref="IDataRotationService"/> in the host service collection with <see cref="CertificatePendingDataRotationService"/>.
        /// </summary>
        /// <param name="services">The service collection to update.</param>
        /// <returns>The same service collection for fluent chaining.</returns>
        public static IServiceCollection AddCertificatePendingDataRotationGuard(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);

            // Entries are replaced in place by index, so the order and number of registrations
            // stay the same; keyed descriptors are skipped and left untouched.
            for (var i = 0; i < services.Count; i++)
            {
                var descriptor = services[i];

                if (descriptor.ServiceType != typeof(IDataRotationService) || descriptor.IsKeyedService)
                {
                    continue;
                }

                // The original descriptor is captured, so every time the wrapper is built the
                // inner service comes from it: an instance registration is reused, while factory
                // and type registrations produce a new inner object for each guard instance.
                services[i] = ServiceDescriptor.Describe(
                    typeof(IDataRotationService),
                    serviceProvider => new CertificatePendingDataRotationService(
                        CreateInner(serviceProvider, descriptor),
                        serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<SecretManagementModel>>(),
                        serviceProvider.GetRequiredService<ILogger<CertificatePendingDataRotationService>>()),
                    descriptor.Lifetime);
            }

            return services;
        }

        private static IDataRotationService CreateInner(IServiceProvider serviceProvider, ServiceDescriptor descriptor)
        {
            // Covers the three ways a descriptor can supply an implementation; type registrations
            // go through ActivatorUtilities so constructor dependencies come from the same
            // provider.
            return descriptor switch
            {
                { ImplementationInstance: not null } => (IDataRotationService)descriptor.ImplementationInstance,
                { ImplementationFactory: not null } => (IDataRotationService)descriptor.ImplementationFactory(serviceProvider),
                { ImplementationType: not null } => (IDataRotationService)ActivatorUtilities.CreateInstance(serviceProvider, descriptor.ImplementationType),
                _ => throw new InvalidOperationException("The IDataRotationService registration has no implementation.")
            };
        }
    }
}
