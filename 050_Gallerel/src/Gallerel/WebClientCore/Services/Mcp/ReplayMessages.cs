/*
 * Checks a browser-supplied history against fixed bounds and turns it into chat messages,
 * rejecting the whole list if any single entry fails.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// One message a browser asks the server to retain, in the minimal shape that crosses the
/// boundary.
/// </summary>
public sealed record ReplayMessage(string Role, string Text);

/// <summary>
/// Converts replayed conversation entries into a validated, normalized history.
/// </summary>
/// <remarks>
/// Only user and assistant text crosses this boundary, and the same shape and bounds apply
/// to every host.
/// </remarks>
public static class ReplayMessages
{
    /// <summary>
    /// The longest run the interface itself retains.
    /// </summary>
    /// <remarks>
    /// The store trims to 50 on every write, so a longer list is an attempt to push a request
    /// past what the entry point can ever legitimately seed or produce.
    /// </remarks>
    public const int MaxEntries = 50;

    /// <summary>
    /// Longest accepted user text.
    /// </summary>
    public const int MaxUserLength = 4000;

    /// <summary>
    /// Longest accepted assistant reply.
    /// </summary>
    public const int MaxAssistantLength = 16_000;

    /// <summary>
    /// Builds a validated history, or null when anything does not fit.
    /// </summary>
    public static IReadOnlyList<ChatMessage>? ToChatMessages(IReadOnlyList<ReplayMessage>? messages)
    {
        // A null list or one over 50 entries is refused; an empty list passes and yields an empty
        // history.
        if (messages is null || messages.Count > MaxEntries)
            return null;

        var history = new List<ChatMessage>(messages.Count);
        foreach (var message in messages)
        {
            // A null entry or null text rejects the whole list rather than being skipped.
            if (message?.Text is null)
                return null;

            // Roles must match exactly and case-sensitively, so User or system rejects the list.
            // Lengths count UTF-16 code units: a 4001-character user text fails, while a
            // 4001-character assistant reply passes.
            if (message.Role is "user" && message.Text.Length <= MaxUserLength)
                history.Add(new ChatMessage(ChatRole.User, message.Text));
            else if (message.Role is "assistant" && message.Text.Length <= MaxAssistantLength)
                history.Add(new ChatMessage(ChatRole.Assistant, message.Text));
            else
                return null;
        }

        return history;
    }
}
