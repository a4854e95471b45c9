/*
 * Hides how an IChatClient is created behind a single method.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.Agent.Mule.Extensions
{
    public interface IChatClientFactory
    {
        IChatClient GetChatClient();
    }
}
