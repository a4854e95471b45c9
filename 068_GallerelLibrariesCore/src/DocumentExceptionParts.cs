/*
 * The constructors that name the refused Article, for the two refusals that are partial classes:
 * a shipped document, and a part row changed on its own.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public partial class ShippedDocumentException
{
    /// <summary>What to do instead of changing a shipped document.</summary>
    public const string CloneHint = "Clone it to customize.";

    public ShippedDocumentException(Article stored, string action)
        : base($"'{stored.Title}' is shipped by Gallerel and cannot be {Past(action)}. {CloneHint}")
    {
        ArticleId = stored.ArticleId;
    }
}

public partial class ArticlePartRowException
{
    public ArticlePartRowException(Article stored)
        : base($"'{stored.Title}' is a part of another document; it is changed through that document, not on its own.")
    {
        ArticleId = stored.ArticleId;
    }
}
