using Microsoft.Extensions.AI;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.LogFileParser.Extensions;

/// <summary>
/// A contract for a factory capable of producing an <see cref="IChatClient"/> from application configuration.
/// </summary>
/// <remarks>
/// This interface is the foundation of the provider-agnostic AI abstraction in
/// <c>Gallerel.Agent.LogFileParser</c>.
///
/// <para>
/// Implementations are responsible for reading settings from <see cref="AiDiagnosticsSettingsModel"/>
/// and constructing the appropriate <c>IChatClient</c> — for example <c>OllamaChatClient</c>,
/// <c>AzureOpenAIChatClient</c>, or <c>OpenAIChatClient</c>.
/// </para>
/// </remarks>
public interface IChatClientFactory
{
    /// <summary>
    /// Gets a configured <see cref="IChatClient"/> based on the current settings.
    /// </summary>
    IChatClient GetChatClient();
}
