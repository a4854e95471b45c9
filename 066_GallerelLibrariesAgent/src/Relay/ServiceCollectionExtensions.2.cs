/*
 * Registers the relay proxy only when its configuration section enables it, then binds that
 * section to options so the client and handler factories read their limits when the client is
 * built.
 */
namespace Gallerel.Libraries.Agent.Relay;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the shared <see cref="RelayProxy"/>, its <c>RelayProxy</c>-named
    /// <see cref="HttpClient"/> (which uses a <see cref="SocketsHttpHandler"/>), and the
    /// <see cref="RelayProxyHostedService"/>.
    /// No-op when the configuration section is missing or its <c>Enabled</c> setting is <c>false</c>.
    /// </summary>
    public static IServiceCollection AddRelayProxy(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = "Relay")
    {
        var configSection = configuration.GetSection(sectionName);
        var settings = configSection.Get<RelaySettings>();
        // A missing section binds to null, and both that and Enabled set to false return before
        // anything is registered, so no relay services exist.
        if (settings == null || !settings.Enabled)
        {
            return services;
        }

        services.Configure<RelaySettings>(configSection);

        services
            .AddHttpClient("RelayProxy", (sp, client) =>
            {
                var opts = sp.GetRequiredService<IOptions<RelaySettings>>().Value;
                // Values below one are raised to one, so HttpTimeoutSeconds of 0 or -5 gives a 1
                // second timeout.
                client.Timeout = TimeSpan.FromSeconds(Math.Max(1, opts.HttpTimeoutSeconds));
            })
            .ConfigurePrimaryHttpMessageHandler(sp =>
            {
                var opts = sp.GetRequiredService<IOptions<RelaySettings>>().Value;
                return new SocketsHttpHandler
                {
                    AllowAutoRedirect = false,
                    UseCookies = false,
                    MaxConnectionsPerServer = Math.Max(1, opts.MaxConcurrentRequests),
                    PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2),
                };
            });

        services.AddSingleton<RelayProxy>();
        services.AddHostedService<RelayProxyHostedService>();
        return services;
    }
}
