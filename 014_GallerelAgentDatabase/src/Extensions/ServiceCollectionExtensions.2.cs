using System;
using System.ClientModel;
using System.Net.Http;
using Azure;
using Azure.AI.OpenAI;
using Gallerel.Agent.Database.BackgroundServices;
using Gallerel.Agent.Database.DataPipelines;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using OllamaSharp;
using OpenAI;
using OpenAI.Chat;
using Gallerel.Agent.Database.Settings;

namespace Gallerel.Agent.Database.Extensions;

/// <summary>
///     Extension methods for IServiceCollection to register AI Diagnostics Monitor services and related dependencies.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Registers AI Diagnostics monitoring services, background tasks, and related dependencies in the DI container.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register IChatClient factory that resolves based on current Provider configuration
        _ = services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            // The monitor is captured here, not its value, so each call to the returned delegate
            // reads the settings current at that moment.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            // The delegate is the singleton; it builds a new client on every call, so a changed
            // key or model takes effect on the next request without a restart.
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Registered under both "azure" and "azureopenai" so either provider name resolves to the
        // same Azure client builder.
        _ = services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            // Both Azure keys log under the Azure factory category, so their messages look alike
            // whichever name was configured.
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        _ = services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Ollama is the only provider wrapped with function invocation; the OpenAI and Azure
        // clients are returned without it.
        _ = services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();
            return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
        });

        // ChatClientFactory looks up the keyed delegates above by the lowercased provider name, so
        // these keys must stay lowercase.
        _ = services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        // Register AI Diagnostics DataCollector with its BackgroundService
        _ = services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType,
            AiDiagnosticsSettingsModel>();

        // Register the AI Diagnostics MonitorDataProcessor for processing routed messages
        _ = services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // Register shared singleton for AI Diagnostics analysis results
        _ = services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    /// <summary>
    ///     Creates an OpenAI chat client with API key authentication.
    /// </summary>
    /// <param name="config">The AI Diagnostics configuration.</param>
    /// <param name="logger">The logger instance.</param>
    /// <returns>An configured IChatClient instance.</returns>
    /// <remarks>
    ///     Supports GPT-4o, GPT-4o-mini, and other OpenAI models.
    ///     Endpoint is not required; uses default OpenAI endpoint.
    /// </remarks>
    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Checked before anything is built so a missing key fails with a clear message on the call
        // that needs the client, not at startup.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

        // Create OpenAIClient with default endpoint (OpenAI.com hosted)
        var openAiClient = new OpenAIClient(config.ApiKey);

        // Get the chat client from the OpenAI API
        var chatClient = openAiClient.GetChatClient(config.DeploymentOrModel);

        // Use the extension method AsIChatClient() to convert to IChatClient
        return chatClient.AsIChatClient();
    }

    /// <summary>
    ///     Creates an Azure OpenAI chat client with API key authentication.
    /// </summary>
    /// <param name="config">The AI Diagnostics configuration.</param>
    /// <param name="logger">The logger instance.</param>
    /// <returns>An configured IChatClient instance.</returns>
    /// <remarks>
    ///     Supports Azure OpenAI service with deployment-based endpoints.
    ///     Endpoint should point to your Azure OpenAI resource deployment.
    /// </remarks>
    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Endpoint is checked before the key, so with both missing the endpoint error is the one
        // reported.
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

        // new Uri throws UriFormatException if the endpoint is not an absolute URI; the empty
        // check above does not catch that.
        var azureOpenAiClient = new AzureOpenAIClient(
            new Uri(config.Endpoint),
            new ApiKeyCredential(config.ApiKey));

        // Get the chat client for the deployment
        var chatClient = azureOpenAiClient.GetChatClient(config.DeploymentOrModel);

        // Use the extension method AsIChatClient() to convert to IChatClient
        return chatClient.AsIChatClient();
    }

    /// <summary>
    ///     Creates an Ollama chat client with function/tool calling support.
    /// </summary>
    /// <param name="config">The AI Diagnostics configuration.</param>
    /// <param name="logger">The logger instance.</param>
    /// <returns>An configured IChatClient instance.</returns>
    /// <remarks>
    ///     Local LLM via Ollama (typically http://localhost:11434).
    ///     Full function/tool calling support enabled via FunctionInvokingChatClient middleware.
    /// </remarks>
    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Ollama needs no API key, only an endpoint; any ApiKey in the settings is ignored here.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug(
            "Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint,
            config.DeploymentOrModel);

        // As with Azure, a non-absolute endpoint throws here rather than in the empty check.
        var ollamaUri = new Uri(config.Endpoint);
        // A null model becomes an empty string so the client can still be created without one.
        IChatClient baseChatClient = new OllamaApiClient(ollamaUri, config.DeploymentOrModel ?? string.Empty);

        // Wrap with FunctionInvokingChatClient middleware to enable tool/function calling
        // Without this, the LLM cannot invoke registered tools
        return baseChatClient.AsBuilder().UseFunctionInvocation().Build();
    }
}
