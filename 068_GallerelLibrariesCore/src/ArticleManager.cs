/*
 * Saves, guards, resolves and copies documentation rows (Articles, Snippets, Templates and
 * Document Profiles) through data contexts and helper managers that all share one connection
 * string and user. Every write path opens a required TransactionScope and runs the shipped and
 * part-row guards against the stored row. It then funnels into SaveWithinScope, optionally after
 * the dangling-content-part check and a revision capture of the stored state. Import resolution
 * maps each incoming parcel to a destination by slug or by kind-scoped title, and reports refusals
 * as text instead of throwing. Duplicate and DuplicateFromRevision build a detached copy with
 * CreateDuplicate, give it a free slug and save it, then copy content parts, profile structure and
 * optionally revision history inside the same transaction.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.Core
{
    public class ArticleManager : BaseManager
    {
        /// <summary>
        /// Shared empty reserved-slug set for the overloads that have none; it ignores case like
        /// the set CollectRequestedImportSlugs builds, and nothing in this class adds to it, so
        /// every caller sees it empty.
        /// </summary>
        static readonly IReadOnlySet<string> EmptySlugSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared empty set of already-written ids, used when a single parcel is resolved outside a
        /// bundle, so the bundle-only refusal in ResolveImportTarget cannot trigger.
        /// </summary>
        static readonly IReadOnlySet<int> EmptyIdSet = new HashSet<int>();

        /// <summary>
        /// Builds the link row of one kind to one entity; a missing id becomes 0.
        /// </summary>
        internal static RepositoryEntityInArticle BuildLink(Gallerel.Libraries.Model.Config.Types.ArticleLinkEntityType kind, int? id)
        {
            // StoredLinks drops every link whose EntityId is not positive, so a row built from a
            // missing id never reaches the write-back input.
            return new RepositoryEntityInArticle { EntityType = kind, EntityId = id ?? 0 };
        }

        /// <summary>
        /// The data contexts and helper managers are created once per instance with the same
        /// connection string and user, so every read and write made by one instance carries the
        /// same identity.
        /// </summary>
        private readonly DAL.Config.Articles articleContext;
        private readonly DAL.Config.Resources resourceContext;
        private readonly DAL.Config.Applications applicationContext;
        private readonly DAL.Config.Categories categoryContext;
        private readonly DAL.Config.CustomMetaDatas customMetaDataContext;
        private readonly ArticleRelationsManager relationsManager;
        private readonly DocumentProfileCompositeManager compositeManager;
        private readonly DocumentProfilePartManager partManager;
        private readonly Lazy<ArticleRevisionManager> revisionManager;
        private readonly ArticleLinkManager linkManager;
        private const string cacheKey_AllActive = "Articles_GetAllActive";

        // Titles drive slugs, so titles and slugs share one length ceiling.
        const int MaxTitleAndSlugLength = 256;

        public ArticleManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            articleContext = new DAL.Config.Articles(databaseConnectionString, currentUser);
            resourceContext = new DAL.Config.Resources(databaseConnectionString, currentUser);
            applicationContext = new DAL.Config.Applications(databaseConnectionString, currentUser);
            categoryContext = new DAL.Config.Categories(databaseConnectionString, currentUser);
            customMetaDataContext = new DAL.Config.CustomMetaDatas(databaseConnectionString, currentUser);
            relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
            linkManager = new ArticleLinkManager(databaseConnectionString, currentUser);
            compositeManager = new DocumentProfileCompositeManager(databaseConnectionString, currentUser);
            partManager = new DocumentProfilePartManager(databaseConnectionString, currentUser);
            // Deferred so that inserts never construct it; it receives the same compositeManager
            // instance this manager uses, so both read document profile composites through one
            // object.
            revisionManager = new Lazy<ArticleRevisionManager>(
                () => new ArticleRevisionManager(databaseConnectionString, currentUser, compositeManager));
        }

        /// <summary>
        /// Saves the article (Article or Template) and its relations to Resources and Applications, and maintains the
        /// Article rows that other Articles' Snippet parts resolve to. Identifies insert vs. update by ArticleId. Wraps the
        /// whole save AND its revision capture in one transaction so both commit or none does.
        /// </summary>
        public Article Save(Article article, Guid correlationId)
        {
            if (article == null)
            {
                throw new ArgumentNullException("article must be set");
            }

            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // An update is recognised by an ArticleId whose row can still be loaded; a null id
                // or a vanished row falls to the plain path, which neither captures a revision nor
                // checks content parts.
                var stored = article.ArticleId != null ? GetById(article.ArticleId.Value) : null;
                Article saved;

                if (stored != null)
                {
                    // The guard runs before anything is written: a shipped document, a row under a
                    // shipped root or a part row throws here and scope.Complete is never reached.
                    ThrowIfShippedOrPartRow(stored, "edit");
                    // The profile check compares the stored DocumentProfileId with the incoming
                    // one, never the caller's own copy, so a changed profile id in the request is
                    // seen as a profile switch.
                    saved = SaveGuardedWithinScope(article, stored.DocumentProfileId, null, guid);
                }
                else
                {
                    // No stored row to read (an insert, or an id that fails the update anyway).
                    saved = SaveWithinScope(article, guid);
                }

                // Without Complete, disposing the scope rolls back the write, the revision capture
                // and the snippet inclusion refresh together.
                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// Saves the article with document profile enforcement: content parts may carry over only when
        /// both the stored and the new document profile describe them identically; otherwise the save
        /// fails with DanglingContentPartsException. New rows and slugs can be assigned directly, but
        /// replacing a part progression always has to go through DocumentProfileComposite.SaveComposite.
        /// </summary>
        public Article Save(Article article, int? storedDocumentProfileId, Guid correlationId)
            => SaveWithAssignments(article, storedDocumentProfileId, null, correlationId);

        /// <summary>
        /// Same as Save(article, storedDocumentProfileId, correlationId), and withdraws from
        /// stored links whose entity the principal cannot read (story 130) — the exact mirror of
        /// the resources a profile switch would drop. The stored values are not restored by such a
        /// save; the normal revision diff falls back to the revision that recorded them. A
        /// revision Restore passes no principal: restoring the whole article is authored
        /// content, with the severing disclosed rather than refused.
        /// </summary>
        public Article Save(Article article, int? storedDocumentProfileId, Guid correlationId, Func<ArticleLinkEntityType, int, bool> mayReadLinkedEntity)
            => SaveWithAssignments(article, storedDocumentProfileId, null, correlationId, mayReadLinkedEntity);

        /// <summary>
        /// Saves the profile-bound (edited) article's general values AND the full assignment set of its
        /// own part-selectable custom metadata (step 81): customValueIds replaces the article's manual
        /// custom value assignments in the same transaction, and every other selectable metadata is
        /// cleared - the single Save covers follows UI. The request must carry the article's current
        /// assignments for metadata merely hidden in THIS session (the edit UI loads them from the
        /// composite, same pattern DocumentProfilePartController uses for hidden parts).
        /// </summary>
        public Article SaveWithAssignments(Article article, IReadOnlyList<int> customValueIds, Guid correlationId)
        {
            if (article == null)
            {
                throw new ArgumentNullException(nameof(article));
            }

            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Only an update is guarded; a null ArticleId inserts without a stored row to
                // inspect.
                if (article.ArticleId != null)
                {
                    ThrowIfShippedOrPartRow(this.GetById(article.ArticleId.Value), "edit");
                }

                // This overload goes straight to the revision capture and save, so unlike the
                // storedDocumentProfileId overloads it runs no dangling-content-part check.
                var saved = SaveWithAssignmentsWithinScope(article, customValueIds, guid);

                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// Same as SaveWithAssignments(article, customValueIds, correlationId), and compares the
        /// incoming values against the stored document profile; storedDocumentProfileId (the document
        /// profile the caller's form was loaded with) is used only when no stored row is read, so a
        /// document profile switch is still captured as a revision in one transaction.
        /// </summary>
        public Article SaveWithAssignments(Article article, int? storedDocumentProfileId, IReadOnlyList<int> customValueIds, Guid correlationId)
            => SaveWithAssignments(article, storedDocumentProfileId, customValueIds, correlationId, null);

        private Article SaveWithAssignments(
            Article article,
            int? storedDocumentProfileId,
            IReadOnlyList<int> customValueIds,
            Guid correlationId,
            Func<ArticleLinkEntityType, int, bool> mayReadLinkedEntity)
        {
            // The profile-aware path is update-only: a null article or a missing id is refused
            // before a transaction opens, so a new document has to go through Save(article,
            // correlationId) or CreateFromProfile.
            if (article?.ArticleId == null)
            {
                throw new ArgumentException("article must carry an ArticleId", nameof(article));
            }

            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var stored = GetById(article.ArticleId.Value);
                ThrowIfShippedOrPartRow(stored, "edit");

                // The stored links are read here, before SaveGuardedWithinScope writes, so
                // KeepHidden sees them as they were; with a null predicate the incoming links are
                // saved as they stand.
                if (mayReadLinkedEntity != null)
                {
                    // The principal withdraws from links it cannot read, like a cleared resource —
                    // a forged post of the full set must not disclose a sealed category, system or
                    // site (story 130). snippet parts above entities the reader cannot open are
                    // kept even when the reader could not have added them.
                    ArticleLinkLists.KeepHidden(article, StoredLinks(article.ArticleId.Value), mayReadLinkedEntity);
                }

                // When the row exists its own DocumentProfileId wins; the caller's value is used
                // only when GetById found nothing. Example: stored profile 7, form loaded with 5,
                // incoming 9 - the check compares 7 with 9.
                var saved = SaveGuardedWithinScope(article, stored == null ? storedDocumentProfileId : stored.DocumentProfileId, customValueIds, guid);

                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// A shipped article is immutable (step 74): any attempt to change,
        /// delete or restore it fails with ShippedDocumentException (400) instead of succeeding as a
        /// quiet no-op. Lives in the manager rather than the PUT controller so every write path gets
        /// the rule (VERIFICATION story 94).
        /// </summary>
        public void ThrowIfShippedOrPartOfShipped(Article stored, string action)
        {
            // The row's own shipped state is checked first, so the common case throws without
            // loading any ancestor.
            ShippedDocumentException.ThrowIfShipped(stored, action);

            // GetRoot returns the very same instance when the row has no ParentId, which is why
            // ReferenceEquals rather than an id comparison skips the second check for a root.
            var root = GetRoot(stored);
            if (!ReferenceEquals(root, stored) && ShippedDocumentException.IsShipped(root))
            {
                throw new ShippedDocumentException(stored, action);
            }
        }

        /// <summary>
        /// A document profile part is edited through its snippet article's parent document profile
        /// (the Part wall), so a direct edit/delete/restore of the part row is refused.
        /// </summary>
        public void ThrowIfShippedOrPartRow(Article stored, string action)
        {
            ThrowIfShippedOrPartOfShipped(stored, action);
            ArticlePartRowException.ThrowIfPartRow(stored);
        }

        /// <summary>
        /// The document a stored article row belongs to: the parent snippet document profile for Parts,
        /// otherwise the row itself (Parent echo, chased defensively).
        /// </summary>
        public Article GetRoot(Article stored)
        {
            var result = stored;
            int depth = 0;

            // Follows ParentId upward at most 8 times. Example: a part with ParentId 12 loads row
            // 12; row 12 has no parent, so it is returned after one step. A missing parent makes
            // GetById return null and the loop returns that null, not the last row found; a chain
            // deeper than 8 returns a row that still has a ParentId.
            while (result?.ParentId != null && depth < 8)
            {
                result = GetById(result.ParentId.Value);
                depth++;
            }

            return result;
        }

        /// <summary>
        /// True when the article has a live, readable link to the resource — directly (monitored
        /// resource books or step-93 explicit link rows) or through its document profile. Restore runs
        /// this for the user's own session; message tracking runs it with no visibility so an
        /// authenticator's configured override still reads (link-table step 4).
        /// </summary>
        public bool IsRelatedToResource(int articleId, int resourceId, ArticleLinkVisibility visibility = null)
        {
            // A missing or soft-deleted article is never related, whatever its links say.
            var stored = GetById(articleId);
            if (stored == null || stored.IsDeleted)
            {
                return false;
            }

            var root = GetRoot(stored);
            // The root must be a loaded, live row without a parent; a row still carrying a
            // ParentId here means GetRoot ran out of depth.
            if (root?.ArticleId == null || root.IsDeleted || root.ParentId != null)
            {
                return false;
            }

            // One profile query for the candidates, then withdrawn links drop out of the
            // component: a resource's article sum must never count an article whose every
            // link to that resource is withdrawn from this reader (step 97).
            var articleIds = GetAllActiveRelatedByResourceId(resourceId)
                .Where(article => article.ArticleId.HasValue)
                .Select(article => article.ArticleId.Value)
                .Distinct()
                .ToList();

            // A null visibility counts as Unrestricted. The hidden ids are removed from the
            // candidates before reachability is tested, so a withdrawn article is not among the
            // ids passed on.
            var hidden = GetHiddenByLinks(articleIds, visibility ?? ArticleLinkVisibility.Unrestricted);
            articleIds.RemoveAll(hidden.Contains);

            // The candidate ids, the root id, GetRelations as the relation source and a limit of 5
            // go to ArticleRelationsManager, which decides reachability; GetRelations is virtual,
            // so tests can supply relations without a database.
            return ArticleRelationsManager.IsReachableForReading(articleIds, root.ArticleId.Value, GetRelations, 5);
        }

        /// <summary>
        /// The article links the visibility profile withdraws from an article — which resources'
        /// related counts (and related lists) to deduct. A seam so the managers' counting has
        /// a test floor without a database.
        /// </summary>
        public virtual HashSet<int> GetHiddenByLinks(IEnumerable<int> articleIds, ArticleLinkVisibility visibility)
        {
            // Copied into a HashSet so repeated ids from the data layer collapse and the callers'
            // Contains checks stay constant time.
            var result = new HashSet<int>();

            foreach (var id in articleContext.SelectHiddenByLinks(articleIds, visibility))
            {
                result.Add(id);
            }

            return result;
        }

        /// <summary>
        /// True when the profile withdraws an article from one link — a restore alone (without a
        /// related current monitored resource link) must not skip such an article's batches.
        /// </summary>
        public virtual bool IsHiddenByLinks(int articleId, ArticleLinkVisibility visibility)
        {
            // An absent or unrestricted profile withdraws nothing, so no row is loaded in that
            // case.
            if (visibility == null || !visibility.Restricted)
            {
                return false;
            }

            // A part's links are resolved from its root document.
            var article = GetById(articleId);
            // A missing article has no root, and the null-conditional pattern below then answers
            // false.
            var root = article == null ? null : GetRoot(article);

            // Exactly one id, the root's, is checked; the part row's own id is never passed to
            // GetHiddenByLinks.
            return root?.ArticleId is int id && GetHiddenByLinks([id], visibility).Contains(id);
        }

        /// <summary>
        /// The save transaction's own profile check. The name carries the invariant the type system
        /// cannot: it skips the transaction guard, so calling it outside a scope writes without one.
        /// </summary>
        private Article SaveGuardedWithinScope(Article article, int? storedDocumentProfileId, IReadOnlyList<int> customValueIds, Guid guid)
        {
            // The dangling-part check runs before the revision capture and the write, so a refused
            // profile switch leaves neither a revision nor a changed row behind.
            compositeManager.EnsureNoDanglingContentParts(article.ArticleId.Value, storedDocumentProfileId, article.DocumentProfileId, guid);
            return SaveWithAssignmentsWithinScope(article, customValueIds, guid);
        }

        private Article SaveWithAssignmentsWithinScope(Article article, IReadOnlyList<int> customValueIds, Guid guid)
        {
            // The revision must be captured before SaveWithinScope: once the update has run, the
            // stored row already holds the new values and the previous state could no longer be
            // read.
            CaptureRevisionBeforeUpdate(article, guid);
            var saved = SaveWithinScope(article, guid);

            // A null list leaves the custom value assignments untouched; an empty list is still
            // passed on and replaces them with nothing. The replace is also skipped when the save
            // returned no id.
            if (customValueIds != null && saved?.ArticleId != null)
            {
                customMetaDataContext.WithoutTransaction_ReplaceCustomValueAssignmentsForArticle(
                    saved.ArticleId.Value, customValueIds, guid);
            }

            return saved;
        }

        private void CaptureRevisionBeforeUpdate(Article article, Guid guid)
        {
            if (article.ArticleId == null)
            {
                return;
            }

            // Read straight from the data context rather than through GetById, so the custom
            // metadata decompression GetById applies is skipped; HasContentChange compares this
            // row with the incoming article.
            var storedArticle = articleContext.SelectById(article.ArticleId.Value);

            // Revisions version the root article's own progression; part rows are not captured here.
            if (storedArticle == null || storedArticle.ParentId != null || !ArticleRevisionManager.HasContentChange(storedArticle, article))
            {
                return;
            }

            // Example: stored profile 3 and incoming 3 give Edited; stored 3 and incoming null or
            // 4 give DocumentProfileChanged. The reason comes from the stored row, not from any
            // storedDocumentProfileId a caller supplied.
            var reason = storedArticle.DocumentProfileId == article.DocumentProfileId
                ? ArticleRevisionReason.Edited
                : ArticleRevisionReason.DocumentProfileChanged;

            // Lazy: a new article has no article id to capture against, so ArticleRevisionManager is only ever
            // constructed for an existing row.
            revisionManager.Value.Capture(storedArticle, reason, guid);
        }

        /// <summary>
        /// Get the article including its related monitoring links: the direct Resource / Application /
        /// Category books, the MessageType / Endpoint / Domain repository links, and the new-model explicit
        /// snippet links for System, Service, Integration and Contract. Unlike GetById, which loads only the
        /// article row itself.
        /// </summary>
        public Article GetByIdWithLinks(int articleId)
        {
            // A missing row, or one without an id, comes back as GetById returned it, with no link
            // lists filled.
            var article = GetById(articleId);

            if (article?.ArticleId == null)
            {
                return article;
            }

            LoadMonitoringLinks(article);
            linkManager.LoadRepositoryEntities(article);

            // Tags become an empty list instead of null, while CustomMetaDatas is dropped even
            // though GetById decompressed them, so this view never carries custom metadata.
            article.Tags ??= [];
            article.CustomMetaDatas = null;

            return article;
        }

        /// <summary>
        /// Every link the editor is allowed to write back — the input the save diff compares
        /// against, so one reader's profile shrinks the stored set and never the others'
        /// (story 97, option 1).
        /// </summary>
        private List<RepositoryEntityInArticle> StoredLinks(int articleId)
        {
            // Only the repository kinds listed here count as writable links; any other EntityType
            // the link manager returns is left out of the write-back input.
            var links = linkManager.GetByArticle(articleId)
                .Where(link => link.EntityType is
                    ArticleLinkEntityType.System or ArticleLinkEntityType.Service or
                    ArticleLinkEntityType.Integration or ArticleLinkEntityType.Contract or
                    ArticleLinkEntityType.MessageType or ArticleLinkEntityType.Endpoint or
                    ArticleLinkEntityType.Domain)
                .ToList();

            // The direct Resource / Application / Category books are explicit links too
            // (story 110), pushed as write-back input like any other kind.
            links.AddRange((resourceContext.SelectAllByArticleId(articleId) ?? [])
                .Select(resource => BuildLink(ArticleLinkEntityType.Resource, resource.ResourceId)));
            links.AddRange((applicationContext.SelectAllByArticleId(articleId) ?? [])
                .Select(application => BuildLink(ArticleLinkEntityType.Application, application.ApplicationId)));
            links.AddRange((categoryContext.SelectAllByArticleId(articleId) ?? [])
                .Select(category => BuildLink(ArticleLinkEntityType.Category, category.CategoryId)));

            // A link whose EntityId is 0 or below is discarded; that is what BuildLink yields for
            // a resource, application or category without an id.
            return links.Where(link => link.EntityId > 0).ToList();
        }

        private void LoadMonitoringLinks(Article article)
        {
            // The caller must pass a row with an ArticleId. A data context returning null yields
            // an empty list, so callers can enumerate the link lists without null checks.
            var articleId = article.ArticleId!.Value;
            article.Resources = resourceContext.SelectAllByArticleId(articleId) ?? [];
            article.Applications = applicationContext.SelectAllByArticleId(articleId) ?? [];
            article.Categories = categoryContext.SelectAllByArticleId(articleId) ?? [];
        }

        /// <summary>
        /// Returns the base slug when it is free, otherwise the base slug with a "-2", "-3", ... suffix.
        /// The existence check is a database round trip, so a caller creating many articles up front
        /// should use NewUniqueSlug(baseSlug, reservedSlugs) and clear the reserved set as each article is saved.
        /// </summary>
        public string NewUniqueSlug(string baseSlug)
        {
            // Uses the shared empty reserved set, so only the database decides which slugs are
            // taken.
            return NewUniqueSlug(baseSlug, EmptySlugSet);
        }

        /// <summary>
        /// Variant for the callers that already know which slugs are taken (the import wizard creates the
        /// referencing snippet articles while preparing the import): a slug in the reserved set is treated
        /// as taken, so two plan rows that normalize to the same slug, or a generated slug and a user's slug,
        /// can never collide.
        /// </summary>
        public string NewUniqueSlug(string baseSlug, IReadOnlySet<string> reservedSlugs)
        {
            // A null reserved set is refused instead of being read as empty; callers without one
            // use the single-argument overload.
            ArgumentNullException.ThrowIfNull(reservedSlugs);

            return BuildUniqueSlug(baseSlug, reservedSlugs);
        }

        /// <summary>
        /// The single defaulting rule for every surface where somebody may type a slug - the article
        /// editor, the document profile snippet editor (step 79), the import wizards (step 145) and this
        /// program's own documentation seeding: a typed value is normalized, must still contain
        /// something, and must be free; a blank value derives one from the title. One rule here and
        /// not one per surface, because every looser normalization produced a slug the front-ends
        /// rejected after the document was already saved.
        /// </summary>
        public string ResolveNewSlug(string requestedSlug, string title)
        {
            // A blank request never fails: the title is normalized and suffixed until free. A
            // typed slug is never suffixed: it is normalized and refused when empty or taken, so
            // the user sees the clash instead of receiving a different slug.
            if (string.IsNullOrWhiteSpace(requestedSlug))
            {
                return NewUniqueSlug(title);
            }

            var slug = ArticleSlugHelper.Normalize(requestedSlug);

            if (string.IsNullOrEmpty(slug))
            {
                throw new ArgumentException("Slug must contain at least one letter or digit.");
            }

            // Only the database is consulted, with no reserved set; IsSlugAvailable takes no kind,
            // so a slug held by a document of any kind counts as taken.
            if (!IsSlugAvailable(slug))
            {
                throw new ArgumentException($"Slug '{slug}' is already in use.");
            }

            return slug;
        }

        // ── Importing a portable document: resolution ──────────────────────────────
        //
        // ArticleController.Import, DocumentProfileController.Import and every import wizard call
        // these, so the vocabulary of an import cannot fork again.

        /// <summary>
        /// Decides where a portable document in a bundle lands, by the same vocabulary every time:
        /// through the slug when it pins one, else through its title within its kind when exactly one
        /// stored document of that kind carries it, else - as a NEW document of the incoming kind -
        /// with a free normalized slug.
        /// Refusals end with the reason so every consumer can refuse on its own response shape;
        /// total lookups - a malformed parcel must refuse, not crash the bundle.
        /// </summary>
        public ArticleImportResolution ResolveImportTarget(Article incoming)
            => ResolveImportTarget(incoming, EmptyIdSet);

        /// <summary>
        /// The bundle variant of ResolveImportTarget: a parcel that resolves to a document an earlier
        /// parcel of THIS import already wrote is refused, and so is one whose document profile would
        /// leave dangling content parts.
        /// </summary>
        public ArticleImportResolution ResolveImportTarget(Article incoming, IReadOnlySet<int> writtenByThisImport)
        {
            // Null is refused; single-parcel callers reach this through the other overload with
            // EmptyIdSet.
            ArgumentNullException.ThrowIfNull(writtenByThisImport);

            // The base resolution runs first; the two bundle-level refusals below only apply to a
            // parcel that resolved without conflict.
            var resolution = ResolveImportTargetIgnoringThisImport(incoming);

            // Example: an earlier parcel wrote document 42 and the caller added 42 to the set; a
            // later parcel resolving to 42 keeps its Destination but gains a ConflictReason, so it
            // is refused instead of overwriting the first parcel's result.
            if (!resolution.IsConflict && resolution.Destination?.ArticleId is int writtenId && writtenByThisImport.Contains(writtenId))
            {
                return resolution with
                {
                    ConflictReason = $"An earlier parcel of this import already wrote the {KindName(resolution.Destination.DocumentType)} " +
                        $"'{resolution.Destination.Title}' (slug '{resolution.Destination.Slug}'), and this parcel resolves to the same document; " +
                        "two parcels cannot be imported into one document."
                };
            }

            // Only existing destinations are previewed, against the incoming DocumentProfileId; a
            // new document has no stored parts to leave dangling. The refusal text is taken from
            // DanglingContentPartsException, so it reads the same as a save-time refusal.
            if (!resolution.IsConflict
                && resolution.Destination?.ArticleId is int existingId
                && compositeManager.Preview(existingId, incoming.DocumentProfileId) is { DanglingParts.Count: > 0 } preview)
            {
                // Refusing at preview keeps an under-reading writer's import from counting the
                // document as ready; the save transaction still refuses for callers that skip this.
                return resolution with { ConflictReason = new DanglingContentPartsException(preview.DanglingParts).Message };
            }

            return resolution;
        }

        private ArticleImportResolution ResolveImportTargetIgnoringThisImport(Article incoming)
        {
            ArgumentNullException.ThrowIfNull(incoming);

            // Normalized once up front; an empty result means either that no slug was given or
            // that the given one normalized to nothing, which the checks below tell apart.
            var requestedSlug = ArticleSlugHelper.Normalize(incoming.Slug);

            // The checks run from those needing no database to those that do: kind, title
            // presence, title length, slug content, slug length, then the profile lookup, the
            // title query and the slug query. Every refusal up to the slug query returns a null
            // Destination.
            if (!Enum.IsDefined(incoming.DocumentType))
            {
                return new(null, requestedSlug, $"Its DocumentType {(int)incoming.DocumentType} is not a document kind.");
            }

            var kindName = KindName(incoming.DocumentType);

            if (string.IsNullOrWhiteSpace(incoming.Title))
            {
                return new(null, requestedSlug, $"The {kindName} has no title.");
            }

            if (incoming.Title.Length > MaxTitleAndSlugLength)
            {
                return new(null, requestedSlug, $"Its title is longer than {MaxTitleAndSlugLength} characters.");
            }

            // A given slug that normalizes to nothing is refused here; only a blank slug reaches
            // the title fallback below.
            if (requestedSlug.Length == 0 && !string.IsNullOrWhiteSpace(incoming.Slug))
            {
                return new(null, requestedSlug, $"Its slug '{incoming.Slug.Trim()}' has no letter or digit.");
            }

            if (requestedSlug.Length > MaxTitleAndSlugLength)
            {
                return new(null, requestedSlug, $"Its slug is longer than {MaxTitleAndSlugLength} characters.");
            }

            // A named document profile must be a root Document Profile in this installation.
            if (incoming.DocumentProfileId is int profileId)
            {
                // A GetById result of null also fails the test below, because the null-conditional
                // DocumentType is then null and so not DocumentProfile; a part row of a profile
                // fails through its ParentId.
                var profile = GetById(profileId);

                if (profile?.ParentId != null || profile?.DocumentType != ArticleDocumentType.DocumentProfile)
                {
                    return new(null, requestedSlug, $"Its DocumentProfileId {profileId} is not a Document Profile in this installation.");
                }
            }

            // Title lookups are scoped to the incoming kind.
            var existing = articleContext.SelectAllByTitle(incoming.Title, incoming.DocumentType);

            // Without a slug the title decides: two or more holders are ambiguous and refused, one
            // holder becomes the destination whatever its IsDeleted state, and none means a new
            // document.
            if (requestedSlug.Length == 0)
            {
                if (existing.Count > 1)
                {
                    return new(null, requestedSlug, $"It has no slug, and {existing.Count} stored documents of the kind {kindName} carry its title, so it cannot be matched to one of them.");
                }

                return new(existing.FirstOrDefault(), requestedSlug);
            }

            // A slug nobody holds leaves destination null, so the parcel creates a new document
            // under that slug.
            var destination = GetBySlug(requestedSlug);

            // GetBySlug also returns a slug's holder of ANOTHER kind - refuse that one
            // (a slug is unique across all document types).
            if (destination != null && destination.DocumentType != incoming.DocumentType)
            {
                return new(null, requestedSlug, $"Its slug '{requestedSlug}' belongs to the {KindName(destination.DocumentType)} '{destination.Title}'; a slug is unique across kinds.");
            }

            // Any same-kind title holder other than the slug's destination blocks the import; with
            // no slug destination every holder with an id counts. Example: slug 'orders' resolves
            // to row 5 and the title is held by row 8, so the parcel is refused.
            var titleClaim = existing.FirstOrDefault(holder => holder.ArticleId != destination?.ArticleId);

            if (titleClaim is { } titleHolder)
            {
                // A tombstone holds the title and the unique index the same as a live row, so the
                // refusal has to say it and point at the way out instead of promising the save.
                var whereabouts = titleHolder.IsDeleted ? " in the recycle bin" : string.Empty;

                // Unlike the earlier refusals, this one keeps the destination it found, so callers
                // can still name the document the parcel pointed at.
                return new(destination, requestedSlug, $"Another {kindName}{whereabouts} (slug '{titleHolder.Slug}') already has this title; a title is unique per kind.");
            }

            return new(destination, requestedSlug);
        }

        /// <summary>
        /// The parcels of the bundle that refer to one document - by slug, by the kind-scoped
        /// title fallback, or by the stored document ResolveImportTarget resolves them to. Two
        /// parcels of one bundle resolving to one document cannot be merged by a compare-and-set
        /// preview, and the managers do not create documents transactionally; the wizard refuses
        /// such a bundle before preview.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<Article>> FindCompetingImportClaims(IReadOnlyList<Article> incomingArticles)
        {
            ArgumentNullException.ThrowIfNull(incomingArticles);

            // Keys compare ordinally; titles are upper-cased invariantly inside ImportClaims, and
            // slug keys use the normalized slug as is.
            var claimantsByKey = new Dictionary<string, List<Article>>(StringComparer.Ordinal);

            // Null parcels are skipped. A parcel's keys all differ from one another, so a key's
            // list never holds the same parcel twice; one pair can still show up in two groups,
            // for example under both its slug key and its document key.
            foreach (var article in incomingArticles.Where(article => article != null))
            {
                foreach (var key in ImportClaims(article!))
                {
                    if (!claimantsByKey.TryGetValue(key, out var claimants))
                    {
                        claimants = [];
                        claimantsByKey.Add(key, claimants);
                    }

                    claimants.Add(article!);
                }
            }

            // Only keys with two or more claimants are returned; an empty list means no two
            // parcels compete.
            return claimantsByKey.Values.Where(claimants => claimants.Count > 1).ToList<IReadOnlyList<Article>>();
        }

        private IEnumerable<string> ImportClaims(Article incoming)
        {
            // One merged identity per claimed document: resolving through its slug AND again through a
            // title it carries is the same document, not two.
            var requestedSlug = ArticleSlugHelper.Normalize(incoming.Slug);

            // Example: two slug-less parcels of one kind titled 'Orders ' and 'orders' both yield
            // the same title key with ORDERS, because trailing spaces are trimmed before
            // upper-casing; leading spaces would still tell them apart.
            if (requestedSlug.Length > 0)
            {
                yield return $"slug:{requestedSlug}";
            }
            else if (!string.IsNullOrWhiteSpace(incoming.Slug) || string.IsNullOrWhiteSpace(incoming.Title))
            {
                // A slug that normalizes to nothing, or a missing title, is refused by the import,
                // so such a parcel claims nothing.
                yield break;
            }
            else
            {
                yield return $"title:{(int)incoming.DocumentType}:{incoming.Title!.TrimEnd().ToUpperInvariant()}";
            }

            // The resolved document is a further key, so a slug claim and a title claim landing on
            // the same stored row are grouped. This is a full ResolveImportTarget, with its
            // lookups and profile preview, run per parcel as the caller enumerates; a refused
            // title claim still carries its destination and so still claims it.
            var resolved = ResolveImportTarget(incoming);

            if (resolved.Destination?.ArticleId is int destinationId)
            {
                yield return $"document:{destinationId}";
            }
        }

        /// <summary>
        /// Every requested slug the bundle names, in one case-folded set. Per-parcel preview
        /// resolution runs against the current database, and a database only changes when
        /// something is saved - so a slug that is free in the DATABASE but requested by two
        /// parcels would otherwise resolve twice as fresh. The reserved set (NewUniqueSlug's own
        /// overload) closes that seam.
        /// </summary>
        public IReadOnlySet<string> CollectRequestedImportSlugs(IEnumerable<Article> incomingArticles)
        {
            ArgumentNullException.ThrowIfNull(incomingArticles);

            // Parcels with no usable slug are left out; the set ignores case, so two parcels
            // asking for slugs that differ only in case occupy one entry.
            return incomingArticles
                .Select(article => ArticleSlugHelper.Normalize(article?.Slug))
                .Where(slug => slug.Length > 0)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The portable incoming document as the destination would look with the import applied -
        /// the candidate ValueComparer compares against the current values, so the preview token
        /// (ARTICLE_IMPORT.md decision 4) changes exactly when the import's result would change.
        /// ApplyImportResolution then proves the real save produced those values.
        /// </summary>
        public Article BuildImportComparisonCandidate(Article incoming, ArticleImportResolution resolution)
        {
            ArgumentNullException.ThrowIfNull(incoming);
            ArgumentNullException.ThrowIfNull(resolution);

            // The candidate holds only the fields the import writes: ArticleId follows the
            // destination (null for a new document), the slug goes through EffectiveImportSlug
            // with no reserved slugs, and IsDeleted and IsActive carry the values
            // ApplyImportResolution sets.
            return new Article
            {
                ArticleId = resolution.Destination?.ArticleId,
                Title = incoming.Title,
                Slug = EffectiveImportSlug(incoming, resolution, EmptySlugSet),
                Content = incoming.Content,
                ContentType = incoming.ContentType,
                DocumentType = incoming.DocumentType,
                DocumentProfileId = incoming.DocumentProfileId,
                StartDate = incoming.StartDate,
                EndDate = incoming.EndDate,
                IsDeleted = false,
                IsActive = true,
                Tags = ImportedTags(incoming, resolution)
            };
        }

        /// <summary>
        /// Fixes the portable document's identity for its save: the resolved destination's ArticleId
        /// (null creates a new document), un-archived and active (restoring or fixing), then a slug -
        /// the requested one, else the destination's own, else a free one derived from the title.
        /// A portable Template's tags are NOT dropped: the `t:` syntax, the Tags tab, and the
        /// export / re-import workflow already carry them (a step-52 reader's review).
        /// </summary>
        public void ApplyImportResolution(Article incoming, ArticleImportResolution resolution, IReadOnlySet<string> reservedSlugs)
        {
            ArgumentNullException.ThrowIfNull(incoming);
            ArgumentNullException.ThrowIfNull(resolution);
            ArgumentNullException.ThrowIfNull(reservedSlugs);

            // A refused resolution is an error here rather than a reason string: the caller is
            // expected to have acted on IsConflict already, and the parcel is left unchanged when
            // this throws.
            if (resolution.IsConflict)
            {
                throw new InvalidOperationException($"A refused import parcel cannot be applied: {resolution.ConflictReason}");
            }

            // The parcel is overwritten in place; a null destination clears whatever ArticleId it
            // arrived with, so the later save inserts instead of updating that id.
            incoming.ArticleId = resolution.Destination?.ArticleId;
            incoming.Slug = EffectiveImportSlug(incoming, resolution, reservedSlugs);
            // A soft-deleted destination is brought back and activated by the import itself.
            incoming.IsDeleted = false;
            incoming.IsActive = true;
            // Only null incoming tags keep the destination's tags; an empty incoming list is kept
            // as given and leaves the document untagged.
            incoming.Tags = ImportedTags(incoming, resolution);
        }

        /// <summary>
        /// The portable document's tags when it carries some, and a copy of the destination's own set
        /// otherwise: an old bundle predates the tag vocabulary and must not wipe a template
        /// its destination already tags (review of step 52).
        /// </summary>
        private static List<Tag> ImportedTags(Article incoming, ArticleImportResolution resolution)
            => incoming.Tags ?? CloneArticleTags(resolution.Destination?.Tags) ?? [];

        private string EffectiveImportSlug(Article incoming, ArticleImportResolution resolution, IReadOnlySet<string> reservedSlugs)
        {
            // Example: a requested slug 'orders' wins; with none, an existing destination keeps
            // its own slug; with neither, the title is made unique against the database and the
            // reserved set, so two new parcels with the same title get distinct slugs.
            if (resolution.RequestedSlug.Length > 0)
            {
                return resolution.RequestedSlug;
            }

            if (resolution.Destination != null)
            {
                return resolution.Destination.Slug;
            }

            return NewUniqueSlug(incoming.Title, reservedSlugs);
        }

        // Display name of a kind; every call site passes a validated kind, so the fallback
        // exists only to keep the result non-null.
        private static string KindName(ArticleDocumentType documentType) => documentType switch
        {
            ArticleDocumentType.Article => "Article",
            ArticleDocumentType.Snippet => "Snippet",
            ArticleDocumentType.Template => "Template",
            ArticleDocumentType.DocumentProfile => "Document Profile",
            _ => "document"
        };

        /// <summary>
        /// Creates a Document Profile and, when supplied, its ordered parts in one transaction.
        /// </summary>
        public Article CreateDocumentProfile(Article profile, List<DocumentProfilePartSaveItem> items, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(profile);

            // A create-only entry point: an id would turn SaveWithinScope into an update, and any
            // kind other than Document Profile is refused.
            if (profile.ArticleId != null)
            {
                throw new ArgumentException("A new Document Profile must not carry an ArticleId.", nameof(profile));
            }

            if (profile.DocumentType != ArticleDocumentType.DocumentProfile)
            {
                throw new ArgumentException("The document must be a Document Profile.", nameof(profile));
            }

            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var created = SaveWithinScope(profile, guid);

                // Parts are saved against the new id inside the same scope, so if SaveParts throws
                // the profile row is not committed either. A null or empty list creates a profile
                // without parts.
                if (items != null && items.Count > 0 && created?.ArticleId != null)
                {
                    partManager.SaveParts(created.ArticleId.Value, items, guid);
                }

                scope.Complete();
                return created;
            }
        }

        /// <summary>
        /// Creates an Article from a Document Profile and saves its ordered content parts in one
        /// transaction - replacing the old two round trip flow (Post, then SaveComposite) for the
        /// editor and the import wizards alike that could orphan an Article with no Snippets.
        /// </summary>
        public Article CreateFromProfile(Article article, List<DocumentProfileContentPartSave> contentParts, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(article);

            if (article.ArticleId != null)
            {
                throw new ArgumentException("A new Article must not carry an ArticleId.", nameof(article));
            }

            // The referenced profile is not looked up here; only its presence on the Article is
            // required.
            if (article.DocumentProfileId == null)
            {
                throw new ArgumentException("The Article must reference a Document Profile.", nameof(article));
            }

            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var created = SaveWithinScope(article, guid);

                // SaveComposite runs in the same scope as the insert, so a failing part leaves no
                // Article without its Snippets. A null or empty list skips it and saves the
                // Article alone.
                if (contentParts != null && contentParts.Count > 0 && created?.ArticleId != null)
                {
                    compositeManager.SaveComposite(created.ArticleId.Value, new DocumentProfileCompositeSaveRequest
                    {
                        ContentParts = contentParts
                    }, guid);
                }

                scope.Complete();
                return created;
            }
        }

        private Article SaveWithinScope(Article article, Guid guid)
        {
            // Uploaded attachments in the custom metadata are compressed before the write; GetById
            // decompresses them on read.
            CustomValuesExtension.CompressUploadedAttachmentFiles(article.CustomMetaDatas);

            // ArticleId alone decides update or insert, and the local variable is replaced by what
            // the data context returns, so the caller receives that object rather than the one it
            // passed.
            article = article.ArticleId != null
                ? articleContext.Update(article, guid)
                : articleContext.Insert(article, guid);

            // Snippet inclusions are refreshed after every write that returned an id, inserts
            // included, because the refresh needs the saved id.
            if (article?.ArticleId != null)
            {
                relationsManager.RefreshSnippetInclusions(article.ArticleId.Value, guid);
            }

            return article;
        }

        /// <summary>
        /// Virtual so the reachability test in IsRelatedToResource can be fed relations without a
        /// database.
        /// </summary>
        public virtual List<ArticleRelation> GetRelations(int articleId)
        {
            return relationsManager.GetRelations(articleId);
        }

        public void Delete(Article Article, Guid correlationId)
        {
            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // A shipped row, a row under a shipped root or a part row throws before the soft
                // delete; an Article without an id skips the guard.
                if (Article?.ArticleId is int articleId)
                {
                    ThrowIfShippedOrPartRow(GetById(articleId), "delete");
                }

                articleContext.Delete(Article, guid);

                scope.Complete();
            }
        }

        public void Restore(Article Article, Guid correlationId)
        {
            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Restoring is refused for exactly the rows that deleting is refused for.
                if (Article?.ArticleId is int articleId)
                {
                    ThrowIfShippedOrPartRow(GetById(articleId), "restore");
                }

                articleContext.Restore(Article, guid);

                scope.Complete();
            }
        }

        public virtual int Count(
            bool includeDeleted = false,
            string filter = "",
            List<int> tagIds = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            ArticleDocumentType? documentType = ArticleDocumentType.Article,
            bool hideShipped = false,
            List<int> articleIds = null,
            string generationSource = null,
            Guid? generationRunId = null,
            ArticleLinkVisibility linkVisibility = null)
        {
            // Takes the same filters as GetAll without paging and ordering, so a list page and its
            // total can be built from one set of values.
            return articleContext.CountAll(includeDeleted, filter, tagIds, customMetaDataFilters, documentType, hideShipped, articleIds, generationSource, generationRunId, linkVisibility);
        }

        public virtual List<ArticleGenerationRun> GetGenerationRuns(int take = 100)
        {
            return articleContext.SelectGenerationRuns(take);
        }

        public virtual List<Article> GetAll()
        {
            // The parameterless overload asks for every Article-kind row including soft-deleted
            // ones, with -1 for page size and page as in the other overload's defaults, no filter
            // and no order.
            return articleContext.SelectAll(true, -1, -1, "", "", null, null, ArticleDocumentType.Article, false, null, null, null, null);
        }

        public virtual List<Article> GetAll(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<int> tagIds = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null,
            ArticleDocumentType? documentType = ArticleDocumentType.Article,
            bool hideShipped = false,
            List<int> articleIds = null,
            string generationSource = null,
            Guid? generationRunId = null,
            ArticleLinkVisibility linkVisibility = null)
        {
            return articleContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, tagIds, customMetaDataFilters, documentType, hideShipped, articleIds, generationSource, generationRunId, linkVisibility);
        }

        public virtual Article GetById(int articleId)
        {
            var article = articleContext.SelectById(articleId);

            if (article == null)
            {
                return null;
            }

            // Every read through GetById returns decompressed custom metadata; SaveWithinScope
            // compresses uploaded attachments again before writing.
            article.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(article.CustomMetaDatas);
            return article;
        }

        public virtual List<Article> GetAllActiveRelatedByResourceId(int resourceId)
        {
            return articleContext.SelectAllRelatedByResourceId(resourceId, false);
        }

        /// <summary>
        /// Get all articles related to resources.
        /// </summary>
        /// <param name="includeArticleContent">Include article content or not.</param>
        /// <param name="includeTags">Include tags or not.</param>
        /// <param name="includeDeleted">Include deleted or not.</param>
        public virtual List<Article> GetAllRelatedByResources(List<Resource> resources, bool includeArticleContent = true, bool includeTags = false, bool includeDeleted = false)
        {
            return articleContext.SelectAllRelatedByResources(resources, includeArticleContent, includeTags, includeDeleted);
        }

        /// <summary>
        /// Fills each Resource.ArticleCount from ONE query (RulesController.GetResources, step 93):
        /// the rule workbench used to load every referencing article per resource. Counted from the
        /// same related-rows predicate the list pages use, so the badge agrees with "related (n)"
        /// on the Articles page.
        /// </summary>
        public void IncludeRelatedArticleCounts(List<Resource> resources, ArticleLinkVisibility visibility = null)
        {
            if (resources == null || resources.Count == 0)
            {
                return;
            }

            // Articles is cleared first, so a list left from an earlier load cannot add to the
            // counts. The lookup below runs without article content and its return value is not
            // used; the steps after it read each resource's Articles list.
            resources.ForEach(resource => resource.Articles = null);

            // The related-rows join carries ONE article row per resource a book references; plain
            // distinct ids. A link the reader withdraws from an article the reader may otherwise
            // see deducts from its resources' sums (story 97).
            GetAllRelatedByResources(resources, false);

            // Hidden rows are removed before counting, so each count already reflects the reader's
            // withdrawn links.
            RemoveHiddenArticles(resources, visibility);
            ApplyRelatedArticleCounts(resources);
        }

        private void RemoveHiddenArticles(List<Resource> resources, ArticleLinkVisibility visibility)
        {
            // No profile, or an unrestricted one, leaves every loaded row in place.
            if (visibility == null || !visibility.Restricted)
            {
                return;
            }

            // One query covers the articles of all resources together instead of one per resource.
            var hidden = GetHiddenByLinks(
                resources.SelectMany(resource => resource.Articles ?? [])
                    .Where(article => article != null)
                    .Select(article => article.ArticleId!.Value),
                visibility);

            if (hidden.Count == 0)
            {
                return;
            }

            // Only where such a row was loaded.
            foreach (var resource in resources.Where(resource => resource.Articles is not null))
            {
                // Each resource keeps the rows whose id is absent or not withdrawn.
                resource.Articles = resource.Articles!.Where(article => article?.ArticleId is not int id || !hidden.Contains(id)).ToList();
            }
        }

        public static void ApplyRelatedArticleCounts(IEnumerable<Resource> resources)
        {
            foreach (var resource in resources)
            {
                // Distinct ids, so an article loaded twice for one resource counts once. Example:
                // rows with ids 4, 4 and 9 give 2; a null list gives 0.
                resource.ArticleCount = resource.Articles?
                    .Where(article => article != null)
                    .Select(article => article.ArticleId!.Value)
                    .Distinct()
                    .Count() ?? 0;

                // The loaded rows are dropped once counted, so each resource goes back to the
                // caller with a count and no article list.
                resource.Articles = null;
            }
        }

        /// <summary>
        /// documentType targets one kind's own title index (ARTICLE_TYPE_COHESION.md step 77);
        /// null keeps the sweeping lookup - import and startup callers have no single kind.
        /// </summary>
        public virtual Article GetByTitle(string title, ArticleDocumentType? documentType = null)
        {
            return articleContext.SelectByTitle(title, documentType);
        }

        public virtual Article GetBySlug(string slug)
        {
            return articleContext.SelectBySlug(slug);
        }

        public bool IsTitleAvailable(string title, ArticleDocumentType documentType)
        {
            // A title is free only within its kind; a holder of another kind does not make it
            // taken.
            return articleContext.SelectByTitle(title, documentType) is null;
        }

        /// <summary>
        /// Resolves the title the save would actually use for a kind (ARTICLE_TYPE_COHESION.md
        /// step 77): documents of one kind must not share a title, while rows of ANOTHER kind
        /// are never a reason - so Document Profiles may reuse their Article's or Template's
        /// name without asking. When the title is taken, "(qualifier)" is appended - names the
        /// conflicting document when the caller can, as the Parts do with their profile title
        /// ("Payment transactions (payments)") - and a counted step below it, exactly like
        /// duplicate slugs. 256 repo-wide: the unique index's byte ceiling and the slug's.
        /// </summary>
        public string NewUniqueTitle(string title, ArticleDocumentType documentType, string qualifier)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(title);

            // Surrounding whitespace is trimmed before any lookup, and the trimmed title is
            // returned as is when it is free.
            var baseTitle = title.Trim();

            if (IsTitleAvailable(baseTitle, documentType))
            {
                return baseTitle;
            }

            var cleanQualifier = string.IsNullOrWhiteSpace(qualifier) ? null : qualifier.Trim();
            // With a qualifier the first try carries no number; without one numbering starts at 2.
            // Example: 'Payments' taken with qualifier 'payments' tries 'Payments (payments)',
            // then 'Payments (payments 2)'; with no qualifier it tries 'Payments (2)', then
            // 'Payments (3)'.
            int step = cleanQualifier == null ? 2 : 1;

            while (true)
            {
                var stepSuffix = step == 1 ? null : step.ToString(CultureInfo.InvariantCulture);
                var suffix = $" ({string.Join(" ", new[] { cleanQualifier, stepSuffix }.Where(part => part != null))})";
                // When base plus suffix would pass 256 characters, the base is cut to 256 minus
                // the suffix length and trailing spaces are trimmed, so the suffix itself is never
                // cut. The loop keeps counting until a candidate is free for this kind.
                var candidate = (baseTitle.Length + suffix.Length > MaxTitleAndSlugLength
                        ? baseTitle.Substring(0, MaxTitleAndSlugLength - suffix.Length).TrimEnd()
                        : baseTitle)
                    + suffix;

                if (IsTitleAvailable(candidate, documentType))
                {
                    return candidate;
                }

                step++;
            }
        }

        public bool IsSlugAvailable(string slug)
        {
            // No kind is passed, so a slug held by a document of any kind counts as taken.
            return articleContext.SelectBySlug(slug) is null;
        }

        /// <summary>
        /// Creates an explicit copy of an article. Only intentional action should call this method.
        /// </summary>
        public Article Duplicate(int articleId, string title, Guid correlationId, ArticleDocumentType? targetDocumentType = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(title);
            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var source = GetById(articleId);
                // Only a live root row can be copied: a part row, a soft-deleted row and a missing
                // one all give the same not-found error.
                if (source is null || source.ParentId is not null || source.IsDeleted)
                {
                    throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
                }

                // CreateDuplicate checks this rule again; checking here raises the error before
                // the title lookup and the link loading.
                if (!IsDuplicateTargetSupported(source.DocumentType, targetDocumentType))
                {
                    throw new ArgumentException($"A {source.DocumentType} cannot be copied as a {targetDocumentType}.", nameof(targetDocumentType));
                }

                // The title is checked in the kind the copy will have, so copying an Article as a
                // Template only clashes with Templates.
                if (!IsTitleAvailable(title, targetDocumentType ?? source.DocumentType))
                {
                    throw new ArgumentException("The article title is already in use.", nameof(title));
                }

                // GetById loaded only the row; the monitoring books and repository links are
                // loaded onto the source so CreateDuplicate can copy them.
                LoadMonitoringLinks(source);
                linkManager.LoadRepositoryEntities(source);
                var clone = CreateDuplicate(source, title, targetDocumentType);
                // CreateDuplicate proposes a slug without a database check; it is made unique
                // here, so a taken 'orders' becomes 'orders-2' when that is free.
                clone.Slug = NewUniqueSlug(clone.Slug);
                // Inserted through SaveWithinScope rather than the guarded save: a new row has no
                // stored state, revision or content parts to compare against.
                var createdClone = SaveWithinScope(clone, guid);

                // A profile-bound clone carries the same document profile, and with it the
                // snippet content of the source, copied once the clone exists.
                if (clone.DocumentProfileId.HasValue && createdClone?.ArticleId is int createdId)
                {
                    // The content parts are upserted under the clone's id after the insert,
                    // because the clone needs its id before any part can reference it.
                    CopyContentParts(source, createdId, guid);
                }

                // A Document Profile clone copies the document profile structure (the parts
                // themselves, not their content).
                if (source.DocumentType == ArticleDocumentType.DocumentProfile
                    && source.ArticleId is int sourceProfileId
                    && createdClone?.ArticleId is int cloneProfileId)
                {
                    // The parts are read from the source profile id and saved under the clone's,
                    // so the two profiles own separate part rows.
                    CopyDocumentProfileStructure(sourceProfileId, cloneProfileId, guid);
                }

                scope.Complete();
                return createdClone!;
            }
        }

        /// <summary>
        /// One stored revision is readable text (story 127): a new clone of the article
        /// (Duplicate) receives the revision's text; the profile structure and the snippet
        /// links are copied like Duplicate. copyHistory additionally copies the source's
        /// revisions up to the chosen one to the clone; the source's revisions are never
        /// modified. Returns null when the revision does not belong to the article.
        /// </summary>
        public virtual ArticleRevisionDuplicateResult DuplicateFromRevision(
            int articleId,
            int revisionId,
            string title,
            bool copyHistory,
            Guid correlationId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(title);
            // The revision manager is created here, before the transaction opens.
            var revisions = revisionManager.Value;
            var guid = GetGuid(correlationId);
            ArticleRevisionDuplicateResult result;
            int clonedArticleId;

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var source = GetById(articleId);
                if (source is null || source.ParentId is not null || source.IsDeleted)
                {
                    throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
                }

                // Document Profiles are refused before any revision is looked up.
                if (source.DocumentType == ArticleDocumentType.DocumentProfile)
                {
                    throw new ArgumentException("A Document Profile's revisions are history only; clone the profile itself instead.", nameof(revisionId));
                }

                var revision = revisions.GetById(articleId, revisionId);

                // Nothing has been written yet, so completing the scope and returning null leaves
                // the database unchanged.
                if (revision is null)
                {
                    scope.Complete();
                    return null;
                }

                result = new ArticleRevisionDuplicateResult
                {
                    SourceArticleId = articleId,
                    ArticleRevisionId = revision.ArticleRevisionId,
                    RevisionNumber = revision.RevisionNumber
                };

                // Duplicate opens its own Required scope, which joins this ambient transaction
                // instead of committing on its own, so its clone is rolled back if applying the
                // revision fails later.
                clonedArticleId = Duplicate(articleId, title, guid)?.ArticleId
                    ?? throw new InvalidOperationException($"The clone of Article {articleId} was not saved.");

                // The clone is re-read from the data context, so CurrentParts works on the row as
                // stored after Duplicate copied its content parts.
                var cloned = articleContext.SelectById(clonedArticleId);
                var clonedParts = revisions.CurrentParts(cloned);

                // The revision's text is written over the clone's current values; the parts
                // applied and those skipped are recorded in the result's own lists.
                revisions.ApplyText(
                    clonedArticleId,
                    revision,
                    ArticleRevisionManager.ContentPartsToApply(revision, null, clonedParts),
                    clonedParts,
                    guid,
                    result.RestoredParts,
                    result.SkippedParts);

                // CopyHistory's return value is stored as CopiedRevisions; without copyHistory
                // that field keeps the result's default.
                if (copyHistory)
                {
                    result.CopiedRevisions = revisions.CopyHistory(articleId, clonedArticleId, revision.RevisionNumber, guid);
                }

                // Inclusions are refreshed again because ApplyText changed the clone's text after
                // Duplicate's save had already refreshed them.
                relationsManager.RefreshSnippetInclusions(clonedArticleId, guid);

                scope.Complete();
            }

            // Read after the scope is disposed, so the returned article reflects the committed
            // row.
            result.Article = GetById(clonedArticleId);
            return result;
        }

        /// <summary>
        /// Permanently deletes a non-shipped parent Article. The data layer reports what still
        /// depends on the article, and any such blocker refuses the delete.
        /// </summary>
        public virtual void HardDelete(int articleId, Guid correlationId)
        {
            var guid = GetGuid(correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                var stored = GetById(articleId);
                // A part row reports not found just like a missing row; a soft-deleted root can
                // still be purged.
                if (stored is null || stored.ParentId is not null)
                {
                    throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
                }

                // Only the row's own shipped state is checked here; a row with a ParentId never
                // gets this far.
                ShippedDocumentException.ThrowIfShipped(stored, "permanently delete");

                // The data context reports blockers instead of throwing; any blocker throws before
                // Complete, so the scope rolls back whatever the delete did.
                var blockers = articleContext.HardDelete(articleId, guid);

                if (blockers.Count > 0)
                {
                    throw new HardDeleteBlockedException(blockers);
                }

                scope.Complete();
            }
        }

        /// <summary>
        /// The kinds a copy can be saved as: its own kind, or an Article copied as a Template.
        /// Declared once and shared with the API, the clone dialog, and the button
        /// visibility rule, so the kinds cannot drift apart.
        /// </summary>
        public static bool IsDuplicateTargetSupported(ArticleDocumentType sourceDocumentType, ArticleDocumentType? targetDocumentType)
            => !targetDocumentType.HasValue
                || targetDocumentType.Value == sourceDocumentType
                || (sourceDocumentType is ArticleDocumentType.Article && targetDocumentType.Value is ArticleDocumentType.Template);

        public List<DocumentProfileContentPartSave> GetStoredContentParts(Article root)
        {
            ArgumentNullException.ThrowIfNull(root);

            // A root without a document profile yields an empty list without composing anything.
            return ToStoredContentParts(
                root.DocumentProfileId != null ? compositeManager.Compose(root) : null);
        }

        /// <summary>
        /// The composite's content snippet parts that carry content, except the master content part,
        /// as save items.
        /// </summary>
        public static List<DocumentProfileContentPartSave> ToStoredContentParts(DocumentProfileComposite composite)
        {
            if (composite?.Parts == null)
            {
                return [];
            }

            // Only filled content snippets other than the master part are carried. Example: the
            // master part, part 2 with text and part 3 with null content give one item, for part
            // 2.
            return composite.Parts
                .Where(part => part.Kind == DocumentProfilePartKind.ContentSnippet
                    && !part.IsMasterContentPart
                    && part.Content != null)
                .Select(part => new DocumentProfileContentPartSave { PartId = part.DocumentProfilePartId, Content = part.Content, ContentType = part.ContentType })
                .ToList();
        }

        private void CopyContentParts(Article source, int cloneArticleId, Guid guid)
        {
            foreach (var part in GetStoredContentParts(source))
            {
                // Each part is upserted under the clone's id with the source's part ids, which
                // match because the clone keeps the source's DocumentProfileId.
                articleContext.UpsertContentPart(cloneArticleId, part.PartId, part.Content, part.ContentType, guid);
            }
        }

        private void CopyDocumentProfileStructure(int sourceDocumentProfileId, int cloneDocumentProfileId, Guid guid)
        {
            var sourceParts = partManager.GetByProfileId(sourceDocumentProfileId);

            // A profile without parts needs no SaveParts call.
            if (sourceParts.Count == 0)
            {
                return;
            }

            partManager.SaveParts(cloneDocumentProfileId, ToSaveItems(sourceParts), guid);
        }

        /// <summary>
        /// A profile part as its own save item - the export round trip's shape too, where the
        /// snippet is a connection: ArticleId travels as SnippetArticleId, and the save resolves
        /// that reference through its portable-resolution rule. The one place a profile part
        /// is rebuilt element by element, so no caller can drop a wiring field a new part carries.
        /// </summary>
        public static List<DocumentProfilePartSaveItem> ToSaveItems(List<DocumentProfilePart> sourceParts)
        {
            ArgumentNullException.ThrowIfNull(sourceParts);

            // Part ids are not copied, so the items describe the same structure for the target
            // profile without pointing at the source's part rows.
            return sourceParts.Select(part => new DocumentProfilePartSaveItem
            {
                Kind = part.Kind,
                SectionKey = part.SectionKey,
                Name = part.Name,
                SnippetArticleId = part.SnippetArticleId,
                SortOrder = part.SortOrder,
                IsMasterContentPart = part.IsMasterContentPart,
                IsRequired = part.IsRequired
            }).ToList();
        }

        public static Article CreateDuplicate(Article source, string title)
            => CreateDuplicate(source, title, null);

        public static Article CreateDuplicate(Article source, string title, ArticleDocumentType? targetDocumentType)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentException.ThrowIfNullOrWhiteSpace(title);

            if (!IsDuplicateTargetSupported(source.DocumentType, targetDocumentType))
            {
                throw new ArgumentException($"A {source.DocumentType} cannot be copied as a {targetDocumentType}.", nameof(targetDocumentType));
            }

            // Slug from the title first, then the source's slug, then 'article', so the proposed
            // slug is never empty; uniqueness is left to the caller.
            var requestedSlug = ArticleSlugHelper.Normalize(title);
            if (string.IsNullOrWhiteSpace(requestedSlug))
            {
                requestedSlug = ArticleSlugHelper.Normalize(source.Slug);
            }

            var resolvedDocumentType = targetDocumentType ?? source.DocumentType;
            // Only a change to Template from another kind strips the links; copying a Template as
            // a Template keeps them.
            var convertingArticleToTemplate = resolvedDocumentType == ArticleDocumentType.Template && source.DocumentType != ArticleDocumentType.Template;

            // Generation and source-template fields are cleared and ClonedFromArticleId points at
            // the source, so the copy carries no generation origin but records where it came from.
            return new Article
            {
                Title = title,
                Slug = string.IsNullOrWhiteSpace(requestedSlug) ? "article" : requestedSlug,
                Content = source.Content,
                ContentType = source.ContentType,
                DocumentType = resolvedDocumentType,
                ClonedFromArticleId = source.ArticleId,
                SourceTemplateId = null,
                GenerationSource = null,
                GenerationKey = null,
                GenerationDefinition = null,
                DocumentProfileId = source.DocumentProfileId,
                StartDate = source.StartDate,
                EndDate = source.EndDate,
                IsActive = source.IsActive,
                IsDeleted = false,
                Tags = CloneArticleTags(source.Tags),
                Resources = convertingArticleToTemplate ? [] : CloneResources(source.Resources),
                Applications = convertingArticleToTemplate ? [] : CloneApplications(source.Applications),
                Categories = convertingArticleToTemplate ? [] : CloneCategories(source.Categories),
                // New-model links (story 109/110) follow the same rule as the legacy books: a
                // concrete clone carries its monitoring links along, a converting Article drops
                // them like the legacy books above (a template is slug-linked, never
                // connection-linked).
                Systems = CopyLinked(source.Systems, convertingArticleToTemplate),
                Services = CopyLinked(source.Services, convertingArticleToTemplate),
                Integrations = CopyLinked(source.Integrations, convertingArticleToTemplate),
                Contracts = CopyLinked(source.Contracts, convertingArticleToTemplate),
                // MessageType / Endpoint / Domain links (step 133): a concrete
                // clone carries repository connections along like the links above, a converting
                // Article drops them (templates are slug-linked).
                MessageTypes = CopyLinked(source.MessageTypes, convertingArticleToTemplate),
                EndPoints = CopyLinked(source.EndPoints, convertingArticleToTemplate),
                Domains = CopyLinked(source.Domains, convertingArticleToTemplate),
                CustomMetaDatas = CloneCustomMetaDatas(source.CustomMetaDatas),
            };
        }

        /// <summary>
        /// A concrete clone carries its new-model monitoring links (snippet codes like system:42)
        /// exactly like the legacy books; a converting Article gets none (templates reference by
        /// the same codes, story 109).
        /// </summary>
        private static List<T> CopyLinked<T>(List<T> linked, bool becomesTemplate)
            => becomesTemplate || linked == null ? [] : [.. linked];

        /// <summary>
        /// Per-candidate rule: the normalized base slug (or "article" when nothing is left); a clash
        /// answers with a counted step below the base, truncated so the 256 ceiling holds with the
        /// step appended.
        /// </summary>
        private string BuildUniqueSlug(string baseSlug, IReadOnlySet<string> reservedSlugs)
        {
            var normalized = ArticleSlugHelper.Normalize(baseSlug);

            if (string.IsNullOrWhiteSpace(normalized))
            {
                normalized = "article";
            }

            // The first candidate is the base alone, itself capped at 256 characters.
            var candidate = FitSlug(normalized, string.Empty);
            int step = 2;

            // A slug is taken when it is reserved or held in the database; the reserved check
            // comes first, so a reserved slug costs no query. Example: 'payments' stored and
            // 'payments-2' reserved give 'payments-3'.
            while (reservedSlugs.Contains(candidate) || !IsSlugAvailable(candidate))
            {
                candidate = FitSlug(normalized, $"-{step}");
                step++;
            }

            return candidate;
        }

        /// <summary>
        /// The base slug capped so the 256 slug ceiling holds with the suffix
        /// appended, so every "-2", "-3" ... step stays within the row limit.
        /// </summary>
        private static string FitSlug(string normalizedBase, string suffix)
        {
            // Example: a 300-character base with suffix '-12' keeps 253 characters, trims trailing
            // hyphens so no double hyphen forms, and appends '-12'; a base that trims to nothing
            // becomes 'article'.
            var maxBaseLength = MaxTitleAndSlugLength - suffix.Length;
            if (normalizedBase.Length <= maxBaseLength)
            {
                return normalizedBase + suffix;
            }

            var truncated = normalizedBase.Substring(0, maxBaseLength).TrimEnd('-');
            return (truncated.Length == 0 ? "article" : truncated) + suffix;
        }

        public static List<Tag> CloneArticleTags(IEnumerable<Tag> tags)
        {
            // Tags keep their ids, so the copy carries the same tags rather than new ones; a null
            // input gives an empty list.
            return tags?.Select(tag => new Tag
            {
                TagId = tag.TagId,
                Name = tag.Name,
                IsActive = tag.IsActive,
                IsDeleted = tag.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Resource> CloneResources(IEnumerable<Resource> resources)
        {
            // Resources, applications and categories keep their ids, so the copy links to the same
            // entities; only display fields travel along.
            return resources?.Select(resource => new Resource
            {
                ResourceId = resource.ResourceId,
                Name = resource.Name,
                Description = resource.Description,
                IsActive = resource.IsActive,
                IsDeleted = resource.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Application> CloneApplications(IEnumerable<Application> applications)
        {
            return applications?.Select(application => new Application
            {
                ApplicationId = application.ApplicationId,
                Name = application.Name,
                Description = application.Description,
                IsDeleted = application.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Category> CloneCategories(IEnumerable<Category> categories)
        {
            return categories?.Select(category => new Category
            {
                CategoryId = category.CategoryId,
                Name = category.Name,
                Description = category.Description,
                IsDeleted = category.IsDeleted,
            }).ToList() ?? [];
        }

        public static List<CustomMetaData> CloneCustomMetaDatas(IEnumerable<CustomMetaData> customMetaDatas)
        {
            // A null input yields an empty list here and in each nested value list, so a cloned
            // metadata never holds a null collection.
            return customMetaDatas?.Select(CloneCustomMetaData).ToList() ?? [];
        }

        private static CustomMetaData CloneCustomMetaData(CustomMetaData customMetaData)
        {
            return new CustomMetaData
            {
                CustomMetaDataId = customMetaData.CustomMetaDataId,
                Name = customMetaData.Name,
                Description = customMetaData.Description,
                WebSite = customMetaData.WebSite,
                RepositoryTypes = customMetaData.RepositoryTypes,
                RepositoryTypesRequired = customMetaData.RepositoryTypesRequired,
                DataType = customMetaData.DataType,
                IsActive = customMetaData.IsActive,
                IsDeleted = customMetaData.IsDeleted,
                CustomValues = CloneCustomValues(customMetaData),
            };
        }

        private static List<CustomValue> CloneCustomValues(CustomMetaData customMetaData)
        {
            return customMetaData.CustomValues?.Select(customValue => CloneCustomValue(customMetaData, customValue)).ToList() ?? [];
        }

        private static CustomValue CloneCustomValue(CustomMetaData customMetaData, CustomValue customValue)
        {
            // The file bytes are copied into a new array, so changing the clone's file leaves the
            // source's bytes untouched.
            var cloned = new CustomValue
            {
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
                FileBase64 = customValue.FileBase64,
                File = customValue.File?.ToArray(),
                ContentType = customValue.ContentType,
                FileChanged = customValue.FileChanged,
                IsActive = customValue.IsActive,
                IsDeleted = customValue.IsDeleted,
                ValueType = customValue.ValueType,
                Size = customValue.Size,
            };

            // Select-type values keep their CustomValueId, since they name an option of the
            // metadata; every other value is left with the default id.
            if (ShouldReuseCustomValueId(customMetaData))
            {
                cloned.CustomValueId = customValue.CustomValueId;
            }

            return cloned;
        }

        private static bool ShouldReuseCustomValueId(CustomMetaData customMetaData)
            => customMetaData.DataType == CustomMetaDataType.SingleSelect
                || customMetaData.DataType == CustomMetaDataType.MultiSelect
                || customMetaData.DataType == CustomMetaDataType.DynamicEnumeration;
    }
}
