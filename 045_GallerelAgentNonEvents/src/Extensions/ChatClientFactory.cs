/*
 * Builds an IChatClient on demand from the current AI diagnostics settings. It lowercases the
 * configured provider name and resolves the keyed Func<IChatClient> registered under that key
 * ("openai", "azure", "azureopenai" or "ollama" in AddAIDiagnostics), then invokes it.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using System;

namespace Gallerel.Agent.NonEvents.Extensions
{
    public class ChatClientFactory : IChatClientFactory
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
        private readonly ILogger<ChatClientFactory> _logger;

        public ChatClientFactory(
            IServiceProvider serviceProvider,
            IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
            ILogger<ChatClientFactory> logger) {

            _serviceProvider = serviceProvider;
            _settingsMonitor = settingsMonitor;
            _logger = logger;
        }

        /// <summary>
        /// Settings are read on every call, so a changed provider applies to the next request. A
        /// null Provider falls back to "azure", and "OpenAI" becomes the key "openai".
        /// </summary>
        public IChatClient GetChatClient() {
            var config = _settingsMonitor.CurrentValue;
            var provider = config.Provider?.ToLowerInvariant() ?? "azure";

            _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);
            var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

            // An unregistered key yields no delegate; the message echoes the provider as
            // configured, not lowercased.
            if (factory == null)
                throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");

            // Each call runs the delegate, which constructs a new client from the settings current
            // at that moment.
            return factory();
        }
    }
}
