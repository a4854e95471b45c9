namespace Gallerel.WebClientCore.Services.Mcp;

using System.Collections.Generic;

/// <summary>
/// How the configured server's prompts were fetched for the administration page: loaded, failed or
/// not supported, together with the prompts to show.
/// </summary>
public sealed record PromptCatalog(
    string State,
    string? Reason,
    IReadOnlyList<ListedPrompt> Prompts)
{
    public const string Loaded = "loaded";
    public const string Failed = "failed";
    public const string Unsupported = "unsupported";

    /// <summary>
    /// The default when the server offers no prompts capability: no reason and an empty list, never
    /// null.
    /// </summary>
    public static PromptCatalog None { get; } = new(Unsupported, null, System.Array.Empty<ListedPrompt>());

    /// <summary>
    /// Reason stays null on success; only FailedWith sets one.
    /// </summary>
    public static PromptCatalog LoadedWith(IReadOnlyList<ListedPrompt> prompts) => new(Loaded, null, prompts);

    /// <summary>
    /// Failed, with the reason, while still carrying the prompts the page falls back to.
    /// </summary>
    public static PromptCatalog FailedWith(string reason, IReadOnlyList<ListedPrompt> known) => new(Failed, reason, known);
}
