/*
 * Classifies an article's GenerationSource and GenerationKey. The Gallerel and BizTalk sources
 * compare ignoring case, any non-blank source counts as system-owned, and a null source is
 * neither. A BizTalk integration key must start with gen:biztalk: in exact case and contain
 * :integration: after that prefix. For example, gen:biztalk:app1:integration:x passes, while
 * gen:biztalk:integration:x fails because the search begins after the prefix's final colon.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Well-known values of <see cref="Article.GenerationSource"/> and the sentinel for the
/// "was this generated" filter.
/// </summary>
public static class ArticleGenerationSource
{
    /// <summary>Articles the Gallerel installation ships with.</summary>
    public const string Gallerel = "Gallerel";

    /// <summary>Articles the BizTalk Document generation engine publishes.</summary>
    public const string BizTalk = "BizTalk";

    /// <summary>
    /// "Not generated" filter sentinel. Not a GenerationSource value.
    /// </summary>
    public const string NotGeneratedFilter = "None";

    /// <summary>
    /// string.Equals with a comparison type returns false for null input rather than throwing.
    /// </summary>
    public static bool IsShipped(string generationSource) =>
        string.Equals(generationSource, Gallerel, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True for every Article a generation source publishes; an empty/whitespace GenerationSource is a
    /// regular user article.
    /// </summary>
    public static bool IsSystemOwned(string generationSource) =>
        !string.IsNullOrWhiteSpace(generationSource);

    public static bool IsBizTalk(string generationSource) =>
        string.Equals(generationSource, BizTalk, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches BizTalk integration generation keys: gen:biztalk:...:integration:...
    /// </summary>
    public static bool IsBizTalkIntegrationKey(string generationKey) =>
        generationKey != null
        && generationKey.StartsWith("gen:biztalk:", StringComparison.Ordinal)
        && generationKey.IndexOf(":integration:", "gen:biztalk:".Length, StringComparison.Ordinal) > 0;
}
