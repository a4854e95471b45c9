/*
 * Registers the named outgoing clients based on one configuration value. When no identity-provider
 * discovery endpoint is set, requests send Windows credentials through a Kerberos handler;
 * otherwise a bearer-token handler is registered instead. Both paths build the same
 * connection-manager client, then call the shared helper for a probe client with a fixed timeout
 * and tell it which path was taken.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Gallerel.Libraries.Authorization.Authentication.HttpHandlers;
using Gallerel.Libraries.AspNetCore.Api;

namespace Gallerel.WebAPICore.DependencyInjection
{
	public static class HttpClientsExtensions
	{
		private const int MonitorAgentProbeTimeoutSeconds = 30;

		public static void AddHttpClientForWebApi(this WebApplicationBuilder builder)
		{
			var identityProviderDiscoveryUrl = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

			// An empty or whitespace value, for example "  ", counts as unset and selects the
			// Kerberos path, and the early return stops the client name from being registered a
			// second time.
			if (string.IsNullOrWhiteSpace(identityProviderDiscoveryUrl))
			{
				// Delegating handlers are resolved per pipeline by the client factory, so this is
				// transient; AddMonitorAgentProbeClient needs this registration when useKerberos
				// is true.
				builder.Services.AddTransient<KerberosTokenHandler>();

				builder.Services
					.AddHttpClient(
						"ApiConnectionManagerClient",
						client =>
						{
							client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
						})
					.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
					{
						UseProxy = false,
						UseDefaultCredentials = true,
					})
					.AddRelayRequestHeadersHandler()
					.AddHttpMessageHandler<KerberosTokenHandler>();

				AddMonitorAgentProbeClient(builder, useKerberos: true);

				return;
			}

			builder.Services.AddTransient<BearerTokenHandler>();

			builder.Services
				.AddHttpClient(
					"ApiConnectionManagerClient",
					client =>
					{
						client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
					})
				.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
				{
					UseProxy = false,
					UseDefaultCredentials = true,
				})
				.AddRelayRequestHeadersHandler();

			AddMonitorAgentProbeClient(builder, useKerberos: false);
		}

		private static void AddMonitorAgentProbeClient(WebApplicationBuilder builder, bool useKerberos)
		{
			var httpClientBuilder = builder.Services
				.AddHttpClient(
					"MonitorAgentProbeClient",
					client =>
					{
						client.DefaultRequestHeaders.Add("User-Agent", "VALRITO API Connection Manager");
						// Each probe request is capped at thirty seconds, and since resilience
						// handlers are removed below, no retry or other timeout is added on top of
						// it.
						client.Timeout = TimeSpan.FromSeconds(MonitorAgentProbeTimeoutSeconds);
					});

			if (useKerberos)
			{
				httpClientBuilder
					.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
					{
						UseProxy = false,
						UseDefaultCredentials = true,
					})
					.AddRelayRequestHeadersHandler()
					.AddHttpMessageHandler<KerberosTokenHandler>();
			}
			else
			{
				httpClientBuilder
					.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
					{
						UseProxy = false,
						UseDefaultCredentials = true,
					})
					.AddRelayRequestHeadersHandler();
			}

			// Removes every resilience handler, including any added through client-wide defaults,
			// so a failing probe is not retried.
			httpClientBuilder.RemoveAllResilienceHandlers();
		}
	}
}
