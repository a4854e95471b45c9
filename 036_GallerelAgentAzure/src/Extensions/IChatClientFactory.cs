/*
 * Supplies a Microsoft.Extensions.AI IChatClient through one method.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.Agent.Azure.Extensions;

public interface IChatClientFactory
{
    IChatClient GetChatClient();
}
