using Azure;
using Azure.AI.OpenAI;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using Gallerel.Agent.WebServices.BackgroundServices;
using Gallerel.Agent.WebServices.DataPipelines;
using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Utilities;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Settings;

using OpenAI;

using OllamaSharp;

using System.ClientModel;

#pragma warning disable S1121 // this is on purpose for statement related to local functions.

namespace Gallerel.Agent.WebServices.Extensions;

/// <summary>
/// Extension methods for configuring dependency injection services.
/// </summary>
public static class ServiceCollectionExtensions
{
	/// <summary>
	/// Registers all AI Diagnostics services with the dependency injection container.
	/// This extension encapsulates all service registrations needed for AI Diagnostics functionality.
	/// </summary>
	/// <param name="services">The service collection to add services to.</param>
	/// <returns>The updated service collection for method chaining.</returns>
	/// <remarks>
	/// <para><strong>Registered Services:</strong></para>
	/// <list type="number">
	/// <item><description><strong>Chat Client Factories</strong> - Keyed singletons for OpenAI, Azure OpenAI, and Ollama</description></item>
	/// <item><description><strong>Chat Client Factory</strong> - Central factory for creating AI chat clients</description></item>
	/// <item><description><strong>Data Collector</strong> - Fetches and stages AI analysis requests</description></item>
	/// <item><description><strong>Background Service</strong> - Orchestrates periodic collection cycles</description></item>
	/// <item><description><strong>Monitor Data Processor</strong> - Transforms collected data for consumption</description></item>
	/// <item><description><strong>AI Diagnostics Result</strong> - Singleton for caching health snapshots</description></item>
	/// </list>
	/// </remarks>
	public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
	{
		// Each provider is registered as a keyed singleton Func rather than a client, so the
		// singleton only holds the options monitor and logger. A new IChatClient is built on every
		// invocation from the settings current at that moment, which lets configuration changes
		// take effect without a restart.
		_ = services.AddKeyedSingleton<Func<IChatClient>>("openai", static (serviceProvider, key) =>
		{
			var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
			var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();

			// The settings are read through CurrentValue inside the lambda, not captured outside
			// it. Capturing the value here would freeze the configuration that was in force when
			// the factory was first resolved.
			return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
		});

		// Register keyed services for different AI providers - each with its own factory
		_ = services.AddKeyedSingleton<Func<IChatClient>>("azure", static (serviceProvider, key) =>
		{
			var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
			var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

			return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
		});

		// Also register with legacy "azureopenai" key for backwards compatibility
		_ = services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", static (serviceProvider, key) =>
		{
			// This registration duplicates the "azure" one under a second key, so both keys
			// resolve to the same Azure OpenAI behaviour. If one registration changes, the other
			// must change with it, or the two keys will diverge.
			var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
			var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

			return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
		});

		// The validation in the Create methods runs only when the returned Func is invoked, not
		// when the container resolves it. A misconfigured provider therefore fails at first use
		// with an InvalidOperationException.
		_ = services.AddKeyedSingleton<Func<IChatClient>>("ollama", static (serviceProvider, key) =>
		{
			var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
			var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();

			return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
		});

		// Register the central factory that routes to the appropriate provider-specific factory
		_ = services.AddSingleton<IChatClientFactory, ChatClientFactory>();

		// Register the AI Diagnostics collector background service
		// Note: AddCollector<TCollector, TBackgroundService, TMonitorUnion, TSourceType, TSettings> is a generic extension
		_ = services
			.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();

		// Register the AI Diagnostics data processor
		// Note: AddProcessor<TMonitorDataProcessor, TMonitorUnion, TSourceType> is a generic extension
		_ = services
			.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

		// Register the AI Diagnostics result (singleton for caching AI analysis snapshot)

		_ = services
			.AddSingleton<AIDiagnosticsResult>();

		return services;
	}

	/// <summary>
	/// Creates an OpenAI chat client for the given configuration.
	/// </summary>
	/// <param name="config">AI Diagnostics configuration settings.</param>
	/// <param name="logger">Logger instance for diagnostics.</param>
	/// <returns>Configured IChatClient for OpenAI.</returns>
	/// <exception cref="InvalidOperationException">Thrown when required configuration is missing.</exception>
	private static IChatClient CreateOpenAIChatClient(
				AiDiagnosticsSettingsModel config,
				ILogger logger)
	{
		// A missing or empty key fails fast here with a clear message instead of failing later
		// inside the OpenAI client.
		if (string.IsNullOrEmpty(config.ApiKey))
		{
			throw new InvalidOperationException("API Key is required for OpenAI provider");
		}

		logger.LogDebug(
			"Creating OpenAI chat client for model: {Model}",
			config.DeploymentOrModel);

		// Create OpenAI client directly as per MEAI v10.2.0 documentation
		var openAIClient = new OpenAI.OpenAIClient(config.ApiKey);

		// No endpoint is used for this provider, so a configured Endpoint value has no effect on
		// it.
		return openAIClient
					.GetChatClient(config.DeploymentOrModel)
					.AsIChatClient();
	}

	/// <summary>
	/// Creates an Azure OpenAI chat client for the given configuration.
	/// </summary>
	/// <param name="config">AI Diagnostics configuration settings.</param>
	/// <param name="logger">Logger instance for diagnostics.</param>
	/// <returns>Configured IChatClient for Azure OpenAI.</returns>
	/// <exception cref="InvalidOperationException">Thrown when required configuration is missing.</exception>
	private static IChatClient CreateAzureOpenAIChatClient(
		AiDiagnosticsSettingsModel config,
		ILogger logger)
	{
		// The endpoint is checked before the key, so when both are missing the error reports the
		// endpoint. A non-empty value that is not an absolute URI still throws a
		// UriFormatException when the Uri is built below.
		if (string.IsNullOrEmpty(config.Endpoint))
		{
			throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
		}

		if (string.IsNullOrEmpty(config.ApiKey))
		{
			throw new InvalidOperationException("API Key is required for Azure OpenAI provider");
		}

		logger.LogDebug(
			"Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}",
			config.Endpoint,
			config.DeploymentOrModel);

		// Create Azure OpenAI client directly as per MEAI v10.2.0 documentation
		var azureOpenAIClient = new AzureOpenAIClient(
			endpoint: new Uri(config.Endpoint),
			credential: new AzureKeyCredential(config.ApiKey));

		return azureOpenAIClient
				.GetChatClient(config.DeploymentOrModel)
				.AsIChatClient();
	}

	/// <summary>
	/// Creates an Ollama chat client for the given configuration.
	/// Creates a new OllamaApiClient on each call to allow per-request endpoint configuration changes.
	/// </summary>
	/// <param name="config">AI Diagnostics configuration settings.</param>
	/// <param name="logger">Logger instance for diagnostics.</param>
	/// <returns>Configured IChatClient for Ollama.</returns>
	/// <exception cref="InvalidOperationException">Thrown when required configuration is missing.</exception>
	private static IChatClient CreateOllamaChatClient(
		AiDiagnosticsSettingsModel config,
		ILogger logger)
	{
		// Ollama requires only an endpoint. ApiKey is never read for this provider.
		if (string.IsNullOrEmpty(config.Endpoint))
		{
			throw new InvalidOperationException("Endpoint is required for Ollama provider");
		}

		logger.LogDebug(
			"Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
			config.Endpoint,
			config.DeploymentOrModel);

		// Create OllamaApiClient as IChatClient per MEAI v10.2.0 documentation
		var ollamaUri = new Uri(config.Endpoint);
		// The OllamaApiClient is cast to IChatClient so that the builder extensions from
		// Microsoft.Extensions.AI apply to it.
		IChatClient ollamaChatClient = new OllamaApiClient(
												ollamaUri,
												config.DeploymentOrModel);

		// Enable function invocation (tool calling) for Ollama
		return ollamaChatClient
					.AsBuilder()
					.UseFunctionInvocation()
					.Build();
	}
}
