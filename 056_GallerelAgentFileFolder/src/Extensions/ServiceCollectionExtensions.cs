/*
 * Registers the AI diagnostics services: one keyed singleton delegate per provider name, a
 * ChatClientFactory that picks the delegate named by the current settings, and the diagnostics
 * collector, processor and result. Each delegate captures the settings monitor rather than a
 * settings value, so every call reads the latest configuration and builds a new chat client, and
 * nothing about the provider is fixed at startup. Each Create method checks the settings its
 * provider needs and throws InvalidOperationException when one is missing, before it builds
 * anything. Provider names are matched after lowercasing, so the keys must stay lowercase.
 */
using Azure;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.DataPipelines;
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Handler;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Validation;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using OpenAI;
using OllamaSharp;
using System;
using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring.Models;

namespace Gallerel.Agent.FileFolder.Extensions
{
    /// <summary>
    /// Extension methods for registering agent-specific services.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds AI diagnostics chat client services via the <see cref="IChatClientFactory"/> factory pattern.
        /// Registers keyed IChatClient factories for each provider (Azure, OpenAI, Ollama).
        /// The factory resolves the correct provider at runtime via IOptionsMonitor{AiDiagnosticsSettingsModel}.
        /// Switching providers takes effect immediately without restarting the service.
        /// </summary>
        public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
        {
            // Register keyed IChatClient factories so any code path gets the right
            // provider based on the CURRENT settings snapshot (runtime resolution).
            // Switching providers takes effect immediately — no restart required.

            services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
            {
                // Resolved once, when the delegate is first requested; the monitor is captured
                // instead of its value, so later settings changes still reach the lambda.
                var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<OpenAIChatClientFactory>>();

                // Factory function that evaluates settings at invocation time
                return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            // The keys "azure" and "azureopenai" map to the same builder, so either provider name
            // works, and "azure" is also the fallback when no provider is set.
            services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AzureOpenAIChatClientFactory>>();

                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AzureOpenAIChatClientFactory>>();

                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<OllamaChatClientFactory>>();

                return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Register the factory that implementations inject
            services.AddSingleton<IChatClientFactory, ChatClientFactory>();

            services.AddCollector<AiDiagnosticsMonitoringDataCollector, BackgroundServices.AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();

            services.AddProcessor<DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>(
                "Monitoring");

            // One AIDiagnosticsResult instance is shared across the whole process.
            services.AddSingleton<AIDiagnosticsResult>();

            return services;
        }

        /// <summary>
        /// Creates an OpenAI chat client with the specified configuration.
        /// </summary>
        private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
        {
            // A null or empty key throws here, when the client is built, rather than when the
            // first request is sent.
            if (string.IsNullOrEmpty(config.ApiKey))
            {
                throw new InvalidOperationException("API Key is required for OpenAI provider");
            }

            logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
            // DeploymentOrModel is passed as the model name, and the result is adapted to
            // IChatClient with no extra middleware.
            var client = new OpenAIClient(config.ApiKey)
                .GetChatClient(config.DeploymentOrModel);

            return client.AsIChatClient();
        }

        /// <summary>
        /// Creates an Azure OpenAI chat client with the specified configuration.
        /// </summary>
        private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
        {
            // The endpoint is checked before the key, so when both are missing the endpoint error
            // is the one reported.
            if (string.IsNullOrEmpty(config.Endpoint))
            {
                throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
            }

            if (string.IsNullOrEmpty(config.ApiKey))
            {
                throw new InvalidOperationException("API Key is required for Azure OpenAI provider");
            }


            logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}", config.Endpoint, config.DeploymentOrModel);
            // An endpoint that is not empty but malformed throws UriFormatException here rather
            // than InvalidOperationException.
            var endpoint = new Uri(config.Endpoint);
            var client = new Azure.AI.OpenAI.AzureOpenAIClient(
                endpoint,
                new AzureKeyCredential(config.ApiKey))
                .GetChatClient(config.DeploymentOrModel);

            return client.AsIChatClient();
        }

        /// <summary>
        /// Creates an Ollama chat client with the specified configuration.
        /// </summary>
        private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, Microsoft.Extensions.Logging.ILogger logger)
        {
            // Ollama needs no API key; the endpoint is its only required setting.
            if (string.IsNullOrEmpty(config.Endpoint))
            {
                throw new InvalidOperationException("Endpoint is required for Ollama provider");
            }

            logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}", config.Endpoint, config.DeploymentOrModel);
            var apiEndpoint = new Uri(config.Endpoint);
            // The model name becomes an empty string when DeploymentOrModel is null.
            IChatClient chatClient = new OllamaApiClient(apiEndpoint, config?.DeploymentOrModel ?? string.Empty);

            // Let the function invocation pipeline handle tool/function calls via ChatOptions.Tools.
            return chatClient
                .AsBuilder()
                .UseFunctionInvocation()
                .Build();
        }
    }

    /// <summary>
    /// Factory for creating IChatClient instances based on current AI diagnostics settings.
    /// This pattern evaluates the provider setting at invocation time (runtime resolution)
    /// rather than at DI registration time (startup). Enables live provider switching
    /// via IOptionsMonitor without requiring service restart.
    /// </summary>
    public class ChatClientFactory : IChatClientFactory
    {
        /// <summary>
        /// Kept so keyed delegates are resolved on each call instead of one being captured at
        /// construction.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
        private readonly Microsoft.Extensions.Logging.ILogger<ChatClientFactory> _logger;

        public ChatClientFactory(
            IServiceProvider serviceProvider,
            IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
            Microsoft.Extensions.Logging.ILogger<ChatClientFactory> logger)
        {
            _serviceProvider = serviceProvider;
            _settingsMonitor = settingsMonitor;
            _logger = logger;
        }

        /// <summary>
        /// Gets an IChatClient instance configured for the current provider.
        /// Creates a new client each time, evaluating current settings at creation time.
        /// </summary>
        public IChatClient GetChatClient()
        {
            // Read on every call, so a provider switch applies to the next client requested.
            var settings = _settingsMonitor.CurrentValue;
            // Example: "OpenAI" becomes the key "openai" and a null Provider falls back to
            // "azure", but an empty string stays empty, matches no key and ends in
            // NotSupportedException.
            var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

            _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

            // Use the keyed Func<IChatClient> registration — evaluates settings at invocation time
            var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

            // Any name without a registered delegate ends here, and the message shows the setting
            // as written, not lowercased.
            if (factory is null)
            {
                throw new NotSupportedException($"Provider '{settings.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
            }

            // Each call runs the delegate, which reads the settings again and builds a new client;
            // the factory keeps no reference to it.
            return factory();
        }
    }

    // Marker classes for logger categories
    public class OpenAIChatClientFactory { }
    /// <summary>
    /// Used as the logger category by both the "azure" and "azureopenai" registrations.
    /// </summary>
    public class AzureOpenAIChatClientFactory { }
    public class OllamaChatClientFactory { }
}
