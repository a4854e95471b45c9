using System.Collections.Generic;
using ModelContextProtocol.Protocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Reads a fetched prompt messages result as a single user text: the text blocks of the
/// user-role messages, joined by blank lines. A prompt with a non-user message, a non-text
/// block, or no text comes back <c>null</c>.
/// </summary>
public static class PromptExpansion
{
    public static string? TextOf(GetPromptResult result)
    {
        var blocks = new List<string>();
        foreach (var message in result.Messages)
        {
            // One assistant message or image block makes the whole prompt unusable as a single
            // user text, so nothing is half-expanded.
            if (message.Role != Role.User || message.Content is not TextContentBlock block)
            {
                return null;
            }

            blocks.Add(block.Text);
        }

        var text = string.Join("\n\n", blocks);
        // A prompt with no messages, or only blank text, joins to whitespace and counts as having
        // no text.
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }
}
