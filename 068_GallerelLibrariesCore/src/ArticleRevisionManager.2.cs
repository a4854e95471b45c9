using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Transactions;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Owns Article revision history (NG-16211): snapshots a root document's
/// editable state before every change, and restores an earlier revision as a
/// new change.
/// <para>
/// The history is a root document's own: only a root document is captured or
/// restored, and a restore refreshes the document's snippet inclusions.
/// </para>
/// </summary>
public class ArticleRevisionManager : BaseManager
{
    /// <summary>
    /// The label a revision gives the document's own markdown — which is not
    /// a Content Part.
    /// </summary>
    public const string MainBodyPartName = "Main Body";

    /// <summary>
    /// Compact JSON for the parts snapshot — field names are the C# property
    /// names.
    /// </summary>
    static readonly JsonSerializerOptions SnapshotJsonOptions = new() { WriteIndented = false };

    private readonly Articles articleContext;
    private readonly ArticleRevisions revisionContext;
    private readonly DocumentProfileParts partContext;
    private readonly DocumentProfileCompositeManager compositeManager;
    private readonly ArticleRelationsManager relationsManager;

    public ArticleRevisionManager(string databaseConnectionString, string currentUser)
        : this(databaseConnectionString, currentUser, new DocumentProfileCompositeManager(databaseConnectionString, currentUser))
    {
    }

    public ArticleRevisionManager(string databaseConnectionString, string currentUser, DocumentProfileCompositeManager compositeManager)
        : base(databaseConnectionString, currentUser)
    {
        this.compositeManager = compositeManager ?? throw new ArgumentNullException(nameof(compositeManager));
        articleContext = new Articles(databaseConnectionString, currentUser);
        revisionContext = new ArticleRevisions(databaseConnectionString, currentUser);
        partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
        relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
    }

    /// <summary>
    /// Builds, without persisting, the history snapshot of a root document in
    /// its current state: its composed markdown (Document Profile composition
    /// included) and — in Parts mode — its Content Parts. A Document Profile
    /// has no composed markdown; its snapshot keeps its own structure — the
    /// Parts with their sort order, required flag and optional-section key, in
    /// the parts snapshot (NG-16254). Documents that are not roots are
    /// rejected.
    /// </summary>
    public virtual ArticleRevision Snapshot(Article root)
    {
        ArgumentNullException.ThrowIfNull(root);

        // A document with a parent is a child, and an unsaved one has no id; neither owns a
        // history, so both are refused before any query.
        if (root.ArticleId == null || root.ParentId != null)
            throw new ArgumentException("Only a root document has revisions.", nameof(root));

        List<ArticleRevisionPart> Parts;
        string ComposedContent;

        if (root.DocumentType == ArticleDocumentType.DocumentProfile)
        {
            // A Document Profile is snapshotted by its stored structure, not by composition, so a
            // structure-only save still changes PartsSnapshot and counts as a new state.
            Parts = ProfileStructureParts(root.ArticleId!.Value);
            ComposedContent = root.Content ?? string.Empty;
        }
        else
        {
            // Composition runs only for a document bound to a profile; a profile-less document
            // snapshots with no Parts and a null PartsSnapshot.
            DocumentProfileComposite? Composite = root.DocumentProfileId != null
                ? compositeManager.Compose(root)
                : null;

            Parts = CompositeParts(Composite);

            // The body the context-free save endpoint writes — shell macros
            // kept, Working-Copy Parts overriding their containers.
            ComposedContent = ArticleMarkdownComposer.FlattenRaw(root, Composite);
        }

        // ContentType is forced to Code for a profile-bound document that is not itself a Document
        // Profile; a Document Profile keeps its own type.
        return new ArticleRevision
        {
            ArticleId = root.ArticleId!.Value,
            Title = root.Title ?? string.Empty,

            // A Document Profile document's body is structured, not text.
            ContentType = root.DocumentProfileId != null && root.DocumentType != ArticleDocumentType.DocumentProfile
                ? ArticleContentType.Code
                : root.ContentType,

            DocumentProfileId = root.DocumentProfileId,

            ComposedContent = ComposedContent,
            ContentLength = ComposedContent.Length,

            Parts = Parts,
            PartsSnapshot = ToSnapshotJson(Parts),

            GenerationKey = root.GenerationKey,

            CreatedBy = _currentUser,
            Created = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Records the document's current state as 1 revision — but only when that
    /// state differs from its newest revision's, so saving an unchanged
    /// document (and restoring a revision whose state already is the current
    /// one) records nothing.
    /// </summary>
    /// <returns>The persisted revision; the newest stored revision when nothing changed.</returns>
    public virtual ArticleRevision? Capture(Article root, ArticleRevisionReason reason, Guid correlationId)
    {
        ArticleRevision Snapshot = this.Snapshot(root);
        Snapshot.Reason = reason;

        // Only the newest revision is compared: an older identical state, such as one restored
        // after later edits, still makes a new revision.
        ArticleRevision? Newest = revisionContext.SelectByArticleId(Snapshot.ArticleId).FirstOrDefault();

        if (Newest != null)
        {
            // The list query carries no body, so the newest revision is reloaded in full before
            // SameState compares ComposedContent and PartsSnapshot.
            ArticleRevision? Stored = revisionContext.SelectById(Snapshot.ArticleId, Newest.ArticleRevisionId);

            if (Stored != null && SameState(Stored, Snapshot))
            {
                // No new revision — but hand back the current state's Parts,
                // so an inline restore renders straight from the result.
                Stored.Parts = FromSnapshotJson(Stored.PartsSnapshot);
                return Stored;
            }
        }

        // Reason is set before both branches, but a returned existing revision keeps its stored
        // Reason, not the one passed in.
        return revisionContext.Insert(Snapshot, GetGuid(correlationId));
    }

    /// <summary>
    /// Records the article's current state — convenience overload that loads
    /// the root document; throws when there is none.
    /// </summary>
    public virtual ArticleRevision? Capture(int articleId, ArticleRevisionReason reason, Guid correlationId)
    {
        Article? Root = articleContext.SelectById(articleId);

        // A child document is reported as not found, the same as a missing id, since only roots
        // carry history.
        if (Root == null || Root.ParentId != null)
            throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));

        return this.Capture(Root, reason, correlationId);
    }

    /// <summary>
    /// A document's revisions — newest first, without the body.
    /// </summary>
    public virtual List<ArticleRevision> GetByArticle(int articleId)
        => revisionContext.SelectByArticleId(articleId);

    /// <summary>
    /// A revision — its Parts decoded from the snapshot; null when the
    /// document holds no such revision.
    /// </summary>
    public virtual ArticleRevision? GetById(int articleId, int articleRevisionId)
    {
        ArticleRevision? Revision = revisionContext.SelectById(articleId, articleRevisionId);

        if (Revision != null)
            Revision.Parts = FromSnapshotJson(Revision.PartsSnapshot);

        return Revision;
    }

    /// <summary>
    /// Restores a revision: captures the document's current state first (as a
    /// Restored revision), then writes the revision's content back as a new
    /// change — the document body, or one named Content Part. Restoring a
    /// Content Part that has been removed from the document's Profile writes
    /// nothing for it (its place in the body is gone with it) — the result's
    /// SkippedParts names them.
    /// <para>
    /// The restore touches content only: metadata that moved since the
    /// revision was taken is never reverted.
    /// </para>
    /// </summary>
    /// <returns>The restore result; null when the revision does not exist.</returns>
    public virtual ArticleRevisionRestoreResult? Restore(int articleId, int articleRevisionId, int? partId, Guid correlationId)
    {
        Article? Root = articleContext.SelectById(articleId);

        if (Root == null || Root.ParentId != null)
            throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));

        // Refused before the shipped check and before any read of the revision, so no Capture or
        // write happens for a Document Profile.
        if (Root.DocumentType == ArticleDocumentType.DocumentProfile)
            throw new ArgumentException("A Document Profile's revisions are history only; its structure is changed in the profile designer.", nameof(articleId));

        // A shipped version is immutable — and its revision history with it (NG-16271).
        ShippedDocumentException.ThrowIfShipped(Root, "restore");

        ArticleRevision? Revision = this.GetById(articleId, articleRevisionId);

        if (Revision == null)
            return null;

        List<DocumentProfilePart> CurrentParts = Root.DocumentProfileId != null
            ? partContext.SelectByProfileId(Root.DocumentProfileId.Value)
            : new List<DocumentProfilePart>();

        // Only Content Parts are restorable; snippet includes and other kinds are history-only and
        // never written back.
        List<ArticleRevisionPart> Selected = Revision.Parts.Where(p => p.Kind == DocumentProfilePartKind.ContentPart).ToList();

        if (partId != null)
        {
            ArticleRevisionPart Part = Selected.FirstOrDefault(p => p.PartId == partId.Value)
                                       ?? throw new ArgumentException($"The revision holds no Content Part with id {partId.Value}.", nameof(partId));

            // A Part the profile no longer holds belongs to no whole document —
            // restoring would silently write nowhere. Hard stop, no Capture.
            if (!Part.IsMasterContentPart && !IsInProfile(CurrentParts, Part.PartId))
                throw new ArgumentException($"The Part '{Part.Name}' is no longer in the document's Document Profile.", nameof(partId));

            Selected = new List<ArticleRevisionPart> { Part };
        }

        ArticleRevisionRestoreResult Result = new()
        {
            ArticleId = articleId,
            ArticleRevisionId = Revision.ArticleRevisionId,
            RevisionNumber = Revision.RevisionNumber
        };

        // One correlation id covers the Capture and every write of this restore.
        Guid Guid = GetGuid(correlationId);

        using TransactionScope Scope = new(TransactionScopeOption.Required);

        // The current state becomes an entry in the history first.
        this.Capture(Root, ArticleRevisionReason.Restored, Guid);

        // An empty selection happens only on a whole-document restore of a revision without
        // Content Parts, as a single partId always yields one Part.
        if (Selected.Count == 0)
        {
            // No Content Parts in the snapshot: the whole-document restore
            // writes the body alone.
            articleContext.UpdateContent(articleId, Revision.ComposedContent ?? string.Empty, Revision.ContentType, Guid);
            Result.RestoredParts.Add(MainBodyPartName);
        }

        // Parts are written in profile sort order, so with several Parts the result lists follow
        // that order.
        foreach (ArticleRevisionPart Part in Selected.OrderBy(p => p.SortOrder))
        {
            if (Part.IsMasterContentPart)
            {
                // In a Document Profile document the master Content Part IS the
                // Working Copy body; restoring it is a body write.
                articleContext.UpdateContent(articleId, Part.Content ?? string.Empty, Part.ContentType, Guid);
                Result.RestoredParts.Add(Part.Name);
                continue;
            }

            // A removed Part cannot be written back into the document (NG-16211).
            if (!IsInProfile(CurrentParts, Part.PartId))
            {
                Result.SkippedParts.Add(Part.Name);
                continue;
            }

            articleContext.UpsertContentPart(articleId, Part.PartId, Part.Content ?? string.Empty, Part.ContentType, Guid);
            Result.RestoredParts.Add(Part.Name);
        }

        // A driving body's writes may have dropped or replaced include tokens —
        // the inclusion closure must follow the same rule the save endpoint uses.
        relationsManager.RefreshSnippetInclusions(articleId, Guid);

        Scope.Complete();

        return Result;
    }

    /// <summary>
    /// Deletes a document's all revisions but the <paramref name="keepNewest"/>
    /// newest ones. Returns the number deleted.
    /// </summary>
    public virtual int Purge(int articleId, int? keepNewest, Guid correlationId)
    {
        // A null keepNewest passes this check (a lifted comparison with null is false) and is
        // handed on unchanged.
        if (keepNewest < 0)
            throw new ArgumentOutOfRangeException(nameof(keepNewest), "keepNewest must be 0 or more.");

        return revisionContext.Purge(articleId, keepNewest, GetGuid(correlationId));
    }

    /// <summary>
    /// Deletes a single revision.
    /// </summary>
    public virtual bool Delete(int articleId, int articleRevisionId, Guid correlationId)
        => revisionContext.Delete(articleId, articleRevisionId, GetGuid(correlationId));

    /// <summary>
    /// How many revisions each of the given documents holds — for the hub's
    /// document list (NG-16211) — one query for the whole page. Ids without
    /// revisions are absent from the result.
    /// </summary>
    public virtual Dictionary<int, int> CountByArticleIds(IEnumerable<int> articleIds)
    {
        ArgumentNullException.ThrowIfNull(articleIds);

        // Duplicates are removed so the query and the dictionary keys see each id once;
        // ToDictionary would throw on a repeated ArticleId.
        List<int> Ids = articleIds.Distinct().ToList();

        if (Ids.Count == 0)
            return new Dictionary<int, int>();

        return revisionContext.CountByArticleIds(Ids).ToDictionary(c => c.ArticleId, c => c.RevisionCount);
    }

    /// <summary>
    /// Whether the incoming version changes the content the history snapshots
    /// (title, content, content type, profile association) — a metadata-only
    /// save makes no new revision.
    /// </summary>
    public static bool HasContentChange(Article stored, Article incoming)
    {
        ArgumentNullException.ThrowIfNull(stored);
        ArgumentNullException.ThrowIfNull(incoming);

        // Null and empty compare as equal, and the comparison is ordinal, so a case-only change is
        // a content change.
        return !string.Equals(stored.Title ?? string.Empty, incoming.Title ?? string.Empty, StringComparison.Ordinal)
               || !string.Equals(stored.Content ?? string.Empty, incoming.Content ?? string.Empty, StringComparison.Ordinal)
               || stored.ContentType != incoming.ContentType
               || stored.DocumentProfileId != incoming.DocumentProfileId;
    }

    /// <summary>
    /// Parts as the JSON written to ArticleRevision.PartsSnapshot — null when
    /// there are no Parts (a profile-less document).
    /// </summary>
    public static string? ToSnapshotJson(List<ArticleRevisionPart> parts)
        => parts != null && parts.Count > 0 ? JsonSerializer.Serialize(parts, SnapshotJsonOptions) : null;

    /// <summary>
    /// Reads a PartsSnapshot back — empty for a null or blank snapshot, and
    /// for one that deserializes to nothing.
    /// </summary>
    public static List<ArticleRevisionPart> FromSnapshotJson(string? partsSnapshot)
    {
        if (string.IsNullOrWhiteSpace(partsSnapshot))
            return new List<ArticleRevisionPart>();

        return JsonSerializer.Deserialize<List<ArticleRevisionPart>>(partsSnapshot, SnapshotJsonOptions) ?? new List<ArticleRevisionPart>();
    }

    /// <summary>
    /// Whether two revision states are identical — the captured
    /// document-defining state AND any structure state in the Parts snapshot,
    /// so a saved structure change becomes a new revision even though it
    /// rewrites neither the composed content nor the Document Profile id.
    /// </summary>
    public static bool SameState(ArticleRevision stored, ArticleRevision snapshot)
    {
        ArgumentNullException.ThrowIfNull(stored);
        ArgumentNullException.ThrowIfNull(snapshot);

        // PartsSnapshot is compared as raw JSON text, so property order and formatting must stay
        // stable across releases or every save looks changed.
        return string.Equals(stored.Title ?? string.Empty, snapshot.Title ?? string.Empty, StringComparison.Ordinal)
               && stored.DocumentProfileId == snapshot.DocumentProfileId
               && stored.ContentType == snapshot.ContentType
               && string.Equals(stored.ComposedContent ?? string.Empty, snapshot.ComposedContent ?? string.Empty, StringComparison.Ordinal)
               && string.Equals(stored.PartsSnapshot ?? string.Empty, snapshot.PartsSnapshot ?? string.Empty, StringComparison.Ordinal);
    }

    /// <summary>
    /// A composite's Parts as history Parts — profile sort order, content
    /// taken from the composite (the Working-Copy Part that changed a
    /// document's content is the one in the revision).
    /// </summary>
    public static List<ArticleRevisionPart> CompositeParts(DocumentProfileComposite? composite)
    {
        if (composite?.Parts == null)
            return new List<ArticleRevisionPart>();

        return composite.Parts
            .OrderBy(p => p.SortOrder)
            .Select(p => new ArticleRevisionPart
            {
                PartId = p.DocumentProfilePartId,
                Name = p.Name,
                Kind = p.Kind,
                Content = p.Kind == DocumentProfilePartKind.SnippetInclude ? null : p.Content ?? string.Empty,
                ContentType = p.ContentType,
                SortOrder = p.SortOrder,
                IsMasterContentPart = p.IsMasterContentPart,
                IsRequired = p.IsRequired,
                SectionKey = p.SectionKey,
                SnippetSlug = p.SnippetSlug
            })
            .ToList();
    }

    /// <summary>
    /// A Document Profile's own structure as history Parts — the profile's
    /// stored definition (its Working Copy slot holds no body), with no
    /// content; the snippet slug resolved so the structure diff can name a
    /// changed snippet include.
    /// </summary>
    private List<ArticleRevisionPart> ProfileStructureParts(int documentProfileId)
    {
        List<ArticleRevisionPart> Parts = new();

        foreach (DocumentProfilePart Part in partContext.SelectByProfileId(documentProfileId).OrderBy(p => p.SortOrder))
            Parts.Add(new ArticleRevisionPart
            {
                PartId = Part.DocumentProfilePartId ?? 0,
                Name = Part.Name,
                Kind = Part.Kind,
                SectionKey = Part.SectionKey,
                SortOrder = Part.SortOrder,
                IsMasterContentPart = Part.IsMasterContentPart,
                IsRequired = Part.IsRequired,
                SnippetSlug = Part.SnippetArticleId != null ? articleContext.SelectById(Part.SnippetArticleId.Value)?.Slug : null
            });

        return Parts;
    }

    /// <summary>
    /// Whether the restore target still holds a Content Part with the given id.
    /// </summary>
    private static bool IsInProfile(List<DocumentProfilePart> currentParts, int partId)
        => currentParts.Any(p => p.DocumentProfilePartId == partId && p.Kind == DocumentProfilePartKind.ContentPart);
}
