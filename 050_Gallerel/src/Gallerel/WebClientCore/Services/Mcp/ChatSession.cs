using Microsoft.Extensions.AI;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// One message a client replays into the conversation.
/// </summary>
public sealed record ReplayMessage(string Role, string Text);

/// <summary>
/// Validation for the message list a client replays into the conversation.
///
/// Everything a client sends here is untrusted text. A crafted history must not become
/// a prompt vehicle, and no replayed message may be anything other than a record of
/// what the user said and the assistant answered.
/// </summary>
public static class ReplayMessages
{
    public const int MaxEntries = 50;
    public const int MaxUserLength = 4000;

    // An answer is legitimately longer than a user turn, so assistant messages get a
    // larger bound.
    public const int MaxAssistantLength = 16000;

    public static IReadOnlyList<ChatMessage>? ToChatMessages(IReadOnlyList<ReplayMessage>? messages)
    {
        // A null list or one over 50 entries is refused whole, matching the store's 50-message
        // bound.
        if (messages is null || messages.Count > MaxEntries)
        {
            return null;
        }

        var chatMessages = new List<ChatMessage>(messages.Count);

        foreach (var message in messages)
        {
            // A null entry or null text refuses the whole list rather than being skipped.
            if (message?.Text is null)
            {
                return null;
            }

            // Only these two roles, and only within the size bounds.
            // Anything else in the list is refused whole rather than silently dropped.
            if (message.Role is "user" && message.Text.Length <= MaxUserLength)
            {
                chatMessages.Add(new ChatMessage(ChatRole.User, message.Text));
            }
            else if (message.Role is "assistant" && message.Text.Length <= MaxAssistantLength)
            {
                chatMessages.Add(new ChatMessage(ChatRole.Assistant, message.Text));
            }
            else
            {
                return null;
            }
        }

        // An empty input list yields an empty result, not null.
        return chatMessages;
    }
}
