/*
 * Registers AI diagnostics. Each chat provider has a keyed Func<IChatClient>, and
 * ChatClientFactory picks one by the configured Provider and calls it. Each call reads the current
 * AiDiagnosticsSettingsModel and builds a new client, so a settings reload affects the next client
 * built, not clients already handed out. The method also registers the monitoring collector and
 * processor and one shared AIDiagnosticsResult.
 */
using Gallerel.Agent.IBM.BackgroundServices;
using Gallerel.Agent.IBM.Factory;
using Gallerel.Libraries.Core;
using Gallerel.Agent.IBM.DataPipelines;
using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Azure;
using Azure.AI.OpenAI;
using OpenAI;
using Polly;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using System.ClientModel;

namespace Gallerel.Agent.IBM.Extensions
{
    /// <summary>
    /// Extension methods for IServiceCollection.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers AI Diagnostics background services.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <returns>The service collection for chaining.</returns>
        public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
        {
            // Register keyed chat client factories for AI Diagnostics.
            services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) =>
            {
                // The options monitor is resolved once, but CurrentValue is read inside the
                // returned delegate, so every invocation sees the latest settings.
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                // The empty marker classes at the end of this file exist only to give each
                // provider its own logger category.
                var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
                
                return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
                
                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            // "azureopenai" is an alias that builds exactly the same Azure client as "azure".
            services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
                
                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) =>
            {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();
                
                return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Register factory for resolving the correct factory based on settings.
            services.AddSingleton<IChatClientFactory, ChatClientFactory>();

            // Register the AI diagnostics monitoring data collector with multi-instance support.
            services.AddCollector<DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitoringDataCollector, BackgroundServices.AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();

            // Register the monitoring processor.
            services.AddProcessor<DataPipelines.AiDiagnostics.Monitoring.AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            // Register shared singleton.
            services.AddSingleton<AIDiagnosticsResult>();

            // Returned to allow chaining further registrations.
            return services;
        }

        private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
        {
            // Only the API key is checked. Endpoint is ignored for this provider, so the client
            // uses the OpenAI library's default endpoint.
            if (string.IsNullOrEmpty(config.ApiKey))
                throw new InvalidOperationException("API Key is required for OpenAI provider");

            logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
            
            // A new OpenAIClient is constructed on every call; nothing is reused between clients.
            var client = new OpenAIClient(config.ApiKey);
            var chatClient = client.GetChatClient(config.DeploymentOrModel);
            
            return chatClient.AsIChatClient();
        }

        private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
        {
            // Endpoint is checked before the key. These exceptions surface when GetChatClient is
            // called, not when the application starts.
            if (string.IsNullOrEmpty(config.Endpoint))
                throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
            
            if (string.IsNullOrEmpty(config.ApiKey))
                throw new InvalidOperationException("API Key is required for Azure OpenAI provider");

            logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}", 
                config.Endpoint, config.DeploymentOrModel);
            
            // new Uri throws UriFormatException if the endpoint is not an absolute URI, which
            // happens after both presence checks have passed.
            var azureOpenAIClient = new AzureOpenAIClient(
                new Uri(config.Endpoint),
                new AzureKeyCredential(config.ApiKey));

            var chatClient = azureOpenAIClient.GetChatClient(config.DeploymentOrModel);

            return chatClient.AsIChatClient();
        }

        private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
        {
            if (string.IsNullOrEmpty(config.Endpoint))
                throw new InvalidOperationException("Endpoint is required for Ollama provider");

            logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}", 
                config.Endpoint, config.DeploymentOrModel);
            
            // DeploymentOrModel becomes the client's default model for requests that do not name
            // one.
            var ollamaClient = new OllamaSharp.OllamaApiClient(
                new Uri(config.Endpoint),
                config.DeploymentOrModel);

            // Only the Ollama client is wrapped with function-invocation middleware, so tool calls
            // the model requests are executed automatically. The OpenAI and Azure clients are
            // returned without this wrapper.
            var innerClient = ollamaClient as IChatClient;
            
            return innerClient
                .AsBuilder()
                .UseFunctionInvocation()
                .Build();
        }
    }

    /// <summary>
    /// Factory class for resolving chat clients based on settings.
    /// </summary>
    public class ChatClientFactory : IChatClientFactory
    {
        /// <summary>
        /// The container is injected so the keyed factory can be looked up on each call, by the
        /// provider name current at that moment.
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

        public IChatClient GetChatClient()
        {
            var config = _settingsMonitor.CurrentValue;
            // Null Provider falls back to "azure". Lowercasing lets "Azure" or "OLLAMA" match the
            // lowercase keys. An empty string is not null, so it is looked up as "" and fails
            // below.
            var provider = config.Provider?.ToLowerInvariant() ?? "azure";

            _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

            // GetKeyedService returns null for an unregistered key instead of throwing, which is
            // what the null check relies on.
            var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);
            if (factory == null)
                throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");

            // Invoking the delegate builds a fresh client, so missing-setting errors from the
            // Create methods are thrown here to the caller.
            return factory();
        }
    }

    /// <summary>
    /// Empty types used only as logger category parameters.
    /// </summary>
    public class OpenAIChatClientFactory { }
    public class AzureOpenAIChatClientFactory { }
    public class OllamaChatClientFactory { }
}
