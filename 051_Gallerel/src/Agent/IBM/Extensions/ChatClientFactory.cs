/*
 * Hands out a chat client chosen by the provider name in the current diagnostics settings. Each
 * call rereads the settings and lowercases the name. It then looks up a keyed Func<IChatClient>
 * under that name in the container and invokes it, so a settings change takes effect on the next
 * call.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;
using System.Collections.Concurrent;

namespace Gallerel.Agent.IBM.Extensions;

/// <summary>
/// Factory that creates IChatClient based on provider configuration.
/// Selects the appropriate provider (Azure, OpenAI, Ollama) at runtime.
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

    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        // A null Provider falls back to "azure", and lowercasing lets mixed-case values match the
        // lowercase keys, e.g. "AzureOpenAI" becomes "azureopenai".
        var provider = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        // Get the appropriate factory function from DI based on provider
        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

        // A name with no registration, e.g. "Gemini", resolves to null, and the message shows the
        // name with its original casing.
        if (factory == null)
        {
            throw new NotSupportedException(
                $"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }

        return factory();
    }
}
