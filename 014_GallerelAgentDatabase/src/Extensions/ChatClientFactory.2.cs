using System;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Database.Extensions;

/// <summary>
///     Factory for creating appropriate IChatClient instances based on Provider configuration.
///     Supports Azure OpenAI, OpenAI, and Ollama providers with hot-reload support.
/// </summary>
public class ChatClientFactory : IChatClientFactory
{
    private readonly ILogger<ChatClientFactory> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ChatClientFactory" /> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider for resolving dependencies.</param>
    /// <param name="settingsMonitor">The settings monitor for monitoring configuration changes.</param>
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
    ///     Gets the appropriate IChatClient based on current Provider setting.
    ///     Reads Provider from AiDiagnosticsSettingsModel (hot-reloaded) and resolves corresponding client factory.
    /// </summary>
    /// <returns>An IChatClient instance configured for current Provider.</returns>
    /// <exception cref="NotSupportedException">Thrown if Provider value is not recognized.</exception>
    public IChatClient GetChatClient()
    {
        // Read once per call so the provider name and the error message refer to the same settings
        // snapshot.
        var settings = this._settingsMonitor.CurrentValue;

        // Get the current provider from settings (hot-reloadable)
        // Normalize to lowercase for case-insensitive lookup
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        // Logs the normalized name, which can differ in case from the configured value shown in
        // the error.
        this._logger.LogDebug("Resolving chat client for provider: {Provider}", provider);

        // Get the factory function for the current provider
        var factory = this._serviceProvider.GetKeyedService<Func<IChatClient>>(provider);

        // An unknown provider finds no keyed registration and throws here; the named client
        // builder may still throw InvalidOperationException when required settings are missing.
        return factory == null
            ? throw new NotSupportedException(
                $"Provider '{settings.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'")
            : factory();
    }
}
