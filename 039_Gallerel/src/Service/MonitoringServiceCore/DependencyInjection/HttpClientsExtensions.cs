/*
 * Registers three named HttpClient configurations with IHttpClientFactory, and consumers must
 * request a client by the exact name given here. Each one sets a User-Agent and a primary handler.
 * The handler decides whether a proxy is used and whether the process identity is sent as
 * credentials.
 */
using Gallerel.Libraries.AspNetCore.Api;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection
{
    /// <summary>
    /// Provides extension methods for the http clients.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the http clients class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>

    public static class HttpClientsExtensions
    {
        /// <summary>
        /// Register HttpClientFactory
        /// </summary>
        /// <param name="builder">WebAppBuilder</param>
        public static void AddHttpClientForMonitoringService(this WebApplicationBuilder builder)
        {
            //https://learn.microsoft.com/en-us/aspnet/core/fundamentals/http-requests?view=aspnetcore-10.0
            // HttpClientFactory now uses named Configuration
            builder.Services.AddHttpClient("ApiConnectionManagerClient", client =>
            {
                client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
            }).ConfigurePrimaryHttpMessageHandler(() =>
            {
                // The factory calls this lambda whenever it creates a new primary handler. This
                // client bypasses any proxy and sends the service's own Windows identity to the
                // target for integrated authentication. AddRelayRequestHeadersHandler extends only
                // this client's pipeline; the webhook clients do not get it.
                return new HttpClientHandler()
                {
                    UseProxy=false,
                    UseDefaultCredentials = true
                };
            }).AddRelayRequestHeadersHandler();
        }

        /// <summary>
        /// Register HttpClientFactory
        /// </summary>
        /// <param name="builder">WebAppBuilder</param>
        public static void AddHttpClientForWebhookAlarm(this WebApplicationBuilder builder)
        {
            // The two webhook variants differ only in proxy use, so the caller picks one by name.
            // Neither sends the service identity to the webhook endpoint.
            builder.Services.AddHttpClient("WebhookAlarmClient.NoProxy", client =>
            {
                client.DefaultRequestHeaders.Add("User-Agent", "Gallerel Webhook Alarm");
            }).ConfigurePrimaryHttpMessageHandler(() =>
            {
                return new HttpClientHandler()
                {
                    UseProxy = false,
                    UseDefaultCredentials = false
                };
            });

            builder.Services.AddHttpClient("WebhookAlarmClient.WithSystemProxy", client =>
            {
                client.DefaultRequestHeaders.Add("User-Agent", "Gallerel Webhook Alarm");
            }).ConfigurePrimaryHttpMessageHandler(() =>
            {
                // Routes through the system proxy; because UseDefaultCredentials is false,
                // credentials reach only the proxy and never the webhook endpoint.
                return new HttpClientHandler()
                {
                    UseProxy = true,
                    DefaultProxyCredentials = System.Net.CredentialCache.DefaultCredentials, // Passes the current Windows identity to proxy for NTLM/Kerberos
                    UseDefaultCredentials = false
                };
            });
        }
    }
}
