using Microsoft.Extensions.AI;

namespace Gallerel.Agent.RabbitMQ.Extensions;

/// <summary>
/// Builds <see cref="IChatClient"/> instances for configured AI diagnostics endpoints.
/// </summary>
public interface IChatClientFactory
{
    /// <summary>
    /// Returns a new chat client instance.
    /// </summary>
    /// <returns>An <see cref="IChatClient"/> for the factory's configured endpoint.</returns>
    IChatClient GetChatClient();
}
