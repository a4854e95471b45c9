using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using Gallerel.Agent.WebServices.Extensions;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Utilities;

/// <summary>
/// Picks the chat client registered under the configured provider key ("azure", "openai",
/// "ollama"); an empty provider means Azure.
/// </summary>
public class ChatClientFactory(IServiceProvider serviceProvider, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor) : IChatClientFactory
{
    public IChatClient GetChatClient()
    {
        var provider = settingsMonitor.CurrentValue.Provider;
        var key = string.IsNullOrWhiteSpace(provider) ? "azure" : provider.ToLowerInvariant();

        var factory = serviceProvider.GetKeyedService<Func<IChatClient>>(key)
            ?? throw new NotSupportedException($"Provider '{provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");

        return factory();
    }
}

/// <summary>
/// Logger categories of the provider registrations.
/// </summary>
public class OpenAIChatClientFactory { }

public class AzureOpenAIChatClientFactory { }

public class OllamaChatClientFactory { }
