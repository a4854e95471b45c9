namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Tuning for the AI chat, bound from <c>AiChatOptions</c> in appsettings
/// (<see cref="AiChatServiceExtensions.AddGallerelAiChat"/>).
///
/// <para>
/// These knobs are per installation, not per user, so they are configuration rather than a setting
/// in User Preferences. Ownership of a conversation and who may see its archive (MoR-134) are
/// different questions from how long a conversation is kept, which this class deliberately does not
/// touch.
/// </para>
/// </summary>
public sealed class AiChatOptions
{
    /// <summary>How long an idle conversation is kept. Defaults to two hours (MoR-133).</summary>
    /// <remarks>
    /// This is in months of real use of real client data, so it carries a number somebody looked at.
    /// The save timer measures the wait, so a long multi-step question is never mistaken for an idle
    /// tab. When a user idles past this, the conversation becomes a prompt to start again, nothing
    /// worse; a conversation expiring mid-use would be the loss this avoids.
    /// </remarks>
    public TimeSpan ConversationIdleExpiry { get; set; } = TimeSpan.FromHours(2);

    /// <summary>
    /// Upper bound on the tools sent with one request (MoR-133). Both old and new providers
    /// reject more than 128, and Anthropic reports it as the unhelpful message exchange length.
    /// </summary>
    public int MaxToolsPerRequest { get; set; } = 128;
}
