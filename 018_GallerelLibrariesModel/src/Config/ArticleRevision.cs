/*
 * ArticleRevision captures a document's title, format, profile, composed content and a JSON parts
 * snapshot at one moment, with its parts also held as ArticleRevisionPart objects.
 * ArticleRevisionCount reports revision totals per document. The restore and duplicate results
 * list which part keys came back and which were skipped. A revision belongs to its document
 * through ArticleId and is ordered within it by RevisionNumber.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Snapshot of a Document; the <see cref="Reason"/> says why it was recorded.
/// </summary>
[Serializable]
public class ArticleRevision
{
    /// <summary>
    /// ArticleRevisionId identifies the revision row itself; ArticleId points at the document it
    /// belongs to.
    /// </summary>
    public int ArticleRevisionId { get; set; }
    public int ArticleId { get; set; }

    /// <summary>
    /// Per-Document sequence (1, 2, ...).
    /// </summary>
    public int RevisionNumber { get; set; }

    public ArticleRevisionReason Reason { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Format of <see cref="ComposedContent"/> when recorded. The parts carry their own format on
    /// <see cref="ArticleRevisionPart.ContentType"/>.
    /// </summary>
    public ArticleContentType ContentType { get; set; }

    /// <summary>
    /// DocumentProfileId and DocumentProfileTitle are both stored, so the revision holds the title
    /// alongside the id.
    /// </summary>
    public int? DocumentProfileId { get; set; }

    public string DocumentProfileTitle { get; set; }

    /// <summary>Length of the document at this moment.</summary>
    public int ContentLength { get; set; }

    /// <summary>The document's full content at this moment.</summary>
    public string ComposedContent { get; set; }

    /// <summary>Snapshot of the document's parts as JSON.</summary>
    public string PartsSnapshot { get; set; }

    public string GenerationKey { get; set; }

    public Guid? CorrelationId { get; set; }

    public string CreatedBy { get; set; }

    public DateTime Created { get; set; }

    /// <summary>
    /// Starts empty, so a revision without parts has an empty list rather than null.
    /// </summary>
    public List<ArticleRevisionPart> Parts { get; set; } = new();
}

/// <summary>
/// A part as it was at revision time.
/// </summary>
[Serializable]
public class ArticleRevisionPart
{
    public int PartId { get; set; }
    public string Name { get; set; }
    public DocumentProfilePartKind Kind { get; set; }
    public string SectionKey { get; set; }
    public int SortOrder { get; set; }
    public bool IsMasterContentPart { get; set; }
    /// <summary>
    /// Defaults to Markdown, matching the default of Article.ContentType.
    /// </summary>
    public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;
    public string Content { get; set; }
    public string SnippetSlug { get; set; }
    public bool IsRequired { get; set; }
}

/// <summary>
/// Revision count of one document in a batch call.
/// </summary>
[Serializable]
public class ArticleRevisionCount
{
    public int ArticleId { get; set; }
    public int RevisionCount { get; set; }
}

/// <summary>
/// Result of restoring an Article revision.
/// </summary>
[Serializable]
public class ArticleRevisionRestoreResult
{
    /// <summary>
    /// RevisionNumber repeats the per-document sequence number of the revision that was restored.
    /// </summary>
    public int ArticleId { get; set; }
    public int ArticleRevisionId { get; set; }
    public int RevisionNumber { get; set; }

    /// <summary>Part keys that were restored.</summary>
    public List<string> RestoredParts { get; set; } = new();

    /// <summary>
    /// Part keys that were skipped rather than restored.
    /// </summary>
    public List<string> SkippedParts { get; set; } = new();
}

/// <summary>
/// Result of duplicating an Article from an existing revision.
/// </summary>
[Serializable]
public class ArticleRevisionDuplicateResult
{
    public int SourceArticleId { get; set; }
    public int ArticleRevisionId { get; set; }
    public int RevisionNumber { get; set; }
    /// <summary>
    /// Carries a full Article object, while the source document appears only as SourceArticleId.
    /// </summary>
    public Article Article { get; set; }

    /// <summary>
    /// How many earlier revisions were copied to the duplicate.
    /// </summary>
    public int CopiedRevisions { get; set; }

    /// <summary>Part keys copied from the source revision.</summary>
    public List<string> RestoredParts { get; set; } = new();

    /// <summary>
    /// Same lists as on a restore result, initialised empty: part keys copied and part keys left
    /// out.
    /// </summary>
    public List<string> SkippedParts { get; set; } = new();
}
