namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// How typed terms combine.
/// </summary>
public enum ContentSearchMode
{
    /// <summary>AND over terms, OR over schemas.</summary>
    Words,

    /// <summary>Whole query literal; punctuation relaxed to spaces.</summary>
    Phrase,

    /// <summary>User-authored pattern; validated, bounded file scan.</summary>
    Regex,

    /// <summary>Same as Words.</summary>
    Wildcard,

    /// <summary>Same as Words.</summary>
    Normal,
}
