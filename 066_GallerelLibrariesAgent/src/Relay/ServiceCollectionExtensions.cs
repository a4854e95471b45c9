/*
 * Registers the relay proxy only when the bound settings are present and enabled. It binds the
 * section to options, adds a named HttpClient whose timeout and connection limit come from those
 * options, then registers the proxy singleton and a hosted service. The client lambdas read
 * options only when the client is built, so the values bound here are the ones they see.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.Agent.Relay;

/// <summary>
/// Extension methods for <see cref="IServiceCollection"/> to register the Gallerel Agent Relay proxy.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Agent Relay proxy as a background service.
    /// No agent should ever expose its API toward the Internet — the Relay holds a
    /// single outbound WebSocket to Azure Relay so the developer never has to open
    /// firewall ports or handle certificates.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration section containing Relay settings.</param>
    /// <param name="sectionName">The configuration section name (default: "Relay").</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddRelayProxy(this IServiceCollection services, IConfiguration configuration, string sectionName = "Relay")
    {
        var relayConfig = configuration.GetSection(sectionName);
        var relaySettings = relayConfig.Get<RelaySettings>();

        // A missing section binds to null, so a missing or disabled section adds nothing and
        // returns the collection unchanged for chaining.
        if (relaySettings == null || !relaySettings.Enabled)
        {
            return services;
        }

        // Binds the same section as IOptions, which the client lambdas below resolve.
        services.Configure<RelaySettings>(relayConfig);

        // Named HttpClient used by RelayProxy to forward requests to the local Agent API.
        services.AddHttpClient("RelayProxy", (sp, client) =>
        {
            var relayOptions = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<RelaySettings>>().Value;
            // Math.Max clamps the timeout, so a value of 0 or below becomes 1 second and 30 stays
            // 30 seconds.
            client.Timeout = TimeSpan.FromSeconds(Math.Max(1, relayOptions.HttpTimeoutSeconds));
        })
        .ConfigurePrimaryHttpMessageHandler(sp =>
        {
            var relayOptions = sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<RelaySettings>>().Value;
            // Redirects and cookies are off, so redirect responses and Set-Cookie headers go back
            // as received instead of being followed or stored.
            return new System.Net.Http.SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false,
                MaxConnectionsPerServer = Math.Max(1, relayOptions.MaxConcurrentRequests),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2),
            };
        });

        services.AddSingleton<RelayProxy>();
        services.AddHostedService<RelayProxyHostedService>();

        return services;
    }
}
