/*
 * Records and restores versions of root documents. Snapshot builds a version in memory from an
 * Article, either from its composed profile or from the profile's structure. Capture and
 * CaptureIfChanged pass that version to Write, which skips the insert when the newest stored
 * version came from the same operation or already holds the same state. Restore runs inside one
 * transaction and does four things in order: it checks the request, captures the current state,
 * writes the old text back through ApplyText and refreshes snippet inclusions. The remaining
 * methods wrap the revision store's list, copy, purge, delete and count calls, and provide the
 * JSON and comparison helpers these paths share.
 */

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Transactions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Owns <c>ArticleRevision</c>: snapshot composition, capture, history reads, restore, copy and purge of a root document's revisions.
/// </summary>
/// <seealso cref="Interfaces.BaseManager" />
public class ArticleRevisionManager : Interfaces.BaseManager
{
    /// <summary>
    /// The name reported for the master body when a revision holding no body Part is restored.
    /// </summary>
    public const string MainBodyPartName = "Main Body";

    /// <summary>
    /// All data contexts are built from the same connection string and user that the manager itself
    /// receives, so every read and write here acts as that user.
    /// </summary>
    private readonly Articles articleContext;
    private readonly ArticleRevisions revisionContext;
    private readonly DocumentProfileParts partContext;
    private readonly DocumentProfileCompositeManager compositeManager;

    /// <summary>
    /// Used only by Restore, to refresh snippet inclusions after a body or Part has been rewritten.
    /// </summary>
    private readonly ArticleRelationsManager relationsManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArticleRevisionManager"/> class.
    /// </summary>
    /// <param name="databaseConnectionString">The database connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public ArticleRevisionManager(string databaseConnectionString, string currentUser)
        : this(databaseConnectionString, currentUser, new DocumentProfileCompositeManager(databaseConnectionString, currentUser))
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ArticleRevisionManager"/> class with the <see cref="DocumentProfileCompositeManager"/> used to compose documents.
    /// </summary>
    public ArticleRevisionManager(string databaseConnectionString, string currentUser, DocumentProfileCompositeManager compositeManager)
        : base(databaseConnectionString, currentUser)
    {
        // The composer is checked first, so a null argument throws before any context is created.
        this.compositeManager = compositeManager ?? throw new System.ArgumentNullException(nameof(compositeManager));
        this.articleContext = new Articles(databaseConnectionString, currentUser);
        this.revisionContext = new ArticleRevisions(databaseConnectionString, currentUser);
        this.partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
        this.relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
    }

    /// <summary>
    /// Builds the state a root document's revision holds — its title, its composed flat body, its typed Parts, its content type — without writing it.
    /// </summary>
    /// <param name="root">The root Article record, already patched with whatever an operation just did.</param>
    /// <returns>The snapshot.</returns>
    public virtual ArticleRevision Snapshot(Article root)
    {
        // Only a stored root can be versioned: it must have an id, and a non-null ParentId marks a
        // child, which is refused.
        System.ArgumentNullException.ThrowIfNull(root, nameof(root));
        if (root.ArticleId is null || root.ParentId is not null)
        {
            throw new System.ArgumentException("Only a root document has revisions.", nameof(root));
        }

        System.Collections.Generic.List<ArticleRevisionPart> parts;
        string composedContent;
        // A profile document has no composed body of its own, so its version records the profile's
        // Part layout and its raw Content, while other documents record their composed output.
        if (root.DocumentType == ArticleDocumentType.DocumentProfile)
        {
            // A Document Profile's revision holds its Part structure and its own Content.
            parts = ProfileStructureParts(root.ArticleId.Value);
            // Profile structure Parts carry no text, so the profile's own Content is the only body
            // kept.
            composedContent = root.Content ?? string.Empty;
        }
        else
        {
            // Composition runs only when the article renders with a profile; with no profile the
            // composite is null, CompositeParts returns an empty list and FlattenRaw receives
            // null.
            DocumentProfileComposite composite = root.DocumentProfileId is not null ? compositeManager.Compose(root) : null;
            parts = CompositeParts(composite);
            // The flat body is what SameState compares and what ApplyText falls back to when the
            // version holds no Content Part.
            composedContent = ArticleMarkdownComposer.FlattenRaw(root, composite, null);
        }

        // A profiled non-profile article always records Markdown whatever its own ContentType is,
        // because its body is the flattened composition; for example, an Html article with profile
        // 7 is stored as Markdown. ContentLength counts characters, and PartsSnapshot is null when
        // there are no Parts.
        return new ArticleRevision
        {
            ArticleId = root.ArticleId!.Value,
            Title = root.Title ?? string.Empty,
            ContentType = root.DocumentProfileId is null || root.DocumentType == ArticleDocumentType.DocumentProfile ? root.ContentType : ArticleContentType.Markdown,
            DocumentProfileId = root.DocumentProfileId,
            ComposedContent = composedContent,
            ContentLength = composedContent.Length,
            Parts = parts,
            PartsSnapshot = ToSnapshotJson(parts),
            GenerationKey = root.GenerationKey,

            CreatedBy = this._currentUser,
            Created = System.DateTime.UtcNow,
        };
    }

    /// <summary>
    /// Snapshots an article and stores it as a revision, unless the newest revision belongs to the same operation or already holds that state.
    /// </summary>
    /// <param name="root">The root Article record, already patched with whatever the operation just did.</param>
    /// <param name="reason">Why this version exists.</param>
    /// <param name="correlationId">The identifier of the operation, so everything it did can be reverted together.</param>
    /// <returns>The revision as stored, or the newest one when it already holds that state or belongs to the same operation.</returns>
    public virtual ArticleRevision Capture(Article root, ArticleRevisionReason reason, System.Guid correlationId)
    {
        // The reason is set after Snapshot, because Snapshot leaves it unset and SameState does
        // not compare it.
        ArticleRevision snapshot = Snapshot(root);
        snapshot.Reason = reason;
        return Write(snapshot, correlationId);
    }

    /// <summary>
    /// Stores the state an operation began from as a revision, only when the article's current state differs from it.
    /// </summary>
    /// <param name="before">The snapshot of the root Article taken before the operation.</param>
    /// <param name="reason">Why this version exists.</param>
    /// <param name="correlationId">The identifier of the operation, so everything it did can be reverted together.</param>
    /// <returns>The revision as stored, or null when nothing changed.</returns>
    public virtual ArticleRevision CaptureIfChanged(ArticleRevision before, ArticleRevisionReason reason, System.Guid correlationId)
    {
        System.ArgumentNullException.ThrowIfNull(before, nameof(before));

        // The article is re-read so the comparison uses the state the operation actually left in
        // storage.
        Article? stored = this.articleContext.SelectById(before.ArticleId);
        if (stored is null || stored.ParentId is not null)
        {
            throw new System.ArgumentException($"Article with id {before.ArticleId} was not found.", nameof(before));
        }

        // When the article ends exactly where it began, nothing is stored; for example, a title
        // changed and then changed back gives equal states and a null result.
        if (SameState(before, this.Snapshot(stored)))
        {
            return null;
        }

        // The Reason of the caller's own snapshot object is set here, and that object is what gets
        // stored.
        before.Reason = reason;
        return this.Write(before, correlationId);
    }

    /// <summary>
    /// Whether <c>newest</c> is a revision the operation carrying <c>correlationId</c> already wrote.
    /// </summary>
    /// <remarks>
    /// False when the stored revision carries no identifier or an empty one.
    /// </remarks>
    public static bool IsSameOperation(ArticleRevision? newest, System.Guid correlationId) =>
        newest?.CorrelationId is System.Guid storedCorrelationId && storedCorrelationId != System.Guid.Empty &&
            storedCorrelationId == correlationId;

    private ArticleRevision Write(ArticleRevision snapshot, System.Guid correlationId)
    {
        // The first entry returned by SelectByArticleId is taken as the newest, so this code
        // relies on that list being ordered newest first.
        ArticleRevision? newest = this.revisionContext.SelectByArticleId(snapshot.ArticleId).FirstOrDefault();
        // Repeated captures under one correlation id collapse into the revision that id already
        // wrote. An all-empty id never matches (see IsSameOperation), so each call with it can
        // insert.
        if (IsSameOperation(newest, correlationId))
        {
            // The same operation already wrote the newest revision.
            return this.GetById(snapshot.ArticleId, newest!.ArticleRevisionId)!;
        }

        // The newest revision already holds this state.
        if (newest is not null)
        {
            // The newest revision is reloaded by id before it is compared with the snapshot.
            ArticleRevision? sameState = this.revisionContext.SelectById(snapshot.ArticleId, newest.ArticleRevisionId);
            // When the state is identical, no duplicate row is written, and the existing revision
            // is returned with its Parts rebuilt so that callers get the same shape as an insert
            // returns.
            if (sameState is not null && SameState(sameState, snapshot))
            {
                sameState.Parts = FromSnapshotJson(sameState.PartsSnapshot);
                return sameState;
            }
        }

        // Reached when there is no history yet, when the newest revision came from another
        // operation, or when the state differs.
        return this.revisionContext.Insert(snapshot, GetGuid(correlationId));
    }

    /// <summary>
    /// Snapshots an article from its current row and captures a revision of it.
    /// </summary>
    /// <param name="articleId">The root article identifier.</param>
    /// <param name="reason">Why this version exists.</param>
    /// <param name="correlationId">The identifier of the operation, so everything it did can be reverted together.</param>
    /// <returns>The stored revision.</returns>
    public virtual ArticleRevision Capture(int articleId, ArticleRevisionReason reason, System.Guid correlationId)
    {
        // Like the other lookups, a child article is reported as not found, because only roots
        // have history.
        Article? stored = this.articleContext.SelectById(articleId);
        if (stored is null || stored.ParentId is not null)
        {
            throw new System.ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
        }

        return this.Capture(stored, reason, correlationId);
    }

    /// <summary>
    /// Gets the revisions of an article.
    /// </summary>
    public virtual System.Collections.Generic.List<ArticleRevision> GetByArticle(int articleId) =>
        this.revisionContext.SelectByArticleId(articleId);

    /// <summary>
    /// Gets a revision with its full composed body and its typed Parts, rebuilt from the Parts snapshot.
    /// </summary>
    public virtual ArticleRevision? GetById(int articleId, int articleRevisionId)
    {
        // The Parts list is not stored as such, so it is rebuilt from the JSON snapshot on every
        // read; a revision with no snapshot gets an empty list.
        ArticleRevision? revision = this.revisionContext.SelectById(articleId, articleRevisionId);
        if (revision is not null)
        {
            revision.Parts = FromSnapshotJson(revision.PartsSnapshot);
        }

        return revision;
    }

    /// <summary>
    /// Restores a document's body, or one Content Part of it, from a revision. The current state is captured first, so the restore can itself be undone.
    /// </summary>
    /// <param name="articleId">The article.</param>
    /// <param name="articleRevisionId">The revision to restore.</param>
    /// <param name="partId">The Content Part to restore — a <c>DocumentProfilePart</c> id, or null for every Content Part of the revision.</param>
    /// <param name="correlationId">The identifier of the operation, so everything it did can be reverted together.</param>
    /// <returns>The restore — which revision was brought back, its number, and what was written and what was skipped; or null when the revision does not exist.</returns>
    public virtual ArticleRevisionRestoreResult? Restore(int articleId, int articleRevisionId, int? partId, System.Guid correlationId)
    {
        // The id from GetGuid is reused for the capture, the text writes and the snippet refresh,
        // which ties them to one operation.
        System.Guid correlation = GetGuid(correlationId);
        using TransactionScope scope = new(TransactionScopeOption.Required);

        // Every read and write below joins the ambient transaction, so if anything throws before
        // Complete, the capture and all text writes roll back together.
        Article? stored = this.articleContext.SelectById(articleId);
        if (stored is null || stored.ParentId is not null)
        {
            throw new System.ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
        }

        if (stored.DocumentType == ArticleDocumentType.DocumentProfile)
        {
            // A profile's history is recorded, but its structure is not restored from it.
            throw new System.ArgumentException("A Document Profile's revisions are history only; its structure is changed in the profile designer.", nameof(articleId));
        }

        // Documents that ThrowIfShipped flags are refused before any revision is read.
        ShippedDocumentException.ThrowIfShipped(stored, "restore");

        // A missing revision returns null before any write, so the scope closes with nothing to
        // undo.
        ArticleRevision? revision = this.GetById(articleId, articleRevisionId);
        if (revision is null)
        {
            return null;
        }

        // The Part list is resolved and checked before the capture, so a bad partId throws before
        // any write is made.
        System.Collections.Generic.List<DocumentProfilePart> currentParts = this.CurrentParts(stored);
        // Throws when the named Part is not a Content Part of the revision, or when a non-master
        // Part has since left the current profile.
        System.Collections.Generic.List<ArticleRevisionPart> partsToApply = ContentPartsToApply(revision, partId, currentParts);

        ArticleRevisionRestoreResult result = new()
        {
            ArticleId = articleId,
            ArticleRevisionId = revision.ArticleRevisionId,
            RevisionNumber = revision.RevisionNumber,
        };

        // The state before the restore, so the restore can be undone.
        this.Capture(stored, ArticleRevisionReason.Restore, correlation);

        // The names of written and skipped Parts are collected into the result's two lists as the
        // text is applied.
        this.ApplyText(articleId, revision, partsToApply, currentParts, correlation, result.RestoredParts, result.SkippedParts);

        // Restored text can change which snippets the body includes, so inclusions are rebuilt
        // under the same operation id.
        this.relationsManager.RefreshSnippetInclusions(articleId, correlation);

        // Only this line commits; a null return or an exception disposes the scope without
        // committing.
        scope.Complete();
        return result;
    }

    /// <summary>
    /// The Parts of the Document Profile the article currently renders with, or none when it has no profile.
    /// </summary>
    /// <param name="root">The article the revision belongs to.</param>
    public virtual System.Collections.Generic.List<DocumentProfilePart> CurrentParts(Article root)
    {
        System.ArgumentNullException.ThrowIfNull(root, nameof(root));
        // An article with no profile has no Parts to check against, so every non-master Part then
        // counts as no longer in the profile.
        return root.DocumentProfileId is null
            ? new System.Collections.Generic.List<DocumentProfilePart>()
            : this.partContext.SelectByProfileId(root.DocumentProfileId.Value);
    }

    /// <summary>
    /// The revision's Content Parts a restore writes, narrowed to one when <paramref name="partId"/> names one.
    /// </summary>
    /// <param name="revision">The revision whose text is restored.</param>
    /// <param name="partId">The Content Part to restore, or null for all of them.</param>
    /// <param name="currentParts">The Document Profile's current Parts.</param>
    /// <exception cref="System.ArgumentException">The revision holds no such Content Part, or the profile no longer has it.</exception>
    public static System.Collections.Generic.List<ArticleRevisionPart> ContentPartsToApply(ArticleRevision revision, int? partId, System.Collections.Generic.List<DocumentProfilePart> currentParts)
    {
        System.ArgumentNullException.ThrowIfNull(revision, nameof(revision));
        System.ArgumentNullException.ThrowIfNull(currentParts, nameof(currentParts));

        // Only Content Parts are restorable; Container and other kinds are dropped, and a null
        // Parts list becomes empty.
        System.Collections.Generic.List<ArticleRevisionPart> contentParts = [.. (revision.Parts ?? new System.Collections.Generic.List<ArticleRevisionPart>()).Where(p => p.Kind == DocumentProfilePartKind.Content)];
        if (partId is null)
        {
            return contentParts;
        }

        // Lookup uses the revision's Part id, and a missing id throws rather than returning an
        // empty list.
        ArticleRevisionPart part = contentParts.FirstOrDefault(p => p.PartId == partId.Value)
            ?? throw new System.ArgumentException($"The revision holds no Content Part with id {partId.Value}.", nameof(partId));

        // The master Part is written to the article's own body, so it needs no slot in the
        // profile. Any other Part must still exist there as a Content Part, otherwise this throws,
        // whereas a restore of all Parts only skips it.
        if (!part.IsMasterContentPart && !IsInProfile(currentParts, part.PartId))
        {
            throw new System.ArgumentException("The Part '" + part.Name + "' is no longer in the document's Document Profile.", nameof(partId));
        }

        return [part];
    }

    /// <summary>
    /// Writes a revision's text back to an article: the master body, and each Content Part the current Document Profile still has. Parts the profile no longer has are
    /// skipped.
    /// </summary>
    /// <param name="targetArticleId">The article the text is written to.</param>
    /// <param name="revision">The revision whose text is restored.</param>
    /// <param name="contentParts">The revision's Content Parts to write back — every one, or the single one named.</param>
    /// <param name="currentParts">The Document Profile's current Parts.</param>
    /// <param name="correlationId">The identifier of the operation.</param>
    /// <param name="restored">Receives the Parts that were written.</param>
    /// <param name="skipped">Receives the Parts left out because the profile no longer has them.</param>
    public virtual void ApplyText(int targetArticleId, ArticleRevision revision, System.Collections.Generic.List<ArticleRevisionPart> contentParts, System.Collections.Generic.List<DocumentProfilePart> currentParts, System.Guid correlationId, System.Collections.Generic.List<string> restored, System.Collections.Generic.List<string> skipped)
    {
        System.ArgumentNullException.ThrowIfNull(revision, nameof(revision));
        System.ArgumentNullException.ThrowIfNull(contentParts, nameof(contentParts));
        System.ArgumentNullException.ThrowIfNull(currentParts, nameof(currentParts));
        System.ArgumentNullException.ThrowIfNull(restored, nameof(restored));
        System.ArgumentNullException.ThrowIfNull(skipped, nameof(skipped));

        // Without Content Parts, the flat ComposedContent becomes the single body, for example for
        // a revision of an article with no profile. The master name is reported as restored.
        if (contentParts.Count == 0)
        {
            // A revision holding no body Part: its composed Content is the single body.
            this.articleContext.UpdateContent(targetArticleId, revision.ComposedContent ?? string.Empty, revision.ContentType, correlationId);
            restored.Add(MainBodyPartName);
        }

        // Parts are written in profile order; SortOrder does not change which Parts are written,
        // only the order of the writes and of the names in the restored list.
        foreach (ArticleRevisionPart part in contentParts.OrderBy(p => p.SortOrder))
        {
            // The master Part's text replaces the article's own Content rather than a Part row.
            if (part.IsMasterContentPart)
            {
                this.articleContext.UpdateContent(targetArticleId, part.Content ?? string.Empty, part.ContentType, correlationId);
                restored.Add(part.Name);
                continue;
            }

            // IsInProfile matches only Content Parts, so a Part whose id now belongs to another
            // kind is skipped as well.
            if (!IsInProfile(currentParts, part.PartId))
            {
                skipped.Add(part.Name);
                continue;
            }

            this.articleContext.UpsertContentPart(targetArticleId, part.PartId, part.Content ?? string.Empty, part.ContentType, correlationId);
            restored.Add(part.Name);
        }
    }

    /// <summary>
    /// Copies every revision of one article to another, and returns how many.
    /// </summary>
    /// <param name="sourceArticleId">The article whose revisions are copied.</param>
    /// <param name="targetArticleId">The article that receives them.</param>
    /// <param name="upToRevisionNumber">Copy nothing newer than this number, or 0 for all of them.</param>
    /// <param name="correlationId">The identifier of the operation.</param>
    public virtual int CopyHistory(int sourceArticleId, int targetArticleId, int upToRevisionNumber, System.Guid correlationId) =>
        this.revisionContext.CopyToArticle(sourceArticleId, targetArticleId, upToRevisionNumber, GetGuid(correlationId));

    /// <summary>
    /// Discards older history of one article.
    /// </summary>
    /// <param name="articleId">The article whose revisions are discarded.</param>
    /// <param name="keepNewest">How many of the newest revisions to keep, or null; see <c>ArticleRevisions.Purge</c>.</param>
    /// <param name="correlationId">The identifier of the operation.</param>
    public virtual int Purge(int articleId, int? keepNewest, System.Guid correlationId)
    {
        // A null keepNewest does not match the pattern, so null passes through to Purge; only
        // negative counts are refused.
        if (keepNewest is < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(keepNewest), "keepNewest must be 0 or more.");
        }

        return this.revisionContext.Purge(articleId, keepNewest, GetGuid(correlationId));
    }

    /// <summary>
    /// Discards one revision.
    /// </summary>
    /// <param name="articleId">The article the revision belongs to.</param>
    /// <param name="articleRevisionId">The revision.</param>
    /// <param name="correlationId">The identifier of the operation.</param>
    public virtual bool Delete(int articleId, int articleRevisionId, System.Guid correlationId) =>
        this.revisionContext.Delete(articleId, articleRevisionId, GetGuid(correlationId));

    /// <summary>
    /// How many revisions each article holds, for each of the given ones.
    /// </summary>
    public virtual System.Collections.Generic.Dictionary<int, int> CountByArticleIds(System.Collections.Generic.IEnumerable<int> articleIds)
    {
        System.ArgumentNullException.ThrowIfNull(articleIds, nameof(articleIds));

        // Duplicates are removed so each id is queried once.
        System.Collections.Generic.List<int> ids = [.. articleIds.Distinct()];
        // An empty request returns an empty map without querying the store.
        if (ids.Count == 0)
        {
            return new System.Collections.Generic.Dictionary<int, int>();
        }

        // Keys are the article ids the count query returns.
        return this.revisionContext.CountByArticleIds(ids).ToDictionary(c => c.ArticleId, c => c.RevisionCount);
    }

    /// <summary>
    /// Whether an Article's content has changed — its title, its body, its content type, or the Document Profile it renders with.
    /// </summary>
    public static bool HasContentChange(Article stored, Article incoming)
    {
        System.ArgumentNullException.ThrowIfNull(stored, nameof(stored));
        System.ArgumentNullException.ThrowIfNull(incoming, nameof(incoming));

        // Null and empty titles or bodies count as equal, while ordinal comparison makes a change
        // of case a change; a change of profile alone also counts.
        return
            !string.Equals(stored.Title ?? string.Empty, incoming.Title ?? string.Empty, System.StringComparison.Ordinal) ||
            !string.Equals(stored.Content ?? string.Empty, incoming.Content ?? string.Empty, System.StringComparison.Ordinal) ||
            stored.ContentType != incoming.ContentType ||
            stored.DocumentProfileId != incoming.DocumentProfileId;
    }

    /// <summary>
    /// Serializes a revision's Parts, or null when there are none.
    /// </summary>
    public static string ToSnapshotJson(System.Collections.Generic.List<ArticleRevisionPart> parts) =>
        parts is { Count: > 0 } ? JsonSerializer.Serialize(parts, SnapshotJsonOptions) : null;

    /// <summary>
    /// Rebuilds a revision's Parts from its Parts snapshot — none when there is no snapshot.
    /// </summary>
    public static System.Collections.Generic.List<ArticleRevisionPart> FromSnapshotJson(string partsSnapshot) =>
        string.IsNullOrWhiteSpace(partsSnapshot)
            ? new System.Collections.Generic.List<ArticleRevisionPart>()
            : JsonSerializer.Deserialize<System.Collections.Generic.List<ArticleRevisionPart>>(partsSnapshot, SnapshotJsonOptions) ?? new System.Collections.Generic.List<ArticleRevisionPart>();

    /// <summary>
    /// Compares the title, Document Profile, content type, composed body and Parts snapshot of two revisions; the correlation id is not part of the state.
    /// </summary>
    /// <returns>True when both revisions hold the same state.</returns>
    public static bool SameState(ArticleRevision stored, ArticleRevision snapshot)
    {
        System.ArgumentNullException.ThrowIfNull(stored, nameof(stored));
        System.ArgumentNullException.ThrowIfNull(snapshot, nameof(snapshot));

        // The Parts are compared as their stored JSON strings, so equality depends on both sides
        // being serialized with these options and ordered by SortOrder. GenerationKey,
        // ContentLength, Reason, author and time are ignored, and a null snapshot equals an empty
        // one.
        return
            string.Equals(stored.Title ?? string.Empty, snapshot.Title ?? string.Empty, System.StringComparison.Ordinal) &&
            stored.DocumentProfileId == snapshot.DocumentProfileId &&
            stored.ContentType == snapshot.ContentType &&
            string.Equals(stored.ComposedContent ?? string.Empty, snapshot.ComposedContent ?? string.Empty, System.StringComparison.Ordinal) &&
            string.Equals(stored.PartsSnapshot ?? string.Empty, snapshot.PartsSnapshot ?? string.Empty, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Compact output keeps the JSON that SameState compares byte-for-byte identical between stored
    /// and fresh snapshots.
    /// </summary>
    private static readonly JsonSerializerOptions SnapshotJsonOptions = new()
    {
        WriteIndented = false,
    };

    /// <summary>
    /// Turns a composite's Parts into revision Parts ordered by SortOrder, or returns an empty list
    /// when there is no composite or no Parts.
    /// </summary>
    public static System.Collections.Generic.List<ArticleRevisionPart> CompositeParts(DocumentProfileComposite composite)
        {
            // Covers articles with no profile, where Snapshot passes a null composite.
            if (composite?.Parts is null)
            {
                return new System.Collections.Generic.List<ArticleRevisionPart>();
            }

            // Containers record null Content because they hold no text of their own; other kinds
            // turn a null body into an empty one, so an empty Part and a missing body serialize
            // alike.
            return [.. composite.Parts.OrderBy(p => p.SortOrder).Select(p => new ArticleRevisionPart
            {
                PartId = p.DocumentProfilePartId,
                Name = p.Name,
                Content = p.Kind == DocumentProfilePartKind.Container ? null : p.Content ?? string.Empty,
                ContentType = p.ContentType,
                Kind = p.Kind,
                SnippetSlug = p.SnippetSlug,
                SortOrder = p.SortOrder,
                IsMasterContentPart = p.IsMasterContentPart,
                IsRequired = p.IsRequired,
                SectionKey = p.SectionKey,
            })];
        }

        /// <summary>
        /// Records a profile's Part layout without text, for a profile document's own history.
        /// </summary>
        private System.Collections.Generic.List<ArticleRevisionPart> ProfileStructureParts(int documentProfileId)
        {
            System.Collections.Generic.List<ArticleRevisionPart> parts = [];

            // Ordered by SortOrder so the JSON matches between captures and SameState stays
            // stable.
            foreach (DocumentProfilePart part in this.partContext.SelectByProfileId(documentProfileId).OrderBy(p => p.SortOrder))
            {
                parts.Add(new ArticleRevisionPart
                {
                    PartId = part.DocumentProfilePartId ?? 0,
                    Name = part.Name,
                    Kind = part.Kind,
                    SectionKey = part.SectionKey,
                    SortOrder = part.SortOrder,
                    IsMasterContentPart = part.IsMasterContentPart,
                    IsRequired = part.IsRequired,
                    SnippetSlug = part.SnippetArticleId is null ? null : this.articleContext.SelectById(part.SnippetArticleId.Value)?.Slug,
                });
            }

            // A Part with no id is stored with PartId 0. A snippet's slug costs one article lookup
            // per snippet Part, and the slug is null when that article is gone.
            return parts;
        }

    /// <summary>
    /// A Part counts as present only when the current profile holds it by id and it is still of the
    /// Content kind.
    /// </summary>
    private static bool IsInProfile(System.Collections.Generic.List<DocumentProfilePart> currentParts, int partId) =>
            currentParts.Any(p => p.DocumentProfilePartId == partId && p.Kind == DocumentProfilePartKind.Content);
    }
