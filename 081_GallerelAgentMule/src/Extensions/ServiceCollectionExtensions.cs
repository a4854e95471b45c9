/*
 * Wires AI diagnostics into dependency injection. It registers one keyed singleton
 * Func<IChatClient> per provider name, ChatClientFactory to pick among them, the collector and
 * processor pipeline parts, and the shared AIDiagnosticsResult. Each keyed factory captures the
 * options monitor and a logger once, but reads CurrentValue and builds a new client on every call,
 * so endpoint, key or model changes apply without a restart. Each Create method checks its
 * required settings and throws InvalidOperationException before any client is built.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.ClientModel;
using Azure;
using Azure.AI.OpenAI;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Mule.BackgroundServices;
using Gallerel.Agent.Mule.DataPipelines;
using Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.Mule.Settings;
using OllamaSharp;
using OpenAI;

namespace Gallerel.Agent.Mule.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers AI diagnostics services, chat client factories, and pipeline components.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register IChatClient factories for each provider
        services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            // The delegate is the singleton, not the client; each call builds a new client from
            // the settings at that moment.
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // "azure" and "azureopenai" are two keys for the same Azure OpenAI creation, so either
        // provider value works.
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

        // Register ChatClientFactory that resolves provider at runtime
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        // Register background service and pipeline registrations using generic constraints
        services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType,
            SourceType, AiDiagnosticsSettingsModel>();
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // It is a singleton, so the status the collector writes on one pass is still there on the
        // next pass and for every other consumer.
        services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Only the API key is checked here; the model name is passed on without a check.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

        var client = new OpenAIClient(config.ApiKey);
        // AsIChatClient adapts the OpenAI SDK chat client to the Microsoft.Extensions.AI
        // IChatClient that the collector calls.
        return client.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }

    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Both endpoint and key are required, and the endpoint must also be an absolute URI, or
        // the Uri constructor throws UriFormatException.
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

        var azureClient = new Azure.AI.OpenAI.AzureOpenAIClient(new Uri(config.Endpoint), new Azure.AzureKeyCredential(config.ApiKey));
        return azureClient.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }

    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Ollama needs only an endpoint, no key.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);

        var endpointUri = new Uri(config.Endpoint);
        // A null model is passed as an empty string.
        IChatClient client = new OllamaSharp.OllamaApiClient(endpointUri, config.DeploymentOrModel ?? string.Empty);
        // Unlike the other two providers, this client is wrapped with function invocation through
        // the ChatClientBuilder pipeline.
        return client.AsBuilder().UseFunctionInvocation().Build();
    }
}
