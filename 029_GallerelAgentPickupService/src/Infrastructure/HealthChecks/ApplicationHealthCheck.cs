/*
 * Exposes two HTTP probes on the web app and provides a startup gate that runs every registered
 * health check once. The /_health endpoint reports each check's result through the HealthChecks UI
 * response writer, while /isalive answers without running any check. CheckPickupServiceHealthAsync
 * resolves HealthCheckService and the logger from the provider, so health checks and logging must
 * be registered before it is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HealthChecks.UI.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

public static class ApplicationHealthCheck
{
    public static void UseApplicationHealthCheck(this WebApplication app)
    {
        app.MapHealthChecks("/_health", new HealthCheckOptions
        {
            ResponseWriter = UIResponseWriter.WriteHealthCheckUIResponse
        });
        // This branch always writes the JSON literal true, so it only shows that the process
        // accepts requests.
        app.Map("/isalive", appBuilder =>
        {
            appBuilder.Run(async context =>
            {
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync("true");
            });
        });
    }

    public static async Task CheckPickupServiceHealthAsync(this IServiceProvider services)
    {
        // Run health check using the registered services
        var healthCheckService = services.GetRequiredService<HealthCheckService>();
        var result = await healthCheckService.CheckHealthAsync();

        // Degraded counts as a failure as well, because any status other than Healthy stops
        // startup.
        if (result.Status != HealthStatus.Healthy)
        {
            var failures = new List<string>();
            foreach (var entry in result.Entries)
            {
                // Each failing entry becomes "name=Status(reason)", and the exception message is
                // preferred over the description.
                if (entry.Value.Status != HealthStatus.Healthy)
                    failures.Add($"{entry.Key}={entry.Value.Status}({entry.Value.Exception?.Message ?? entry.Value.Description})");
            }
            var message = $"Startup health checks failed: {string.Join("; ", failures)}";
            // Log on critical
            var logger = services.GetRequiredService<ILogger<Program>>();
            logger.LogCritical("{Message}", message);
            // Throw to stop startup
            throw new ApplicationException(message);
        }
    }
}
