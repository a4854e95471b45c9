/*
 * Resolves a chat client for the currently configured provider by looking up the keyed delegate
 * registered for that provider name and invoking it. The empty marker types at the end give each
 * provider builder its own logger category.
 */
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.AI;
using Gallerel.Agent.Database.Settings;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Database.Extensions;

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
        var settings = _settingsMonitor.CurrentValue;
        // For example, "Ollama" becomes "ollama". A null provider falls back to "azure", while an
        // empty one stays empty, finds no delegate and throws NotSupportedException.
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);
        if (factory is null)
            throw new NotSupportedException($"Provider '{settings.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");

        // Each call builds a fresh client from the current settings.
        return factory.Invoke();
    }
}

// Individual factory classes
public class OpenAIChatClientFactory { }
/// <summary>
/// These empty types, together with OpenAIChatClientFactory above, serve as logger categories for
/// the provider builders.
/// </summary>
public class AzureOpenAIChatClientFactory { }
public class OllamaChatClientFactory { }
