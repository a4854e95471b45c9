using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Resolves snippet references for the composer: a snippet usage names the snippet by its slug, and its body is part of the
/// document.
/// </summary>
public interface IArticleComposerSource
{
    /// <summary>
    /// The snippet article (<c>Super-Type: snippet</c>) with its active version, or null when the slug does not exist,
    /// is not a snippet, or has no active version.
    /// </summary>
    Task<Article?> GetSnippetBySlugAsync(string slug);

    /// <summary>
    /// Resolves every usage of a root article into the profile: its own sections and the full text of the active version of
    /// each snippet article, nested deeper when a snippet references another snippet. A circular chain is reported, not composed.
    /// </summary>
    Task<DocumentProfileComposite> ComposeProfileAsync(Article root);
}
