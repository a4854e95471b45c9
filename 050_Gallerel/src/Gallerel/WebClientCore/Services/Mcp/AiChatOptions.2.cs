using System;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Settings for the assistant chat itself.
/// </summary>
public sealed class AiChatOptions
{
    /// <summary>
    /// How long a conversation is kept after the last message.
    /// </summary>
    public TimeSpan ConversationIdleExpiry { get; set; } = TimeSpan.FromHours(2);

    /// <summary>
    /// Most MCP tools exposed to a model per turn.
    /// </summary>
    public int MaxToolsPerRequest { get; set; } = 128;
}
