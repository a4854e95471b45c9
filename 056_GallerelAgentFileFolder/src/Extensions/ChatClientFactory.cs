using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.Settings;

namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Factory for creating chat clients based on the configured provider.
/// </summary>
public class ChatClientFactory : IChatClientFactory
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    private readonly Microsoft.Extensions.Logging.ILogger<ChatClientFactory> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ChatClientFactory"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider for resolving dependencies.</param>
    /// <param name="settingsMonitor">The settings monitor for AI diagnostics configuration.</param>
    /// <param name="logger">The logger instance.</param>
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
    /// Gets the chat client based on the configured provider.
    /// </summary>
    /// <returns>An initialized IChatClient instance.</returns>
    /// <exception cref="NotSupportedException">Thrown if the configured provider is not supported.</exception>
    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        var providerKey = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", providerKey);

        var chatClientFactory = _serviceProvider.GetKeyedService<Func<IChatClient>>(providerKey)
                                ?? throw new NotSupportedException($"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");

        return chatClientFactory.Invoke();
    }
}
