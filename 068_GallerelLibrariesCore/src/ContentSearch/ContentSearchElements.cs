namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Embedded elements a content search covers.
/// </summary>
[Flags]
public enum ContentSearchElements
{
    /// <summary>No embedded elements.</summary>
    None = 0,

    /// <summary>Icons.</summary>
    Icons = 1,

    /// <summary>Images.</summary>
    Images = 2,

    /// <summary>Files.</summary>
    Files = 4,
}
