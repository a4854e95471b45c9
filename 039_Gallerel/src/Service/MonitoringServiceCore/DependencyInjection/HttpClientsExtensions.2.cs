/*
 * Registers named HttpClient configurations with IHttpClientFactory: one for the service's
 * internal API calls that bypasses any proxy and sends the process's default credentials, and two
 * webhook clients that differ only in whether they use the system proxy. Consumers must ask for
 * each client by the exact name string given here.
 */
using System.Net;
using System.Net.Http;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection;

public static class HttpClientsExtensions
{
	public static void AddHttpClientForMonitoringService(this WebApplicationBuilder builder)
	{
		// Named client for internal HTTP-calls for Gallerel 'MonitoringService'
		builder.Services.AddHttpClient("ApiConnectionManagerClient", client =>
		{
			client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
		}).ConfigurePrimaryHttpMessageHandler(() =>
        {
            return new HttpClientHandler
            {
                UseProxy = false,
                UseDefaultCredentials = true
            };
        });
	}
	
	public static void AddHttpClientForWebhookAlarm(this WebApplicationBuilder builder)
	{
		builder.Services.AddHttpClient("WebhookAlarmClient.NoProxy", client =>
		{
			client.DefaultRequestHeaders.Add("User-Agent", "Gallerel Webhook Alarm");
		}).ConfigurePrimaryHttpMessageHandler(() =>
		{
			return new HttpClientHandler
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
			// The proxy is authenticated with the process's default credentials, while
			// UseDefaultCredentials stays false so those credentials are not also offered to the
			// webhook server itself.
			return new HttpClientHandler
			{
				UseProxy = true,
				DefaultProxyCredentials = CredentialCache.DefaultCredentials,
				UseDefaultCredentials = false
			};
		});
	}
}
