/*
 * Maps a looked-up Article or SharedAsset to a ReferenceTargetStatus through fixed checks in
 * order: missing, then wrong type, then deleted, else resolved. Both overloads are pure functions
 * of their arguments.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Turns the object a catalogue id points at into what a migration row will say.
/// Pure and synchronous on purpose: the latest state of a catalogue is in memory
/// here, and the licensing decision tree stops being an answer the tool writes
/// down and becomes conditions evaluated the way it is run.
///
/// Miss takes precedence over Wrong type takes precedence over Deleted takes
/// precedence over Resolved: a broken reference is still broken wherever the
/// thing it points at ended up.
/// </summary>
public static class ReferenceTargetClassifier
{
	/// <param name="expectedDocumentType">
	/// Null accepts any document. The row's own Article Type goes here only
	/// when it names a kind of document: an Asset is not one.
	/// </param>
	public static ReferenceTargetStatus Classify(Article article, ArticleDocumentType? expectedDocumentType)
	{
		if (article == null)
		{
			return ReferenceTargetStatus.Missing;
		}

		// A deleted article of the wrong type reports WrongType, because the type check comes
		// first.
		if (expectedDocumentType.HasValue && article.DocumentType != expectedDocumentType.Value)
		{
			return ReferenceTargetStatus.WrongType;
		}

		// Only an existing, correctly typed target reaches the IsDeleted test.
		return article.IsDeleted ? ReferenceTargetStatus.Deleted : ReferenceTargetStatus.Resolved;
	}

	public static ReferenceTargetStatus Classify(SharedAsset asset, AssetKind expectedKind)
	{
		if (asset == null)
		{
			return ReferenceTargetStatus.Missing;
		}

		// Unlike the article overload, the expected kind is mandatory, so every asset is checked
		// against it.
		if (asset.AssetKind != expectedKind)
		{
			return ReferenceTargetStatus.WrongType;
		}

		return asset.IsDeleted ? ReferenceTargetStatus.Deleted : ReferenceTargetStatus.Resolved;
	}
}
