using Microsoft.Extensions.AI;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// What a chat turn is given to work from.
///
/// The generation travels with it so that the commit can tell, under the store's own
/// lock, whether the conversation has been cleared while the model was working. Check
/// and commit apart would leave a window in which the cleared conversation is put back.
/// </summary>
public sealed record ConversationSnapshot(IReadOnlyList<ChatMessage> Turns, long Generation);
