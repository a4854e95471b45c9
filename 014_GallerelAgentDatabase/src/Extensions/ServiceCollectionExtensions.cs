/*
 * Registers the AI diagnostics pipeline: one keyed factory delegate per chat provider, a
 * ChatClientFactory that picks a delegate by the configured provider name, the diagnostics
 * collector with its background service, the processor, and one shared result object. Each
 * delegate reads settings only when invoked, so changed settings apply to the next client built
 * without registering again. The private builders check required settings and throw
 * InvalidOperationException when any are missing.
 */
using Gallerel.Agent.Database.DataPipelines;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Database.BackgroundServices;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Prompts;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Tools;
using Gallerel.Agent.Database.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Grpc;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Model;
using Azure;
using Azure.AI.OpenAI;
using Microsoft.Extensions.AI;
using OpenAI;
using System.ClientModel;

namespace Gallerel.Agent.Database.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Register AI services.
    /// </summary>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register keyed singletons for each provider
        services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            // Keys are lowercase because ChatClientFactory lowercases the configured provider
            // before lookup, so "OpenAI" in settings resolves to "openai".
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            
            // The delegate, not a client, is the singleton: every call builds a new client from
            // CurrentValue, so a changed key or model takes effect on the next call.
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // As with every provider here, settings errors surface when a client is requested, not
        // when the container is built.
        services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // This key is an alias of "azure": both build the same kind of Azure OpenAI client, so
        // either spelling works in settings.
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

        // Register the main factory
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        services.AddCollector<AiDiagnosticsMonitoringDataCollector,
                                  AIDiagnosticsBackgroundService,
                                  MonitorUnionType,
                                  SourceType,
                                  AiDiagnosticsSettingsModel>();

        services.AddProcessor<AiDiagnosticsMonitorDataProcessor,
                                    MonitorUnionType,
                                    SourceType>("Monitoring");

        // One AIDiagnosticsResult instance is shared by everything that resolves it, for the life
        // of the container.
        services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    /// <summary>
    /// DeploymentOrModel names the OpenAI model, and a null or empty ApiKey throws before any
    /// client is created.
    /// </summary>
    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger? logger)
    {
        if (string.IsNullOrEmpty(config.ApiKey))
            throw new InvalidOperationException("API Key is required for OpenAI provider");

        logger?.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

        return new OpenAIClient(config.ApiKey)
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    /// <summary>
    /// Endpoint is checked before ApiKey, so a missing endpoint is reported first; Endpoint must
    /// also be an absolute URI, because new Uri throws UriFormatException otherwise.
    /// </summary>
    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger? logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
            throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
        
        if (string.IsNullOrEmpty(config.ApiKey))
            throw new InvalidOperationException("API Key is required for Azure OpenAI provider");

        logger?.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}", 
            config.Endpoint, config.DeploymentOrModel);

        return new AzureOpenAIClient(
                new Uri(config.Endpoint),
                new AzureKeyCredential(config.ApiKey))
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    /// <summary>
    /// Needs an endpoint but no key, and a null model name is passed as empty text. Only this
    /// provider's client is wrapped with function invocation here, so tool calls the model returns
    /// are executed by the pipeline.
    /// </summary>
    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger? logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
            throw new InvalidOperationException("Endpoint is required for Ollama provider");

        logger?.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}", 
            config.Endpoint, config.DeploymentOrModel);

        var uri = new Uri(config.Endpoint);        
        IChatClient chatClient = new OllamaSharp.OllamaApiClient(uri, config.DeploymentOrModel ?? string.Empty);

        // We can trhow reflection error if we use UseFunctionInvocation or UseOpenTelemetry...	
        // https://github.com/microsoft/extensions-ai-snippets/issues/1#issuecomment-2715165404	
        // https://github.com/dotnet/maui-samples/tree/main/10.0/BasicAI/OllamaDemos
        return chatClient.AsBuilder().UseFunctionInvocation().Build();
    }
}
