using System.ClientModel;

using Azure;
using Azure.AI.OpenAI;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.BackgroundServices;
using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;

using OllamaSharp;

using OpenAI;

namespace Gallerel.Agent.Azure.Extensions;

/// <summary>
/// Extension methods for registering AI Diagnostics monitoring services in the DI container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers AI Diagnostics monitoring services including the background service,
    /// data collector, and processor for AI-powered deployment analysis.
    /// </summary>
    /// <param name="services">The service collection to add services to.</param>
    /// <returns>The service collection for chaining.</returns>
    /// <remarks>
    /// <para>
    /// This registration enables:
    /// <list type="bullet">
    /// <item><description>Background processing via AIDiagnosticsBackgroundService</description></item>
    /// <item><description>Data collection via AiDiagnosticsMonitoringDataCollector</description></item>
    /// <item><description>Data processing via AiDiagnosticsMonitorDataProcessor</description></item>
    /// </list>
    /// </para>
    /// <para>
    /// The AI provider supports OpenAI, Azure OpenAI and Ollama backends. Configuration
    /// determines which provider is used for deployment analysis.
    /// </para>
    /// </remarks>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register OpenAI chat client factory
        _ = services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            // The closure reads CurrentValue on every call, so settings changes apply to the next
            // client without a restart. Each call builds a new client.
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Register Azure OpenAI chat client factory
        _ = services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Register Azure OpenAI chat client factory (alias for "azure")
        _ = services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            // This alias shares the Azure logger category with the "azure" registration.
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Register Ollama chat client factory
        _ = services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();
            return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
        });

        // Register the chat client factory
        _ = services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        _ = services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();
        _ = services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // A single AIDiagnosticsResult instance is shared by everything that resolves it.
        _ = services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Validation runs when a client is requested, not at registration. Missing settings
        // surface from GetChatClient at run time, not at startup.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

        return new OpenAI.OpenAIClient(config.ApiKey)
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // The endpoint is checked before the key, so when both are missing only the endpoint error
        // is reported.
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

        // For Azure, DeploymentOrModel is passed as the deployment name. For OpenAI it is the
        // model name.
        return new AzureOpenAIClient(new Uri(config.Endpoint), new AzureKeyCredential(config.ApiKey))
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);

        // A malformed or relative endpoint makes the Uri constructor throw a UriFormatException
        // rather than the InvalidOperationException used for missing values.
        var endpoint = new Uri(config.Endpoint);
        // This is the only provider wrapped with function invocation. OpenAI and Azure clients are
        // returned without it. A null model becomes an empty string here, where the other
        // providers pass it through unchanged.
        return ((IChatClient)new OllamaApiClient(endpoint, config.DeploymentOrModel ?? string.Empty)).AsBuilder()
                                                                                      .UseFunctionInvocation()
                                                                                      .Build();
    }
}

/// <summary>
/// Factory for creating chat client instances based on configured provider.
/// </summary>
public class ChatClientFactory : IChatClientFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    private readonly ILogger<ChatClientFactory> _logger;

    public ChatClientFactory(
        IServiceProvider serviceProvider,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
        ILogger<ChatClientFactory> logger)
    {
        _serviceProvider = serviceProvider;
        _settingsMonitor = settingsMonitor;
        _logger = logger;
    }

    /// <summary>
    /// This resolves the provider from current settings on each call, so each call can return a
    /// different provider's client.
    /// </summary>
    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        // Keys are registered in lower case, so "Azure" or "OPENAI" still match. A null provider
        // falls back to "azure". An empty string stays empty, matches no key and throws below.
        var providerName = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", providerName);

        // GetKeyedService returns null for an unregistered key, which becomes the
        // NotSupportedException below. Both "azure" and "azureopenai" resolve to the same factory
        // shape.
        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(providerName);

        // The message echoes the raw configured value rather than the lowered key, so users see
        // what they typed.
        return factory == null
            ? throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'")
            : factory();
    }
}

/// <summary>
/// Logger category type for OpenAI client factory.
/// </summary>
public class OpenAIChatClientFactory { }

/// <summary>
/// Logger category type for Azure OpenAI client factory.
/// </summary>
public class AzureOpenAIChatClientFactory { }

/// <summary>
/// Logger category type for Ollama client factory.
/// </summary>
public class OllamaChatClientFactory { }
