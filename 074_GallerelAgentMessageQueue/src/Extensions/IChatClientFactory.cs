using Microsoft.Extensions.AI;

namespace Gallerel.Agent.MessageQueue.Extensions;

/// <summary>
/// Factory for creating AI chat client instances configured from secure settings
/// </summary>
public interface IChatClientFactory
{
    /// <summary>
    /// Creates a chat client instance configured with the current AI Diagnostics settings.
    /// </summary>
    /// <returns>Configured chat client ready for use with AI model</returns>
    /// <exception cref="InvalidOperationException">Thrown when AI Diagnostics is not enabled or configuration is incomplete</exception>
    IChatClient GetChatClient();
}
