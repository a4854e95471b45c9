/*
 * Registers the AI diagnostics pipeline: a keyed Func<IChatClient> per provider name, the
 * ChatClientFactory that chooses among them, the collector with its background service, the
 * "Monitoring" processor, and one shared result object. Each keyed delegate resolves the settings
 * monitor and a logger once, when its key is first resolved. After that it reads the current
 * settings on every invocation, so every call validates the fields its provider needs and builds a
 * fresh client.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using System;

namespace Gallerel.Agent.NonEvents.Extensions
{
    /// <summary>
    /// Service collection extensions for AI chat client factory pattern.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The keys are lowercase because ChatClientFactory lowercases the configured provider
        /// before lookup; "azure" and "azureopenai" lead to the same builder. No settings are
        /// checked here, so missing fields surface as InvalidOperationException only when a client
        /// is requested.
        /// </summary>
        public static IServiceCollection AddAIDiagnostics(this IServiceCollection services) {
            // Register OpenAI chat client factory
            services.AddKeyedSingleton<Func<IChatClient>>("openai", (serviceProvider, key) => {
                // The logger's category is taken from the generic type argument. That type only
                // labels the log output here.
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();

                // A lambda is returned rather than a client so that each invocation sees the
                // settings current at that time.
                return () => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Register Azure chat client factory
            services.AddKeyedSingleton<Func<IChatClient>>("azure", (serviceProvider, key) => {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Also register the same factory for 'azureopenai' (both accepted)
            services.AddKeyedSingleton<Func<IChatClient>>("azureopenai", (serviceProvider, key) => {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();

                return () => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Unlike the other registrations, this provider's builder does not require an API key.
            services.AddKeyedSingleton<Func<IChatClient>>("ollama", (serviceProvider, key) => {
                var settingsMonitor = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<AiDiagnosticsSettingsModel>>();
                var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();

                return () => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger);
            });

            // Register the chat client factory
            services.AddSingleton<IChatClientFactory, ChatClientFactory>();

            services.AddCollector<AiDiagnosticsMonitoringDataCollector, Gallerel.Agent.NonEvents.BackgroundServices.AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();
            
            services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

            // Store results in DI so we dont have to create a new instance every time. The data will be stored and used across the plugin's lifespan. Only one instance is needed since the results are the same for all data we process.
            services.AddSingleton<Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsResult>();

            return services;
        }

        /// <summary>
        /// Only ApiKey is required; DeploymentOrModel is passed to the SDK unchecked as the model
        /// name. The OpenAI SDK chat client is adapted to IChatClient without any middleware.
        /// </summary>
        private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger) {
            if (string.IsNullOrEmpty(config.ApiKey))
                throw new InvalidOperationException("API Key is required for OpenAI provider");

            logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);

            var client = new OpenAI.OpenAIClient(config.ApiKey).GetChatClient(config.DeploymentOrModel).AsIChatClient();

            return client;
        }

        /// <summary>
        /// Endpoint is checked before ApiKey, so when both are missing the endpoint error is
        /// reported. A non-absolute endpoint string makes new Uri throw UriFormatException. The
        /// deployment name selects the chat client.
        /// </summary>
        private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger) {
            if (string.IsNullOrEmpty(config.Endpoint))
                throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
            if (string.IsNullOrEmpty(config.ApiKey))
                throw new InvalidOperationException("API Key is required for Azure OpenAI provider");

            logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}",
                config.Endpoint, config.DeploymentOrModel);

            var chatClient = new Azure.AI.OpenAI.AzureOpenAIClient(
                    new Uri(config.Endpoint),
                    new Azure.AzureKeyCredential(config.ApiKey))
                .GetChatClient(config.DeploymentOrModel);

            var client = chatClient.AsIChatClient();

            return client;
        }

        /// <summary>
        /// Only Endpoint is required. DeploymentOrModel becomes the client's default model. Unlike
        /// the OpenAI and Azure builders, this client is wrapped with function-invocation
        /// middleware, so tool calls requested by the model are executed by the pipeline before the
        /// response is returned.
        /// </summary>
        private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger) {

            if (string.IsNullOrEmpty(config.Endpoint))
                throw new InvalidOperationException("Endpoint is required for Ollama provider");

            logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
                config.Endpoint, config.DeploymentOrModel);

            var uri =  new Uri(config.Endpoint);

            IChatClient innerClient = new OllamaSharp.OllamaApiClient(uri, config.DeploymentOrModel);

            var client = innerClient.AsBuilder()
                .UseFunctionInvocation()
                 .Build();

            return client;
        }



    }
}
