/*
 * Registers the named HTTP clients the web API uses to call API connections and probe monitor
 * agents, choosing the authentication setup by whether an identity provider discovery endpoint is
 * configured. With no endpoint, both clients send Kerberos credentials through
 * KerberosTokenHandler; otherwise BearerTokenHandler is registered in the container but not
 * attached to either client here. Both clients bypass any proxy and use the process's default
 * credentials. The probe client also gets its own timeout and has resilience handlers removed.
 */
using System.Net.Http;

using Gallerel.Libraries.Authorization.Authentication.HttpHandlers;

namespace Gallerel.WebAPICore.DependencyInjection;

public static class HttpClientsExtensions
{
    /// <summary>
    /// Applied as HttpClient.Timeout on the probe client, so a probe request is abandoned after 30
    /// seconds.
    /// </summary>
    private const int MonitorAgentProbeTimeoutSeconds = 30;

    public static void AddHttpClientForWebApi(this WebApplicationBuilder builder)
    {
        // Check if IdentityProvider is configured
        var identityProviderUrl = builder.Configuration
            .GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        // A missing key, an empty string and whitespace all select the Kerberos branch.
        if (string.IsNullOrWhiteSpace(identityProviderUrl))
        {
            // Authentication with Kerberos
            builder.Services.AddTransient<KerberosTokenHandler>();

            // KerberosTokenHandler must be registered in the container first, because
            // AddHttpMessageHandler resolves it from there for each handler pipeline the factory
            // builds.
            builder.Services.AddHttpClient("ApiConnectionManagerClient", client =>
            {
                client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
            })
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
            {
                UseProxy = false,
                UseDefaultCredentials = true
            })
            .AddHttpMessageHandler<KerberosTokenHandler>();

            AddMonitorAgentProbeClient(builder, true);
        }
        else
        {
            // OAuth2 Bearer token authentication
            builder.Services.AddTransient<BearerTokenHandler>();

            // Same name, header and primary handler as the Kerberos client, but no delegating
            // handler is added, so any token must come from elsewhere.
            builder.Services.AddHttpClient("ApiConnectionManagerClient", client =>
            {
                client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
            })
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
            {
                UseProxy = false,
                UseDefaultCredentials = true
            });

            AddMonitorAgentProbeClient(builder, false);
        }
    }

    /// <summary>
    /// Builds the probe client with the same handler layout as the connection client, passing
    /// useKerberos so the Kerberos handler is chained only in the Kerberos branch.
    /// </summary>
    private static void AddMonitorAgentProbeClient(WebApplicationBuilder builder, bool useKerberos)
    {
        var clientBuilder = builder.Services.AddHttpClient("MonitorAgentProbeClient", client =>
        {
            client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
            client.Timeout = TimeSpan.FromSeconds(MonitorAgentProbeTimeoutSeconds);
        });

        if (useKerberos)
        {
            clientBuilder
                .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
                {
                    UseProxy = false,
                    UseDefaultCredentials = true
                })
                .AddHttpMessageHandler<KerberosTokenHandler>();
        }
        else
        {
            clientBuilder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
            {
                UseProxy = false,
                UseDefaultCredentials = true
            });
        }

        // Drops any resilience handlers applied to HTTP clients, so no retries or resilience
        // timeouts act on the probe and a failed probe surfaces after one attempt bounded by the
        // 30-second timeout.
        clientBuilder.RemoveAllResilienceHandlers();
    }
}
