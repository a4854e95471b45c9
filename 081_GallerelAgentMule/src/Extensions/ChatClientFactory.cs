/*
 * Chooses the AI diagnostics chat client at call time. It reads the current provider setting,
 * lowercases it and resolves the keyed Func<IChatClient> registered under that name, so a settings
 * change applies on the next call.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.Mule.Settings;
using System;

namespace Gallerel.Agent.Mule.Extensions;

public class ChatClientFactory : IChatClientFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    private readonly ILogger<ChatClientFactory> _logger;

    public ChatClientFactory(IServiceProvider serviceProvider, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor, ILogger<ChatClientFactory> logger)
    {
        _serviceProvider = serviceProvider;
        _settingsMonitor = settingsMonitor;
        _logger = logger;
    }

    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        // A missing provider falls back to "azure", and "OpenAI" becomes "openai", which matches
        // the registered keys.
        var provider = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        // Resolve pre-registered keyed factory
        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

        if (factory == null)
        {
            // Any name without a keyed factory, such as a misspelling, fails here, and the message
            // shows the name in its original casing.
            throw new NotSupportedException(
                $"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }

        return factory();
    }
}
