namespace Gallerel.LogApiCore.DependencyInjection;

using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.AspNetCore.DependencyInjection;
using Gallerel.Libraries.Core;

/// <summary>
/// Dependencyinjection: RegisterManager extension methods.
/// </summary>
public static class RegisterManagerExtensions
{
	/// <summary>
	/// Registers all manager instances with the service collection.
	/// </summary>
	/// <param name="services"></param>
	/// <returns></returns>
	public static IServiceCollection RegisterManagers(this IServiceCollection services)
	{
		services.RegisterManager<AuditManager>((connectionString, domainUser) => new AuditManager(connectionString, domainUser), true);

		services.RegisterManager<ExternalLogManager>((connectionString, domainUser) => new ExternalLogManager(connectionString, domainUser), true);

		return services;
	}
}
