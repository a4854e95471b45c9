using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.AI;
using Gallerel.WebClientCore.Services.Mcp;

namespace Gallerel.WebClientCore.Hubs;

/// <summary>
/// The assistant's chat channel: each call runs one turn of the caller's conversation through the
/// AI gateway client and streams the reply text; the turn is kept in the conversation store.
/// </summary>
[Authorize]
public sealed class McpChatHub(IChatClientFactory chatClientFactory, IConversationStore conversations) : Hub
{
    public async IAsyncEnumerable<string> Chat(string conversationId, string message, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var id = ConversationStore.Canonical(conversationId) ?? throw new HubException("Invalid conversation id.");
        var owner = Context.User?.Identity?.Name ?? Context.ConnectionId;
        var snapshot = conversations.Begin(owner, id);
        var user = new ChatMessage(ChatRole.User, message);
        var client = chatClientFactory.Build(new AssistantCaller(Context.User!, Context.GetHttpContext()!));

        var reply = new System.Text.StringBuilder();
        await foreach (var update in client.GetStreamingResponseAsync([.. snapshot.Turns, user], cancellationToken: cancellationToken))
        {
            reply.Append(update.Text);
            yield return update.Text;
        }

        conversations.Complete(owner, id, snapshot.Generation, user, new ChatMessage(ChatRole.Assistant, reply.ToString()));
    }
}
