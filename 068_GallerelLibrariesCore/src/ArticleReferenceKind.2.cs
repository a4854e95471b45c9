namespace Gallerel.Libraries.Core;

/// <summary>
/// The asset kind a reference token resolves to.
/// </summary>
public enum ArticleReferenceKind
{
    /// <summary>
    /// Explicit values keep the meaning stable if they are stored or serialized.
    /// </summary>
    Snippet = 0,
    Article = 1,
    Image = 2,
    File = 3,
    Icon = 4
}
