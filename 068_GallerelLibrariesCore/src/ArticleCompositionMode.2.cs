namespace Gallerel.Libraries.Core;

/// <summary>
/// Whether the IssueCollection is computed by the algorithm or supplied directly by the caller.
/// </summary>
public enum ArticleCompositionMode
{
    /// <summary>
    /// Composed lets the algorithm compute the issues, Raw takes the caller's issues as they are.
    /// </summary>
    Composed = 0,
    Raw = 1
}
