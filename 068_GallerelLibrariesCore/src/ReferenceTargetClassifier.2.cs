using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Pure classifier that reports the status of a navigation-reference target without any data-access concerns.
/// </summary>
public static class ReferenceTargetClassifier
{
    /// <summary>
    /// Classifies an article as <see cref="ReferenceTargetStatus.Missing"/>,
    /// <see cref="ReferenceTargetStatus.WrongType"/>, <see cref="ReferenceTargetStatus.Deleted"/>, or
    /// <see cref="ReferenceTargetStatus.Resolved"/>. Pass null as <paramref name="article"/> for missing,
    /// and a non-null <paramref name="expectedDocumentType"/> to also check the document type.
    /// </summary>
    public static ReferenceTargetStatus Classify(
        Model.Config.Article? article,
        ArticleDocumentType? expectedDocumentType)
    {
        if (article == null)
        {
            return ReferenceTargetStatus.Missing;
        }

        // The type check comes before the deleted check, so a deleted article of the wrong type
        // reports WrongType.
        if (expectedDocumentType.HasValue && article.DocumentType != expectedDocumentType.Value)
        {
            return ReferenceTargetStatus.WrongType;
        }

        // The cast to ConfigDeletedItem makes the read use that type's IsDeleted member.
        return ((ConfigDeletedItem)article).IsDeleted ? ReferenceTargetStatus.Deleted : ReferenceTargetStatus.Resolved;
    }

    /// <summary>
    /// Classifies a shared asset as <see cref="ReferenceTargetStatus.Missing"/>,
    /// <see cref="ReferenceTargetStatus.WrongType"/>, <see cref="ReferenceTargetStatus.Deleted"/>, or
    /// <see cref="ReferenceTargetStatus.Resolved"/>. Pass null as <paramref name="asset"/> for missing,
    /// and supply the non-nullable <paramref name="expectedKind"/> to also check the asset kind.
    /// </summary>
    public static ReferenceTargetStatus Classify(
        Model.Config.SharedAsset? asset,
        AssetKind expectedKind)
    {
        if (asset == null)
        {
            return ReferenceTargetStatus.Missing;
        }

        // The kind is always compared here, unlike the article overload where the type check is
        // optional.
        if (asset.AssetKind != expectedKind)
        {
            return ReferenceTargetStatus.WrongType;
        }

        // Resolved only when the asset exists, has the expected kind and is not deleted.
        return asset.IsDeleted ? ReferenceTargetStatus.Deleted : ReferenceTargetStatus.Resolved;
    }
}
