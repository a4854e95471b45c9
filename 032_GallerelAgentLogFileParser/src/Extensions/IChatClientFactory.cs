/*
 * Resolves an IChatClient at call time from configuration. It reads the current AI diagnostics
 * settings, lowercases the provider name, looks up the keyed Func<IChatClient> registered under
 * that name and invokes it. The registered delegates each build a new client per call, so a
 * settings change takes effect on the next call rather than on restart.
 */
namespace Gallerel.Agent.LogFileParser.Extensions;

using System;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.LogFileParser.Settings;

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

    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        // A null provider falls back to "azure", and lowercasing lets "OpenAI" or "OPENAI" match
        // the lowercase keys used at registration.
        var provider = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);
        if (factory == null)
        {
            // The message shows the provider exactly as configured, not the lowercased key that
            // failed the lookup.
            throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }

        return factory();
    }
}

// Marker classes for logger categories
public class OpenAIChatClientFactory { }
/// <summary>
/// This category type is shared by both the "azure" and "azureopenai" registrations, so their log
/// entries look the same.
/// </summary>
public class AzureOpenAIChatClientFactory { }
public class OllamaChatClientFactory { }
