/*
 * Builds a new streaming update that keeps only text, reasoning, function calls and usage, each
 * rebuilt from its core fields. All other content types are dropped without error. Only the role
 * and the listed response fields are carried over from the source update.
 */
using Microsoft.Extensions.AI;

namespace Gallerel.AiGateway;

/// <summary>
/// The streaming chat event wire contract.
/// </summary>
public static class AiGatewayUpdates
{
    /// <summary>
    /// Keeps only the declared public event fields and canonicalizes each content item.
    /// </summary>
    public static ChatResponseUpdate Project(ChatResponseUpdate update)
    {
        ArgumentNullException.ThrowIfNull(update);

        var contents = new List<AIContent>();

        foreach (var content in update.Contents)
        {
            switch (content)
            {
                case TextContent text:
                    contents.Add(new TextContent(text.Text));
                    break;

                case TextReasoningContent reasoning:
                    // The reasoning content's ProtectedData is carried over, so the rebuilt
                    // reasoning keeps it alongside the text.
                    contents.Add(new TextReasoningContent(reasoning.Text)
                    {
                        ProtectedData = reasoning.ProtectedData
                    });
                    break;

                case FunctionCallContent call:
                    contents.Add(new FunctionCallContent(call.CallId, call.Name, call.Arguments));
                    break;

                case UsageContent usage:
                    contents.Add(new UsageContent(usage.Details));
                    break;
            }
        }

        // The new update takes the filtered list; an update whose contents were all dropped still
        // yields an update with no content.
        return new ChatResponseUpdate(update.Role, contents)
        {
            ResponseId = update.ResponseId,
            MessageId = update.MessageId,
            ModelId = update.ModelId,
            FinishReason = update.FinishReason,
            CreatedAt = update.CreatedAt
        };
    }
}
