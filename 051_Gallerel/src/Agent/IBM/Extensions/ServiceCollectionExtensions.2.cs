/*
 * Registers the AI diagnostics services: four keyed delegates ("openai", "azure", "azureopenai",
 * "ollama"), each building a chat client from the current settings, plus the selecting factory, a
 * data collector, a "Monitoring" processor and a result singleton. The keys must stay lowercase,
 * because the selecting factory lowercases the configured provider before it looks one up.
 * Settings are checked only when a delegate is invoked, so missing values surface then and not at
 * startup.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.IBM.DataPipelines;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.IBM.BackgroundServices;

using Azure.AI.OpenAI;

using Azure;

using Microsoft.Extensions.AI;

using OllamaSharp;

using System.ClientModel;

using OpenAI;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Common;

namespace Gallerel.Agent.IBM.Extensions;

/// <summary>
/// Extension methods for IServiceCollection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds AI diagnostics services to the service collection.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register chat client factories as keyed services for provider selection
        services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            // The monitor and logger are resolved once, when the keyed singleton is first built,
            // and the returned lambda captures them.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();

            // CurrentValue is read inside the lambda, so each client built picks up the latest
            // settings.
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // An alias of "azure" that runs the same builder, so either spelling in configuration
        // selects Azure OpenAI.
        services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();

            return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Register the chat client factory that selects the appropriate provider implementation
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        // Register the collector with correct name and return type
        services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();

        // Register the processor with correct name
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>(pipelineName: "Monitoring");

        // Register AIDiagnosticsResult as a singleton
        services.AddSingleton<AIDiagnosticsResult>();

        // Returns the same collection so calls can be chained.
        return services;
    }

    /// <summary>
    /// Creates an OpenAI chat client from configuration settings.
    /// </summary>
    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // A null or empty key throws on the first client request for this provider.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

        var openAiClient = new OpenAIClient(config.ApiKey);
        // For OpenAI, DeploymentOrModel is taken as the model name.
        var chatClient = openAiClient.GetChatClient(config.DeploymentOrModel);
        return chatClient.AsIChatClient();
    }

    /// <summary>
    /// Creates an Azure OpenAI chat client from configuration settings.
    /// </summary>
    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // The endpoint is checked before the key, so settings missing both report the endpoint.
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

        // A relative or malformed endpoint makes the Uri constructor throw before any client is
        // built.
        var azureEndpoint = new Uri(config.Endpoint);
        var credential = new AzureKeyCredential(config.ApiKey);
        var azureClient = new AzureOpenAIClient(azureEndpoint, credential);
        // For Azure, DeploymentOrModel names the deployment on that resource.
        var chatClient = azureClient.GetChatClient(config.DeploymentOrModel);
        return chatClient.AsIChatClient();
    }

    /// <summary>
    /// Creates an Ollama chat client from configuration settings.
    /// </summary>
    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}", 
            config.Endpoint, config.DeploymentOrModel);

        var ollamaEndpoint = new Uri(config.Endpoint);

        // Ollama takes only an endpoint and a default model, with no API key.
        IChatClient ollamaClient = new OllamaApiClient(ollamaEndpoint, config.DeploymentOrModel);
        // Only the Ollama client is wrapped with function-invocation middleware, which runs tool
        // calls the model asks for; the OpenAI and Azure clients are returned unwrapped.
        return ollamaClient.AsBuilder()
            .UseFunctionInvocation()
            .Build();
    }
}
