using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Microsoft.Extensions.Hosting;

/// <summary>
/// Service discovery, resilient HTTP clients and health checks shared by every modern start.
/// Named HTTP clients resolve the "https+http://name" addresses of ProjectConstants through the
/// "Services:name:http:0" settings.
/// </summary>
public static class Extensions
{
    private const string HealthEndpointPath = "/health";

    /// <summary>
    /// Resilience-context key for a per-request attempt (and total) timeout, e.g. for long-running
    /// POSTs; requests without it keep the standard handler's timeouts.
    /// </summary>
    public static readonly Polly.ResiliencePropertyKey<TimeSpan> RequestTimeoutKey = new("Gallerel.RequestTimeout");

    public static TBuilder AddServiceDefaults<TBuilder>(this TBuilder builder) where TBuilder : IHostApplicationBuilder
    {
        builder.Services.AddServiceDiscovery();
        builder.Services.ConfigureHttpClientDefaults(http =>
        {
            http.AddStandardResilienceHandler(options =>
            {
                options.AttemptTimeout.TimeoutGenerator = args => ValueTask.FromResult(
                    args.Context.Properties.TryGetValue(RequestTimeoutKey, out var t) ? t : options.AttemptTimeout.Timeout);
                options.TotalRequestTimeout.TimeoutGenerator = args => ValueTask.FromResult(
                    args.Context.Properties.TryGetValue(RequestTimeoutKey, out var t) && t > options.TotalRequestTimeout.Timeout ? t : options.TotalRequestTimeout.Timeout);
            });
            http.AddServiceDiscovery();
        });
        builder.Services.AddHealthChecks().AddCheck("self", () => HealthCheckResult.Healthy());
        return builder;
    }

    public static WebApplication MapDefaultEndpoints(this WebApplication app)
    {
        app.MapHealthChecks(HealthEndpointPath);
        return app;
    }
}
