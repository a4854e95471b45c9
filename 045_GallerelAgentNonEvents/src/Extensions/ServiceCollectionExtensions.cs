/*
 * Wires AI chat clients for diagnostics into dependency injection, where each provider key maps to
 * a singleton delegate that builds a new client from the current settings each time it is invoked.
 * ChatClientFactory reads the configured provider name, lowercases it, looks up the delegate under
 * that key and invokes it. Provider and credential changes therefore take effect on the next
 * GetChatClient call. Missing settings surface as exceptions at that call, not at registration.
 * The empty marker classes only give each provider's logger its own category.
 */
using Azure;
using Azure.AI.OpenAI;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.BackgroundServices;
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using OllamaSharp;
using OpenAI;
using System.ClientModel;

namespace Gallerel.Agent.NonEvents.Extensions;

/// <summary>
/// Provides extension methods for registering AI diagnostics services
/// with the dependency-injection container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="IChatClient"/> factories for OpenAI, Azure OpenAI,
    /// and Ollama using keyed singleton services.
    /// </summary>
    /// <param name="services">The service collection to configure.</param>
    /// <returns>The same service collection so registrations can be chained.</returns>
    /// <remarks>
    /// This method:
    /// - Registers a keyed singleton <see cref="IChatClient"/> for OpenAI using key <c>"openai"</c>
    /// - Registers a keyed singleton <see cref="IChatClient"/> for Azure OpenAI using keys
    ///   <c>"azure"</c> and <c>"azureopenai"</c>
    /// - Registers a keyed singleton <see cref="IChatClient"/> for Ollama using key <c>"ollama"</c>
    /// - Registers the <see cref="IChatClientFactory"/> singleton used by background processing
    /// 
    /// Each factory creates its chat client from the current
    /// <see cref="AiDiagnosticsSettingsModel"/> configuration at the time the client
    /// is requested.
    /// </remarks>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // The delegate itself is the singleton: the settings monitor and logger are resolved once,
        // when the key is first resolved, but every invocation builds a fresh client from
        // CurrentValue.
        _ = services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });
        // Both azure and azureopenai lead to the same builder, so either provider spelling in
        // settings selects Azure OpenAI.
        _ = services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });
        _ = services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
        });
        // Every key is lowercase because ChatClientFactory lowercases the configured provider
        // before the lookup.
        _ = services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();
            return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
        });
        // This factory is the entry point for consumers and depends on the keyed delegates above
        // being registered in the same collection.
        _ = services.AddSingleton<IChatClientFactory, ChatClientFactory>();
        _ = services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();
        _ = services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
        _ = services.AddSingleton<AIDiagnosticsResult>();
        return services;
    }
    private static IChatClient CreateOpenAIChatClient(
        AiDiagnosticsSettingsModel config,
        ILogger logger)
    {
        // A null or empty key throws before any client is built, with a message naming the
        // provider.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }
        // Only the model name is logged, never the key.
        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
        var client = new OpenAIClient(config.ApiKey);
        return client.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }
    private static IChatClient CreateAzureOpenAIChatClient(
        AiDiagnosticsSettingsModel config,
        ILogger logger)
    {
        // The endpoint is checked before the key, so a configuration missing both reports the
        // endpoint first.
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
        // new Uri throws UriFormatException for a malformed endpoint string, and that exception
        // also reaches the GetChatClient caller.
        var azureClient = new AzureOpenAIClient(
            new Uri(config.Endpoint),
            new AzureKeyCredential(config.ApiKey));
        return azureClient.GetChatClient(config.DeploymentOrModel).AsIChatClient();
    }
    /// <summary>
    /// Unlike the two OpenAI builders, this one needs no API key and wraps the client in a pipeline
    /// with automatic function invocation, so tool calls the model requests are run by the client;
    /// the OpenAI and Azure clients are returned unwrapped.
    /// </summary>
    private static IChatClient CreateOllamaChatClient(
        AiDiagnosticsSettingsModel config,
        ILogger logger)
    {
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }
        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);
        var endpoint = new Uri(config.Endpoint);
        // The model name from settings becomes this client's default model.
        IChatClient innerClient = new OllamaApiClient(endpoint, config.DeploymentOrModel);
        return new ChatClientBuilder(innerClient)
            .UseFunctionInvocation()
            .Build();
    }
}
/// <summary>
/// Default implementation of <see cref="IChatClientFactory"/>.
/// </summary>
/// <remarks>
/// The factory reads the selected provider from
/// <see cref="AiDiagnosticsSettingsModel"/> and resolves the matching keyed
/// chat-client delegate from the service provider.
/// </remarks>
public class ChatClientFactory : IChatClientFactory
{
    /// <summary>
    /// Used for keyed lookups at call time, so the factory never holds a client itself.
    /// </summary>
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
    /// Gets the <see cref="IChatClient"/> for the provider selected in configuration.
    /// </summary>
    /// <returns>A configured <see cref="IChatClient"/> instance.</returns>
    /// <exception cref="NotSupportedException">
    /// Thrown when the configured provider is not supported.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Thrown when required configuration for the selected provider is missing.
    /// </exception>
    public IChatClient GetChatClient()
    {
        // Read on every call, so a provider switch in configuration applies to the next client
        // without a restart.
        var config = _settingsMonitor.CurrentValue;
        // Matching ignores case by lowercasing, so 'OpenAI' finds the openai key; a null provider
        // falls back to azure, while an empty string matches no key.
        var provider = config.Provider?.ToLowerInvariant() ?? "azure";
        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);
        // GetKeyedService returns null for an unknown key instead of throwing, and the check below
        // relies on that.
        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);
        if (factory == null)
        {
            // The message shows the provider exactly as configured, before lowercasing.
            throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }
        // Invoking the delegate builds a new client on every call, and provider-specific
        // validation exceptions surface here.
        return factory();
    }
}
/// <summary>
/// Marker type used to categorize OpenAI client-factory logging.
/// </summary>
/// <remarks>
/// This type does not contain runtime behavior. It exists so logger injection
/// can be strongly typed by category.
/// </remarks>
public class OpenAIChatClientFactory
{
}
/// <summary>
/// Marker type used to categorize Azure OpenAI client-factory logging.
/// </summary>
/// <remarks>
/// This type does not contain runtime behavior. It exists so logger injection
/// can be strongly typed by category.
/// </remarks>
public class AzureOpenAIChatClientFactory
{
}
/// <summary>
/// Marker type used to categorize Ollama client-factory logging.
/// </summary>
/// <remarks>
/// This type does not contain runtime behavior. It exists so logger injection
/// can be strongly typed by category.
/// </remarks>
public class OllamaChatClientFactory
{
}
