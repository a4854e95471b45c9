namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// How heading anchors are derived.
/// </summary>
public enum AnchorRule
{
    /// <summary>Anchors as Markdig derives them.</summary>
    Markdig = 0,

    /// <summary>Anchors as the reader derives them.</summary>
    Reader = 1,
}
