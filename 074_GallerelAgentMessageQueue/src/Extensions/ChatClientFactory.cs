using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.Extensions;

/// <summary>
/// Provides chat clients for AI operations based on configured provider.
/// Implements lazy initialization to avoid connection errors when AI features are disabled.
/// </summary>
public class ChatClientFactory : IChatClientFactory
{
    /// <summary>
    /// The provider is kept rather than resolving clients up front, so no connection is attempted
    /// until a client is requested.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    private readonly ILogger<ChatClientFactory> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChatClientFactory"/> class.
    /// </summary>
    /// <param name="serviceProvider">Service provider for resolving DI-managed dependencies</param>
    /// <param name="settingsMonitor">Options monitor for AI configuration with hot-reload support</param>
    /// <param name="logger">Logger for diagnostic output</param>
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
    /// Gets a chat client based on the configured provider (Azure or OpenAI).
    /// This method is called lazily when AI features are actually used.
    /// </summary>
    /// <returns>An IChatClient instance configured for the selected provider</returns>
    /// <exception cref="NotSupportedException">Thrown when an unsupported provider is configured</exception>
    public IChatClient GetChatClient()
    {
        // CurrentValue is read on every call, so a settings reload switches provider for the next
        // client without restarting.
        var settings = _settingsMonitor.CurrentValue;
        // A null provider falls back to "azure"; the value is lowercased so keys match regardless
        // of casing, e.g. "OpenAI" resolves the "openai" key.
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        // Resolve keyed factory from DI container
        var factory = _serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

        // A missing keyed registration means the provider name matched no key; failing here avoids
        // handing back a null client.
        if (factory == null)
        {
            // The message echoes the provider as configured, not the lowercased key, so the user
            // sees their own spelling.
            throw new NotSupportedException(
                $"Provider '{settings.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }

        // Create chat client lazily (connection happens here when first used)
        return factory();
    }
}
