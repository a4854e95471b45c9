using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Thrown when an edit or delete is attempted against an Article whose
/// <see cref="Article.GenerationSource"/> is a <c>ShippedBy*</c> marker.
/// </summary>
public partial class ShippedDocumentException : Exception
{
    /// <summary>
    /// The message used by the parameterless constructor.
    /// </summary>
    public const string CloneToCustomize = "Shipped by Gallerel: clone to customize.";

    public int? ArticleId { get; }

    public ShippedDocumentException(string message) : base(message)
    {
    }

    public ShippedDocumentException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public ShippedDocumentException() : base(CloneToCustomize)
    {
    }

    /// <summary>
    /// Convenience: true when <c>stored.GenerationSource</c> is one of the <c>ShippedBy*</c> markers.
    /// </summary>
    public static bool IsShipped(Article? stored)
    {
        // A null article is treated as not shipped, so guards on missing records do not throw.
        return stored is not null && ArticleGenerationSource.IsShipped(stored.GenerationSource);
    }

    /// <summary>
    /// Guard helper: throws when <see cref="IsShipped"/> is true.
    /// </summary>
    public static void ThrowIfShipped(Article? stored, string action)
    {
        // Only articles whose GenerationSource is a shipped marker are blocked. All other articles
        // pass through unchanged.
        if (IsShipped(stored))
        {
            throw new ShippedDocumentException(stored!, action);
        }
    }

    /// <summary>
    /// Maps the known action verbs to their past tense. Any other action string is returned as it
    /// is.
    /// </summary>
    private static string Past(string action)
    {
        return action switch
        {
            "edit" => "edited",
            "delete" => "deleted",
            "permanently delete" => "permanently deleted",
            "restore" => "restored",
            _ => action,
        };
    }
}
