/*
 * Registers everything the AI diagnostics pipeline needs. It adds one keyed Func<IChatClient> per
 * provider name, plus ChatClientFactory to choose among them, a collector with its background
 * service, a "Monitoring" processor and a singleton result holder. Each keyed delegate captures
 * the options monitor once but reads CurrentValue on every call. That call passes the settings to
 * a private Create method, which checks the required fields and throws InvalidOperationException
 * before building a client.
 */
namespace Gallerel.Agent.LogFileParser.Extensions;

using System;

using Azure;
using Azure.AI.OpenAI;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.BackgroundServices;
using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;

using OpenAI;

using OllamaSharp;
using Gallerel.Agent.LogFileParser.Settings;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Returns the same collection so registrations can be chained.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Configure IChatClient factories for dependency injection
        // Provide flexibility in choosing between Azure, OpenAI, or Ollama providers
        services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            // Resolved once, when the keyed singleton is first requested; only CurrentValue inside
            // the returned lambda is read per call.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // A second key pointing at the same Azure builder, so both "Azure" and "AzureOpenAI" in
        // settings resolve to the same kind of client.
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

        // Register chat client factory that uses configuration to determine provider
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        // AI Diagnostics monitoring data collector
        services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();

        // AI Diagnostics monitoring data processor
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // AI Diagnostics result
        services.AddSingleton<AIDiagnosticsResult>();
               
        return services;
    }

    /// <summary>
    /// Only the API key is checked; DeploymentOrModel goes straight to GetChatClient without
    /// validation.
    /// </summary>
    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
        
        var openAiClient = new OpenAIClient(config.ApiKey);
        return openAiClient.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }

    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // The endpoint is checked before the key, so settings missing both report the endpoint
        // first.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
        }
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for Azure OpenAI provider");
        }

        logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}", config.Endpoint, config.DeploymentOrModel);

        // Explicit API key credential
        var cred = new AzureKeyCredential(config.ApiKey!);
        // new Uri throws UriFormatException when the endpoint text is not an absolute URI, even
        // though it passed the empty check.
        var azureClient = new AzureOpenAIClient(new Uri(config.Endpoint!), cred);
        return azureClient.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }

    /// <summary>
    /// Only the endpoint is required here, because no API key is passed to this client.
    /// </summary>
    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}", config.Endpoint, config.DeploymentOrModel);

        var baseUri = new Uri(config.Endpoint);
        // The model name is given to the client as its default model.
        IChatClient ollamaClient = new OllamaApiClient(baseUri, config.DeploymentOrModel);
        
        // Wrap with function invocation middleware to enable automatic tool calls
        return ollamaClient.AsBuilder().UseFunctionInvocation().Build();
    }
}
