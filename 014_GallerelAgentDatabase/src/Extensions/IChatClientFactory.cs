using Microsoft.Extensions.AI;

namespace Gallerel.Agent.Database.Extensions;

/// <summary>
/// Factory interface for creating IChatClient instances for user inference requests.
/// Supports multiple AI providers: Ollama and Azure OpenAI.
/// </summary>
public interface IChatClientFactory
{
    /// <summary>
    /// Gets an IChatClient instance configured for user inference.
    /// </summary>
    /// <returns>An IChatClient instance ready for inference.</returns>
    IChatClient GetChatClient();
}
