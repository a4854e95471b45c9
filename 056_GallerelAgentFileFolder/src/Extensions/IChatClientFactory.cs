using Microsoft.Extensions.AI;

namespace Gallerel.Agent.FileFolder.Extensions;

/// <summary>
/// Factory for creating IChatClient instances based on AI provider type.
/// </summary>
public interface IChatClientFactory
{
    /// <summary>
    /// Gets an IChatClient instance for the configured AI provider.
    /// </summary>
    /// <returns>Configured IChatClient instance.</returns>
    IChatClient GetChatClient();
}
