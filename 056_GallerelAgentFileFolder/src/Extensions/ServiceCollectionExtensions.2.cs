/*
 * Registers the AI-diagnostics pipeline: one keyed Func<IChatClient> per provider name, the
 * ChatClientFactory that picks among them, and the collector, processor and result wrapper.
 * ChatClientFactory lowercases the configured provider, defaulting to "azure", and resolves the
 * delegate under that key, so each key here must be lowercase. Every delegate reads the current
 * settings each time it is invoked and builds a new client, so settings changes apply on the next
 * call. The private builders check the settings they need and throw InvalidOperationException when
 * a client is requested, not at startup.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.BackgroundServices;
using Gallerel.Agent.FileFolder.DataPipelines;
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Agent.FileFolder.Settings;

using OllamaSharp;

using OpenAI;

namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Extension methods for <see cref="IServiceCollection"/> to configure AI diagnostics services.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds AI diagnostics services and configures the monitoring data collector and processor.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register keyed chat client factories for different AI providers
        services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            // The monitor and logger are resolved once, when this keyed delegate is first
            // requested; the settings value itself is read only inside the returned lambda.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<OpenAIChatClientFactory>>();
            return (() => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        // Both "azure" and "azureopenai" lead to the same builder, so a provider setting of
        // "Azure" or "AzureOpenAI" works after ChatClientFactory lowercases it.
        services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AzureOpenAIChatClientFactory>>();
            return (() => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AzureOpenAIChatClientFactory>>();
            return (() => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<OllamaChatClientFactory>>();
            return (() => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger));
        });

        // Register main chat client factory
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        // Register collectors and processors
        services.AddCollector<AiDiagnosticsMonitoringDataCollector,
            AIDiagnosticsBackgroundService,
            MonitorUnionType,
            SourceType,
            AiDiagnosticsSettingsModel>();

        services.AddProcessor<AiDiagnosticsMonitorDataProcessor,
            MonitorUnionType,
            SourceType>("Monitoring");

        // Register the wrapper for DI
        services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
    {
        // Only the API key is checked here; DeploymentOrModel is passed to GetChatClient as given.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
        // Each invocation creates a new OpenAIClient, so every GetChatClient call returns a fresh
        // client.
        return new OpenAIClient(config.ApiKey)
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
    {
        // The endpoint is checked before the key, so a configuration missing both reports the
        // endpoint. A malformed endpoint passes this check and fails later in the Uri constructor
        // with UriFormatException.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
        }
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for Azure OpenAI provider");
        }

        logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);
        return new Azure.AI.OpenAI.AzureOpenAIClient(new Uri(config.Endpoint), new Azure.AzureKeyCredential(config.ApiKey))
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
    {
        // Ollama needs only an endpoint; this builder reads no API key.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);
        var uri = new Uri(config.Endpoint);

        // The model name goes straight to the Ollama client, with an empty string when none is
        // set.
        IChatClient chatClient = new OllamaApiClient(uri, config?.DeploymentOrModel ?? string.Empty);

        // Only the Ollama client is wrapped with function-invocation middleware, so tool calls
        // returned by the model are executed by the pipeline; the OpenAI and Azure clients are
        // returned unwrapped.
        return chatClient
            .AsBuilder()
            .UseFunctionInvocation()
            .Build();
    }
}
