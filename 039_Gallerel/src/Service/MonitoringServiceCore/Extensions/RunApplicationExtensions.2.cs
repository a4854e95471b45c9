using System.Threading;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Gallerel.Libraries.DAL;
using Gallerel.Service.MonitoringServiceCore.Services;

namespace Gallerel.Service.MonitoringServiceCore.Extensions;

public static class RunApplicationExtensions
{
	/// <summary>
	/// Blocks the calling thread until the database answers, then runs the host. The check uses its
	/// own scope, which is disposed before host.Run so the scoped checker does not outlive the
	/// wait.
	/// </summary>
	public static void RunApplication(this IHost host)
	{
		var serviceScopeFactory = host.Services.GetRequiredService<IServiceScopeFactory>();

		using (var scope = serviceScopeFactory.CreateScope())
		{
			var databaseAlive = scope.ServiceProvider.GetRequiredService<IsSqlServeraAliveService>();

			// Wait for SQL Server to be alive
			while (!databaseAlive.IsSqlServerAlive())
			{
				// Do not remove Thread Sleep. 
				// This keep the service, remote service and web app from trying to start up while SQL Server is not awake. 
				Thread.Sleep(1000);
			}
		}

		// Reached only once the database has answered; there is no timeout, so startup waits
		// indefinitely while it stays unreachable.
		host.Run();
	}
}
