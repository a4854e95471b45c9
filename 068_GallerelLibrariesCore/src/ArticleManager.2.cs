namespace Gallerel.Libraries.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Transactions;
    using Gallerel.Libraries.Core.Interfaces;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Types;

    using DAL.Config;

    /// <summary>
    /// Manages the business logic for Article entities, including CRUD operations, relationships with resources/applications/categories, and metadata handling.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Responsibilities:</b> Coordinates DAL operations with business rules - validates title uniqueness using
    /// <c>IsTitleAvailable()</c>, manages article-resource/application/category relationships via
    /// <c>ArticleRelationsManager</c>, handles custom metadata compression/decompression, and ensures proper
    /// soft-delete behavior.
    /// </para>
    /// <para>
    /// <b>Relationship handling:</b> Retrieves related resources, applications, and categories through dedicated
    /// context classes. Initializes empty collections when no relations exist to simplify UI binding and prevent null
    /// reference errors.
    /// </para>
    /// <para>
    /// <b>Custom metadata:</b> Automatically decompresses binary data for HTML upload values when retrieving articles,
    /// ensuring consumers (like Manager/Web.Api layer) receive ready-to-use metadata without additional processing.
    /// </para>
    /// <para>
    /// <b>Soft delete pattern:</b> Article deletion sets <c>IsDeleted=true</c>, <c>IsActive=false</c> rather than
    /// physical removal, preserving referential integrity with endpoints and audit history.
    /// </para>
    /// <para>
    /// <b>Comparison with other managers:</b> Similar to ResourceManager, ApplicationManager, and CategoryManager in
    /// structure, but handles additional complexity like CustomMetaData relationships and ArticleTag associations.
    /// </para>
    /// <para>
    /// Thread safety: Instances created per-request via dependency injection. Not designed for concurrent access.
    /// </para>
    /// </remarks>
    public class ArticleManager : BaseManager
    {
        private readonly Articles articleContext;
        private readonly Resources resourceContext;
        private readonly Applications applicationContext;
        private readonly Categories categoryContext;
        private readonly CustomMetaDatas customMetaDataContext;
        private readonly ArticleRelationsManager relationsManager;
        private readonly DocumentProfileCompositeManager compositeManager;
        private readonly DocumentProfilePartManager partManager;
        private readonly Lazy<ArticleRevisionManager> revisionManager;

        /// <summary>
        /// Cache key for the set of all active articles.
        /// </summary>
        private const string cacheKey_AllActive = "Articles_GetAllActive";

        /// <summary>
        /// Maximum length of both an article title and its slug (the <c>Title</c> / <c>Slug</c> columns are
        /// <c>NVARCHAR(256)</c>).
        /// </summary>
        private const int MaxTitleAndSlugLength = 256;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleManager"/> class.
        /// </summary>
        /// <param name="databaseConnectionString">The database connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public ArticleManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
        {
            this.articleContext = new Articles(databaseConnectionString, currentUser);
            this.resourceContext = new Resources(databaseConnectionString, currentUser);
            this.applicationContext = new Applications(databaseConnectionString, currentUser);
            this.categoryContext = new Categories(databaseConnectionString, currentUser);
            this.customMetaDataContext = new CustomMetaDatas(databaseConnectionString, currentUser);
            this.relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
            this.compositeManager = new DocumentProfileCompositeManager(databaseConnectionString, currentUser);
            this.partManager = new DocumentProfilePartManager(databaseConnectionString, currentUser);
            // Lazy, so the revision manager is built only on the first real capture. It shares
            // this manager's composite manager.
            this.revisionManager = new Lazy<ArticleRevisionManager>(
                () => new ArticleRevisionManager(databaseConnectionString, currentUser, this.compositeManager));
        }

        /// <summary>
        /// Kind-NEUTRAL save (one of three) - ALWAYS assigns NO custom values (<c>customValueIds = null</c>):
        /// it neither touches a stored article's custom-value rows NOR stamps custom values for a NEW
        /// article. A New Custom Metadata dialog save that carries create-time assignments MUST call
        /// the three-arg overload instead.
        /// </summary>
        public Article Save(Article article, Guid correlationId)
        {
            if (article == null)
            {
                throw new ArgumentNullException("article must be set");
            }

            // The stored row, not the client's copy, supplies both the shipped state and the
            // profile pin. This makes the dangling-part guard compare the stored profile with the
            // incoming one.
            var stored = article.ArticleId.HasValue ? this.GetById(article.ArticleId.Value) : null;
            if (stored != null)
            {
                ShippedDocumentException.ThrowIfShipped(stored, "edit");
                return this.SaveGuarded(article, stored.DocumentProfileId, customValueIds: null, correlationId);
            }

            // Only reached for a new article, or for an id whose row no longer exists. There is no
            // prior state to capture and no parts can dangle, so this path skips the guard and the
            // revision. Custom values are not stamped.
            var guid = GetGuid(correlationId);
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                var saved = this.SaveWithinScope(article, guid);
                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// Kind-SPECIFIC convenience overload for template adoption: the CLIENT pins the
        /// stored profile the document's parts were AUTHORED against, so a profile change cannot
        /// silently vanish the removed profile's parts. <c>storedDocumentProfileId</c> is the article's
        /// CURRENT stored <c>DocumentProfileId</c> (<c>null</c> for a profile-less document). An article
        /// without an <c>ArticleId</c> is refused. Custom values are left untouched (the overload's contract).
        /// </summary>
        /// <remarks>
        /// Behaviour is identical to
        /// <see cref="SaveWithAssignments(Article, int?, IReadOnlyList{int}, Guid)"/> with
        /// <c>customValueIds = null</c>.
        /// </remarks>
        public Article Save(Article article, int? storedDocumentProfileId, Guid correlationId)
        {
            return this.SaveWithAssignments(article, storedDocumentProfileId, customValueIds: null, correlationId);
        }

        /// <summary>
        /// THIRD save path - create OR edit in the New Custom Metadata dialog, ONE transaction.
        /// <paramref name="customValueIds"/> SEMANTICS (absent vs. present - load-bearing):
        /// <list type="bullet">
        /// <item><description><b>absent</b> (<c>null</c>) - custom values are NOT touched.</description></item>
        /// <item><description><b>present</b> (incl. empty) - the replace call IS made with
        /// <c>CustomMetaDataAssignmentList</c>'s rules (dedupe; empty clears). For a NEW article this
        /// is its FIRST stamp of custom values - the article is created already carrying them.</description></item>
        /// </list>
        ///
        /// INVARIANT: shipped-document enforcement is never skipped - the existing document is always
        /// read back from the DB (client-supplied flags are not trusted).
        /// </summary>
        public Article SaveWithAssignments(Article article, IReadOnlyList<int>? customValueIds, Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(article);

            if (article.ArticleId.HasValue)
            {
                ShippedDocumentException.ThrowIfShipped(this.GetById(article.ArticleId.Value), "edit");
            }

            var guid = GetGuid(correlationId);
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // An edit through this overload is shipped-checked and revision-captured, but no
                // pinned profile is passed and no dangling-part check runs.
                var saved = this.SaveWithAssignmentsWithinScope(article, customValueIds, guid);
                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// Convenience for template adoption, which pins a stored article's CHOSEN profile
        /// (<paramref name="storedDocumentProfileId"/> = the article's CURRENT stored
        /// <c>DocumentProfileId</c>, null for a profile-less document): the pin lets the
        /// dangling guard distinguish "cleared" from "replaced". <paramref name="customValueIds"/> follows the
        /// tri-state contract (empty = clear; null = untouched). The article must carry an <c>ArticleId</c>.
        /// </summary>
        public Article SaveWithAssignments(
            Article article,
            int? storedDocumentProfileId,
            IReadOnlyList<int>? customValueIds,
            Guid correlationId)
        {
            // A null article also lands in the ArgumentException below, because the
            // null-conditional yields no ArticleId.
            var storedArticleId = article?.ArticleId;
            if (!storedArticleId.HasValue)
            {
                throw new ArgumentException("article must carry an ArticleId", nameof(article));
            }

            // The shipped check reads the store before SaveGuarded opens its scope.
            ShippedDocumentException.ThrowIfShipped(this.GetById(storedArticleId.Value), "edit");

            return this.SaveGuarded(article, storedDocumentProfileId, customValueIds, correlationId);
        }

        /// <summary>
        /// The dangling-part guard plus the save, in ONE transaction: the span between them cannot
        /// be interleaved by a third save, so choosing "different type" while another editor's save
        /// re-populates those parts cannot strand them unnoticed.
        /// </summary>
        private Article SaveGuarded(
            Article article,
            int? storedDocumentProfileId,
            IReadOnlyList<int>? customValueIds,
            Guid correlationId)
        {
            var guid = GetGuid(correlationId);
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // The guard runs inside the same scope and before both the revision capture and
                // the update. If it throws, the scope is never completed, so no revision row,
                // article row or custom-value change is written.
                this.compositeManager.EnsureNoDanglingContentParts(
                    article.ArticleId!.Value,
                    storedDocumentProfileId,
                    article.DocumentProfileId,
                    guid);

                var saved = this.SaveWithAssignmentsWithinScope(article, customValueIds, guid);
                scope.Complete();
                return saved;
            }
        }

        /// <summary>
        /// The save work itself, for callers that already hold a transaction scope.
        /// The caller opens and completes the scope exactly once; this method touches no scope.
        ///
        /// Every edit of a stored article first writes one revision of the PRIOR state.
        /// </summary>
        private Article SaveWithAssignmentsWithinScope(Article article, IReadOnlyList<int>? customValueIds, Guid guid)
        {
            // This must come before SaveWithinScope. The capture reads the stored row back from
            // the store, and once the UPDATE has run, the prior state it records is gone.
            this.CaptureRevisionBeforeUpdate(article, guid);

            var saved = this.SaveWithinScope(article, guid);

            // null skips the replace call entirely. An empty list still reaches it and clears
            // every assignment. The ArticleId check means an insert that returns no id stamps
            // nothing.
            if (customValueIds != null && saved?.ArticleId != null)
            {
                this.customMetaDataContext.WithoutTransaction_ReplaceCustomValueAssignmentsForArticle(
                    saved.ArticleId.Value,
                    customValueIds,
                    guid);
            }

            return saved!;
        }

        /// <summary>
        /// One revision of the article's STORED state, written before <see cref="SaveWithinScope"/>
        /// UPDATEs the row, so the edited metadata is not gone with no way back. A save
        /// changing nothing visible records nothing.
        /// </summary>
        /// <remarks>
        /// New-article saves never capture (the method returns early when <c>ArticleId</c> is not set),
        /// and neither do child rows (only stored rows without a <c>ParentId</c> are captured).
        /// </remarks>
        private void CaptureRevisionBeforeUpdate(Article article, Guid guid)
        {
            if (article.ArticleId is not { } articleId)
            {
                return;
            }

            // Reads the raw row through the context rather than GetById, so the captured custom
            // metadata is not decompressed. A missing row gives null, which fails the pattern
            // below and returns without capturing.
            Article stored = this.articleContext.SelectById(articleId)!;
            // Child rows (any ParentId) and saves that HasContentChange reports as unchanged both
            // return here, so repeated identical saves add no revisions.
            if (stored is not { ParentId: null } || !ArticleRevisionManager.HasContentChange(stored, article))
            {
                return;
            }

            // The reason depends only on whether the profile id changes. null to null counts as
            // MetadataUpdate; null to 5, or 5 to null, counts as ProfileChange.
            var operation = stored.DocumentProfileId == article.DocumentProfileId
                ? ArticleRevisionReason.MetadataUpdate
                : ArticleRevisionReason.ProfileChange;

            this.revisionManager.Value.Capture(stored, operation, guid);
        }

        /// <summary>
        /// Gets an article with all related metadata populated (resources, applications, categories).
        /// This is the "full" version of article retrieval for detail views and editing scenarios.
        /// </summary>
        /// <param name="articleId">The unique identifier of the article to retrieve.</param>
        /// <returns>
        /// An Article entity with all relationship collections populated (Resources, Applications, Categories), or an
        /// Article with empty collections if specific relationships don't exist. Returns null if article is not found.
        /// </returns>
        /// <remarks>
        /// This method eagerly loads all relationships, which is useful for operations like:
        /// <para>
        /// • Article editing and detail views (ArticleController.GetById)
        /// </para>
        /// <para>
        /// • Bulk operations and exports requiring full data
        /// </para>
        /// <para>
        /// • API responses that need to display all article metadata
        /// </para>
        /// All related collections are initialized to empty lists if no data exists, preventing null reference
        /// exceptions in UI layers. CustomMetaDatas are cleared on the returned article.
        /// </remarks>
        public Article? GetByIdWithLinks(int articleId)
        {
            Article? article = this.GetById(articleId);

            // A missing article, or one without an id, is returned without any relation lookups.
            if (article?.ArticleId == null)
            {
                return article;
            }

            // The contexts may return null, and the empty lists keep the collections non-null for
            // callers.
            article.Resources = this.resourceContext.SelectAllByArticleId(articleId) ?? [];
            article.Applications = this.applicationContext.SelectAllByArticleId(articleId) ?? [];
            article.Categories = this.categoryContext.SelectAllByArticleId(articleId) ?? [];
            // Tags come from GetById; only a null collection is replaced.
            article.ArticleTags ??= [];

            // Custom metadata is intentionally NOT loaded here. Nothing edits an article's values
            // through this aggregate (HTML upload payloads carry only CustomValueId), so decoding,
            // decompressing and base64-encoding every attachment on each read only produced a heavy
            // JSON payload for the UI to ignore. Consumers that need the values use the base GetById.
            article.CustomMetaDatas = null;

            return article;
        }

        /// <summary>
        /// Generates a unique slug for an article from its title.
        /// </summary>
        /// <param name="baseSlug">The slug candidate (already restricted to letters, digits and hyphens).</param>
        /// <returns>A slug with no collision against the live slug set.</returns>
        public string NewUniqueSlug(string baseSlug)
        {
            return this.NewUniqueSlug(baseSlug, EmptySlugSet);
        }

        /// <summary>
        /// Generates a unique slug for an article from its title, also avoiding every slug already written by
        /// the current import operation.
        /// </summary>
        /// <param name="baseSlug">The slug candidate (already restricted to letters, digits and hyphens).</param>
        /// <param name="reservedSlugs">
        /// Slugs already written by the current import operation. They count as taken even though the live
        /// store does not know them.
        /// </param>
        /// <returns>A slug with no collision against the live slug set and the reserved set.</returns>
        public string NewUniqueSlug(string baseSlug, IReadOnlySet<string> reservedSlugs)
        {
            ArgumentNullException.ThrowIfNull(reservedSlugs);
            return this.BuildUniqueSlug(baseSlug, reservedSlugs);
        }

        /// <summary>
        /// Resolves the slug for a title for storing a NEW article.
        /// A requested slug that is not already taken must survive verbatim, so a referenced slug is never
        /// renamed by the import; when no slug is requested, one is derived from the title.
        /// </summary>
        /// <param name="requestedSlug">
        /// The slug the incoming article asks for; <c>null</c>, empty or whitespace when it derives one from
        /// its title.
        /// </param>
        /// <param name="title">The title of the article being stored.</param>
        /// <returns>The slug to store the article under.</returns>
        /// <exception cref="ArgumentException">A requested slug is already taken or has no sluggable character.</exception>
        public string ResolveNewSlug(string? requestedSlug, string? title)
        {
            if (string.IsNullOrWhiteSpace(requestedSlug))
            {
                // A blank request derives a free slug from the title. A requested slug is never
                // renumbered; it is either used exactly as normalized or refused.
                return this.NewUniqueSlug(title);
            }

            var slug = ArticleSlugHelper.Normalize(requestedSlug);
            if (string.IsNullOrEmpty(slug))
            {
                throw new ArgumentException("Slug must contain at least one letter or digit.");
            }

            // Availability is checked against every stored slug, whatever the kind.
            if (!this.IsSlugAvailable(slug))
            {
                throw new ArgumentException($"Slug '{slug}' is already in use.");
            }

            return slug;
        }

        /// <summary>
        /// Resolves which stored document an incoming article is an edit of.
        /// </summary>
        public ArticleImportResolution ResolveImportTarget(Article incoming)
        {
            return this.ResolveImportTarget(incoming, EmptyIdSet);
        }

        /// <summary>
        /// Resolves which stored document an incoming article is an edit of, refusing a target that this
        /// import operation itself already wrote: two parcels cannot be imported into one document.
        /// </summary>
        public ArticleImportResolution ResolveImportTarget(Article incoming, IReadOnlySet<int> writtenByThisImport)
        {
            ArgumentNullException.ThrowIfNull(writtenByThisImport);

            var plain = this.ResolveImportTargetIgnoringThisImport(incoming);
            // Only a clean resolution with a destination is checked further. An existing refusal
            // is returned unchanged, and a create, where Destination is null, needs neither check.
            if (!plain.IsConflict && plain.Destination?.ArticleId is { } targetId)
            {
                // Checked before the profile preview. A target already written by an earlier
                // parcel is refused even when its parts would survive.
                if (writtenByThisImport.Contains(targetId))
                {
                    // The with-expression keeps Destination and RequestedSlug and adds only the
                    // refusal text.
                    return plain with
                    {
                        ConflictReason =
                            $"An earlier parcel of this import already wrote the {KindName(plain.Destination.DocumentType)} '{plain.Destination.Title}'"
                            + $" (slug '{plain.Destination.Slug}'), and this parcel resolves to the same document; two parcels cannot be imported into one document.",
                    };
                }

                // The resolved target must not lose content parts to the incoming profile.
                var composite = this.compositeManager.Preview(targetId, incoming.DocumentProfileId);
                if (composite?.DanglingParts.Count > 0)
                {
                    return plain with
                    {
                        ConflictReason = new DanglingContentPartsException(composite.DanglingParts).Message,
                    };
                }
            }

            return plain;
        }

        /// <summary>
        /// The resolution proper, on the live store exactly as it stands.
        /// </summary>
        private ArticleImportResolution ResolveImportTargetIgnoringThisImport(Article incoming)
        {
            ArgumentNullException.ThrowIfNull(incoming);

            // Normalized before any check, so every refusal below still reports the slug the
            // parcel asked for.
            var requestedSlug = ArticleSlugHelper.Normalize(incoming.Slug);

            // Must precede KindName, which would otherwise fall back to "document". The refusal
            // prints the raw byte value.
            if (!Enum.IsDefined(incoming.DocumentType))
            {
                return new(null, requestedSlug, $"Its DocumentType {(byte)incoming.DocumentType} is not a document kind.");
            }

            var kind = KindName(incoming.DocumentType);

            if (string.IsNullOrWhiteSpace(incoming.Title))
            {
                return new(null, requestedSlug, $"The {kind} has no title.");
            }
            // The raw title length is checked, so surrounding whitespace counts toward the 256
            // characters.
            if (incoming.Title.Length > MaxTitleAndSlugLength)
            {
                return new(null, requestedSlug, $"Its title is longer than {MaxTitleAndSlugLength} characters.");
            }

            // An explicit slug that normalizes to nothing is a refusal - a silent fallback to a title
            // match would write the document under a DIFFERENT slug than its own parcels reference.
            if (requestedSlug.Length == 0 && !string.IsNullOrWhiteSpace(incoming.Slug))
            {
                return new(null, requestedSlug, $"Its slug '{incoming.Slug.Trim()}' has no letter or digit.");
            }

            // A requested over-long slug is refused, NEVER shortened.
            if (requestedSlug.Length > MaxTitleAndSlugLength)
            {
                return new(null, requestedSlug, $"Its slug is longer than {MaxTitleAndSlugLength} characters.");
            }

            // A profile reference is CHECKED, never normalized away: it must name a live Document Profile.

            if (incoming.DocumentProfileId is { } referencedId)
            {
                var referenced = this.GetById(referencedId);
                // A missing id, a child row or any other kind is refused. A referenced profile's
                // soft-deleted state is not checked here.
                if (referenced is not { ParentId: null, DocumentType: ArticleDocumentType.DocumentProfile })
                {
                    return new(
                        null,
                        requestedSlug,
                        $"Its DocumentProfileId {referencedId} is not a Document Profile in this installation.");
                }
            }

            // Title matches are per kind. The holder check further down also counts soft-deleted
            // matches.
            var matches = this.articleContext.SelectAllByTitle(incoming.Title, incoming.DocumentType);

            if (requestedSlug.Length == 0)
            {
                // Without a slug the title is the only key. Zero matches means a create (null
                // destination), one match is that document, and two or more are ambiguous and
                // refused.
                if (matches.Count > 1)
                {
                    return new(
                        null,
                        requestedSlug,
                        $"It has no slug, and {matches.Count} stored documents of the kind {kind} carry its title, so it cannot be matched to one of them.");
                }

                return new(matches.FirstOrDefault(), requestedSlug, null);
            }

            // The slug lookup is not narrowed by kind, which is why a cross-kind hit is refused
            // next.
            var destination = this.GetBySlug(requestedSlug);

            // Refusal, never adoption: a colliding slug must not re-kind the existing document.
            if (destination is not null && destination.DocumentType != incoming.DocumentType)
            {
                return new(
                        null,
                        requestedSlug,
                        $"Its slug '{requestedSlug}' belongs to the {KindName(destination.DocumentType)} '{destination.Title}'; a slug is unique across kinds.");
            }

            // Any other holder of the title blocks the import, also one in the recycle bin.

            var conflict = matches.FirstOrDefault(holder => holder.ArticleId != destination?.ArticleId);
            if (conflict is not null)
            {
                var bin = conflict.IsDeleted ? " in the recycle bin" : string.Empty;
                return new(
                        destination,
                        requestedSlug,
                        $"Another {kind}{bin} (slug '{conflict.Slug}') already has this title; a title is unique per kind.");
            }

            return new(destination, requestedSlug, null);
        }

        /// <summary>
        /// Finds every target document that more than one parcel of an import operation resolves to.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<Article>> FindCompetingImportClaims(IReadOnlyList<Article> incomingArticles)
        {
            ArgumentNullException.ThrowIfNull(incomingArticles);

            // The "slug:", "title:" and "document:" prefixes keep the three claim kinds from
            // colliding with each other in one dictionary.
            var claimants = new Dictionary<string, List<Article>>(StringComparer.Ordinal);

            foreach (var incoming in incomingArticles.Where(article => article is not null))
            {
                foreach (var claim in ImportClaims(incoming))
                {
                    if (!claimants.TryGetValue(claim, out var holders))
                    {
                        holders = [];
                        claimants.Add(claim, holders);
                    }

                    holders.Add(incoming);
                }
            }

            // Only keys claimed by two or more parcels are returned. A parcel can sit in several
            // groups, so the same pair can appear once per shared key, for example once for the
            // slug and once for the document.
            return [.. claimants.Values
                .Where(target => target.Count > 1)
                .Select(IReadOnlyList<Article> (target) => target)];
        }

        private IEnumerable<string> ImportClaims(Article incoming)
        {
            var requestedSlug = ArticleSlugHelper.Normalize(incoming.Slug);
            // A parcel whose non-blank slug normalizes to empty yields neither a slug claim nor a
            // title claim, only a document claim if it resolves.
            if (requestedSlug.Length > 0)
            {
                yield return $"slug:{requestedSlug}";
            }

            // A slug-less parcel claims its title within its kind

            if (string.IsNullOrWhiteSpace(incoming.Slug) && !string.IsNullOrWhiteSpace(incoming.Title))
            {
                // Trailing whitespace and case are folded and the kind byte is part of the key.
                // For example, "Setup " and "SETUP" of the same kind collide, but an Article and a
                // Template titled "Setup" do not.
                yield return $"title:{(byte)incoming.DocumentType}:{incoming.Title.TrimEnd().ToUpperInvariant()}";
            }

            // A resolvable parcel claims the document it will write, so two parcels finding the same document are caught

            if (this.ResolveImportTarget(incoming).Destination?.ArticleId is { } resolvedId)
            {
                yield return $"document:{resolvedId}";
            }
        }

        /// <summary>
        /// Every slug a set of incoming articles claims for itself, for <c>NewUniqueSlug()</c> to avoid.
        /// </summary>
        public IReadOnlySet<string> CollectRequestedImportSlugs(IEnumerable<Article> incomingArticles)
        {
            ArgumentNullException.ThrowIfNull(incomingArticles);

            // Null entries and slugs that normalize to empty are skipped. The set compares
            // ignoring case.
            return incomingArticles
                .Select(article => ArticleSlugHelper.Normalize(article?.Slug))
                .Where(slug => slug.Length > 0)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the article a save request would store, for the import's dry-run comparison: the incoming
        /// fields onto the resolved target, carrying the incoming tags.
        /// </summary>
        public Article BuildImportComparisonCandidate(Article incoming, ArticleImportResolution resolution)
        {
            ArgumentNullException.ThrowIfNull(incoming);
            ArgumentNullException.ThrowIfNull(resolution);

            return new()
            {
                ArticleId = resolution.Destination?.ArticleId,
                Title = incoming.Title,
                Slug = this.EffectiveImportSlug(incoming, resolution, EmptySlugSet),
                Content = incoming.Content,
                ContentType = incoming.ContentType,
                DocumentType = incoming.DocumentType,
                DocumentProfileId = incoming.DocumentProfileId,
                StartDate = incoming.StartDate,
                EndDate = incoming.EndDate,
                ReviewDate = incoming.ReviewDate,
                IsDeleted = false,
                IsActive = true,
                ArticleTags = incoming.ArticleTags ?? [],
            };
        }

        /// <summary>
        /// Makes the import's decisions take effect on the article that will actually be saved: the
        /// target's own row - or a fresh one on CREATE - the resolved target's live row is updated, never a
        /// new one guessed from a slug only, and a new document receives the slug the decision reserved.
        /// </summary>
        public void ApplyImportResolution(Article incoming, ArticleImportResolution resolution, IReadOnlySet<string> reservedSlugs)
        {
            ArgumentNullException.ThrowIfNull(incoming);
            ArgumentNullException.ThrowIfNull(resolution);
            ArgumentNullException.ThrowIfNull(reservedSlugs);

            // A refusal must never be written, so this throws instead of saving a partial
            // decision.
            if (resolution.IsConflict)
            {
                throw new InvalidOperationException($"A refused import parcel cannot be applied: {resolution.ConflictReason}");
            }

            // Always overwritten from the resolution. A client-supplied ArticleId is discarded,
            // and a null destination turns the save into an insert.
            incoming.ArticleId = resolution.Destination?.ArticleId;
            incoming.Slug = this.EffectiveImportSlug(incoming, resolution, reservedSlugs);

            // An imported parcel is always stored live and active
            incoming.IsDeleted = false;
            incoming.IsActive = true;
        }

        private string EffectiveImportSlug(Article incoming, ArticleImportResolution resolution, IReadOnlySet<string> reservedSlugs)
        {
            // The precedence is a requested slug as given, then the target's stored slug, then a
            // new slug derived from the title. For example, an edit of "setup-guide" with no slug
            // keeps "setup-guide", while a new document titled "Setup Guide" may get
            // "setup-guide-2".
            if (resolution.RequestedSlug.Length > 0)
            {
                return resolution.RequestedSlug;
            }

            if (resolution.Destination is not null)
            {
                return resolution.Destination.Slug;
            }

            // An edit that drops its slug keeps the slug it has; only a new document derives one from
            // its title
            return this.NewUniqueSlug(incoming.Title, reservedSlugs);
        }

        /// <summary>
        /// Undefined values fall back to "document" instead of throwing.
        /// </summary>
        private static string KindName(ArticleDocumentType documentType) => documentType switch
        {
            ArticleDocumentType.Article => "Article",
            ArticleDocumentType.Snippet => "Snippet",
            ArticleDocumentType.Template => "Template",
            ArticleDocumentType.DocumentProfile => "Document Profile",
            _ => "document",
        };


        /// <summary>
        /// Creates a new Document Profile and, when supplied with parts, saves its structure in the
        /// SAME transaction - "Save profile" atomically stores the profile with its sections (a
        /// profile must never persist without its declared parts default sections).
        /// </summary>
        public Article CreateDocumentProfile(
            Article profile,
            List<DocumentProfilePartSaveItem>? items,
            Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(profile);

            // A profile with an id would be routed to Update by SaveWithinScope, so it is refused
            // as a create.
            if (profile.ArticleId.HasValue)
            {
                throw new ArgumentException("A new Document Profile must not carry an ArticleId.", nameof(profile));
            }

            if (profile.DocumentType != ArticleDocumentType.DocumentProfile)
            {
                throw new ArgumentException("The document must be a Document Profile.", nameof(profile));
            }

            var guid = GetGuid(correlationId);

            Article? savedProfile;
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                savedProfile = this.SaveWithinScope(profile, guid);

                // A null or empty list stores the profile without parts. A throw from SaveParts
                // leaves the scope uncompleted, so the profile row is rolled back too.
                if (items != null && items.Count > 0)
                {
                    if (savedProfile?.ArticleId != null)
                    {
                        this.partManager.SaveParts(savedProfile.ArticleId.Value, items, guid);
                    }
                }

                scope.Complete();
            }

            return savedProfile!;
        }

        /// <summary>
        /// Creates a new Article bound to a Document Profile and, when supplied with required content
        /// sections, assigns those section contents in the SAME transaction. A new Article must never
        /// persist without the content sections its Document Profile requires.
        /// </summary>
        public Article CreateFromProfile(
            Article article,
            List<DocumentProfileContentPartSave>? contentParts,
            Guid correlationId)
        {
            ArgumentNullException.ThrowIfNull(article);

            if (article.ArticleId.HasValue)
            {
                throw new ArgumentException("A new Article must not carry an ArticleId.", nameof(article));
            }

            // Only the presence of a profile id is checked here.
            if (!article.DocumentProfileId.HasValue)
            {
                throw new ArgumentException("The Article must reference a Document Profile.", nameof(article));
            }

            var guid = GetGuid(correlationId);

            Article? savedArticle;
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                savedArticle = this.SaveWithinScope(article, guid);

                // Content is assigned only when parts are supplied. A failure rolls back the new
                // article with it.
                if (contentParts != null && contentParts.Count > 0)
                {
                    if (savedArticle?.ArticleId != null)
                    {
                        this.compositeManager.SaveComposite(
                            savedArticle.ArticleId.Value,
                            new DocumentProfileCompositeSaveRequest { ContentParts = contentParts },
                            guid);
                    }
                }

                scope.Complete();
            }

            return savedArticle!;
        }

        private Article? SaveWithinScope(Article article, Guid guid)
        {
            // This compresses the caller's CustomMetaDatas objects in place before the write, so
            // the passed article is changed even if the transaction later rolls back.
            CustomValuesExtension.CompressUploadedAttachmentFiles(article.CustomMetaDatas);

            // ArticleId alone decides between UPDATE and INSERT. Callers that create must clear it
            // first, which the Create methods enforce by throwing.
            article = article.ArticleId.HasValue
                ? this.articleContext.Update(article, guid)!
                : this.articleContext.Insert(article, guid);

            // A snippet (new OR edited) can gain or lose a self ContentLink the moment its content changes; the
            // index is rebuilt from the content's own ContentLink occurrences, record-before-effect with the save.
            if (article?.ArticleId != null)
            {
                // Runs in the caller's scope, so the inclusion index commits or rolls back
                // together with the row it was built from.
                this.relationsManager.RefreshSnippetInclusions(article.ArticleId.Value, guid);
            }

            return article;
        }

        /// <summary>
        /// Gets the relations of an article.
        /// </summary>
        public List<ArticleRelation> GetRelations(int articleId)
        {
            return this.relationsManager.GetRelations(articleId);
        }

        /// <summary>
        /// Deletes an article by marking it as deleted (soft delete) and inactive.
        /// Does not physically remove the record from the database to preserve relationship integrity and audit history.
        /// </summary>
        /// <param name="Article">The article to delete. Uses ArticleId to identify the record.</param>
        /// <param name="correlationId">GUID for tracking changes in audit log.</param>
        /// <remarks>
        /// <b>TIP:</b> Called by <c>ArticleController.Delete()</c>. Sets IsDeleted=true, IsActive=false, then updates
        /// the record. Physical deletion could break referential integrity with article-resource/application/category
        /// relationships and endpoint references.
        /// </remarks>
        public void Delete(Article Article, Guid correlationId)
        {
            if (Article?.ArticleId is { } articleId)
            {
                ShippedDocumentException.ThrowIfShipped(this.GetById(articleId), "delete");
            }

            this.articleContext.Delete(Article, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores an article from the recycle bin: sets <c>IsDeleted = 0</c>. <c>ParentId</c> and
        /// <c>IsActive</c> are preserved - see <see cref="Articles.Restore"/>.
        /// </summary>
        /// <param name="Article">The article to restore. Must carry a valid ArticleId; ParentId is ignored.</param>
        /// <param name="correlationId">GUID for tracking changes in audit log.</param>
        public void Restore(Article Article, Guid correlationId)
        {
            this.articleContext.Restore(Article, GetGuid(correlationId));
        }

        /// <summary>
        /// Counts articles based on search/filter criteria. Used for pagination calculations.
        /// </summary>
        /// <param name="includeDeleted">True to include soft-deleted in count. Default excludes deleted.</param>
        /// <param name="filter">Search text. Searches title/descriptions using LIKE pattern.</param>
        /// <param name="articleTagId">List of tag IDs - counts articles tagged with ANY of these tags (OR logic).</param>
        /// <param name="customMetaDataFilters">Custom metadata filter expressions (AND logic across different metadata IDs).</param>
        /// <returns>Total count matching criteria. Used for calculating page count in UI.</returns>
        /// <remarks>
        /// <b>TIP:</b> Use same filter parameters as GetAll() to get accurate page count for pagination controls.
        /// </remarks>
        public virtual int Count(bool includeDeleted = false, string filter = "", List<int>? articleTagId = null, List<CustomMetaDataFilter>? customMetaDataFilters = null, ArticleDocumentType? documentType = ArticleDocumentType.Article, bool hideShipped = false, List<int>? articleIds = null)
        {
            return this.articleContext.CountAll(includeDeleted, filter, articleTagId, customMetaDataFilters, documentType, hideShipped, articleIds);
        }

        /// <summary>
        /// Gets all articles of the Article kind, soft-deleted ones included.
        /// </summary>
        public virtual List<Article> GetAll()
        {
            // Returns all pages of the Article kind, soft-deleted ones included. Other kinds are
            // excluded.
            return this.articleContext.SelectAll(true, -1, -1, "", "", null, null, ArticleDocumentType.Article, false, null);
        }

        /// <summary>
        /// Gets all articles, optionally including soft-deleted records. For hard-deleted items, use specialized
        /// recovery methods.
        /// </summary>
        /// <param name="includeDeleted">
        /// True to include soft-deleted articles (IsDeleted=True) in results. Default false returns
        /// only active records.
        /// </param>
        /// <param name="numberOfItems">
        /// Maximum records to return per page. Default -1 returns all. ALWAYS use pagination for large result sets.
        /// </param>
        /// <param name="page">
        /// 0-based page number (page 0 = first N records). Default -1 returns first page. Used with pagination.
        /// </param>
        /// <param name="filter">
        /// Search text to match against title, description, content, and categories (case-insensitive partial match).
        /// Empty string returns all records.
        /// </param>
        /// <param name="orderBy">
        /// Sort order: 'Title', 'Description', 'Content'. Empty string sorts by ArticleId (creation order).
        /// </param>
        /// <param name="articleTagIds">
        /// List of ArticleTag IDs to filter by. Returns articles tagged with ANY of these tags (OR logic within method).
        /// Empty list returns all articles regardless of tags.
        /// </param>
        /// <param name="customMetaDataFilters">
        /// Filter expressions on custom metadata. Multiple filters on same CustomMetaDataId are ORed; different IDs are
        /// ANDed.
        /// </param>
        /// <returns>
        /// List of articles matching criteria, ordered by specified field.
        /// </returns>
        /// <remarks>
        /// Soft delete model: deleted articles remain in database with IsDeleted=True but are excluded from results
        /// unless
        /// includeDeleted=True.
        /// </remarks>
        public virtual List<Article> GetAll(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "",
            List<int>? articleTagIds = null,
            List<CustomMetaDataFilter>? customMetaDataFilters = null,
            ArticleDocumentType? documentType = ArticleDocumentType.Article,
            bool hideShipped = false,
            List<int>? articleIds = null)
        {
            return this.articleContext.SelectAll(includeDeleted, numberOfItems, page, filter, orderBy, articleTagIds, customMetaDataFilters, documentType, hideShipped, articleIds);
        }

        /// <summary>
        /// Select one article based its ID.
        /// </summary>
        /// <param name="articleId">The ArticleID of the article you need to fetch.</param>
        /// <returns>A fully filled article object with decompressed custom metadata.</returns>
        public virtual Article? GetById(int articleId)
        {
            var article = this.articleContext.SelectById(articleId);
            if (article is null)
            {
                return null;
            }

            // Only this read decompresses custom metadata; the GetAll and lookup methods return
            // rows as stored.
            article.CustomMetaDatas = CustomMetaDataManager.DecompressCustomMetaDatas(article.CustomMetaDatas);
            return article;
        }

        /// <summary>
        /// Select all articles related to a resourceId.
        /// </summary>
        /// <param name="resourceId">resourceId.</param>
        /// <returns>List with articles.</returns>
        public List<Article> GetAllRelatedByResourceId(int resourceId)
        {
            return this.articleContext.SelectAllRelatedByResourceId(resourceId, true);
        }

        /// <summary>
        /// Select all active articles based in resourceId.
        /// </summary>
        /// <param name="resourceId">resourceId.</param>
        /// <returns>List with articles.</returns>
        public List<Article> GetAllActiveRelatedByResourceId(int resourceId)
        {
            return this.articleContext.SelectAllRelatedByResourceId(resourceId, false);
        }

        /// <summary>
        /// Batch version: every article carrying at least one of the given resources, in one query instead
        /// of one per resource.
        /// </summary>
        public List<Article> GetAllRelatedByResources(
            List<Resource> resources,
            bool includeArticleContent = true,
            bool includeTags = false,
            bool includeDeleted = false)
        {
            return this.articleContext.SelectAllRelatedByResources(resources, includeArticleContent, includeTags, includeDeleted);
        }

        /// <summary>
        /// Gets an article by title.
        /// </summary>
        /// <param name="title">The title of the article to retrieve.</param>
        /// <param name="documentType">Narrows the lookup to one kind; title uniqueness is per-kind.</param>
        /// <returns>A fully filled article object.</returns>
        public Article? GetByTitle(string title, ArticleDocumentType? documentType = null)
        {
            return this.articleContext.SelectByTitle(title, documentType);
        }

        /// <summary>
        /// Gets an article by slug.
        /// </summary>
        /// <param name="slug">The slug of article to search for.</param>
        /// <returns>A fully filled article object.</returns>
        public Article? GetBySlug(string slug)
        {
            return this.articleContext.SelectBySlug(slug);
        }

        /// <summary>
        /// Checks of title is available to create a new unique article of the given kind. Uniqueness is
        /// per-kind: a Template may share its source article's title.
        /// </summary>
        /// <param name="title">Article title.</param>
        /// <param name="documentType">Article type.</param>
        /// <returns>True if new article may be created, else false.</returns>
        public bool IsTitleAvailable(string title, ArticleDocumentType documentType)
        {
            return this.articleContext.SelectByTitle(title, documentType) is null;
        }

        /// <summary>
        /// Checks of slug is available to create a new unique article.
        /// </summary>
        /// <param name="slug">Article slug.</param>
        /// <returns>True if new article may be created, else false.</returns>
        public bool IsSlugAvailable(string slug)
        {
            return this.articleContext.SelectBySlug(slug) is null;
        }

        /// <summary>
        /// Duplicate a SELECTED article. The title is supplied by the caller. The slug is derived from that
        /// title and uniquified against ALL existing slugs, so a source and its copy can never collide.
        /// </summary>
        public Article Duplicate(
            int articleId,
            string title,
            Guid correlationId,
            ArticleDocumentType? targetDocumentType = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(title);

            var source = this.GetById(articleId);
            // Children and soft-deleted rows are reported as not found, the same as a missing id.
            if (source is null || source.ParentId.HasValue || source.IsDeleted)
            {
                throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
            }

            if (!IsDuplicateTargetSupported(source.DocumentType, targetDocumentType))
            {
                throw new ArgumentException($"A {source.DocumentType} cannot be copied as a {targetDocumentType}.", nameof(targetDocumentType));
            }

            // Availability is checked in the target kind. An Article copied as a Template may keep
            // its source's title.
            if (!this.IsTitleAvailable(title, targetDocumentType ?? source.DocumentType))
            {
                throw new ArgumentException("The article title is already in use.", nameof(title));
            }

            var article = CreateDuplicate(source, title, targetDocumentType);
            // CreateDuplicate's slug is only normalized. Uniqueness is applied here against the
            // store, before the transaction opens.
            article.Slug = this.NewUniqueSlug(article.Slug);

            var guid = GetGuid(correlationId);

            Article? savedArticle;
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                savedArticle = this.SaveWithinScope(article, guid);
                // Parts are copied from the source only when the clone keeps a profile.
                // CreateDuplicate copies the source's DocumentProfileId, so this follows the
                // source.
                if (article.DocumentProfileId.HasValue && savedArticle?.ArticleId is { } cloneArticleId)
                {
                    this.CopyContentParts(source, cloneArticleId, guid);
                }

                // A profile's own part definitions are copied in the same scope. A failure there
                // rolls back the cloned profile row too.
                if (source.DocumentType == ArticleDocumentType.DocumentProfile
                    && source.ArticleId is { } sourceDocumentProfileId
                    && savedArticle?.ArticleId is { } cloneDocumentProfileId)
                {
                    this.CopyDocumentProfileStructure(sourceDocumentProfileId, cloneDocumentProfileId, guid);
                }

                scope.Complete();
            }

            return savedArticle!;
        }

        /// <summary>
        /// Permanently deletes a recycle-bin article. The atomic procedure verifies the target under a write
        /// lock, proves there are no children or inbound bindings, then removes only the root row. Relation
        /// links are hard-cascaded. Failure is thrown with an explicit blocker list.
        /// </summary>
        public virtual void HardDelete(int articleId, Guid correlationId)
        {
            var article = this.GetById(articleId);
            if (article is null || article.ParentId.HasValue)
            {
                throw new ArgumentException($"Article with id {articleId} was not found.", nameof(articleId));
            }

            // Checked before the soft-delete test, so a shipped document is refused as shipped
            // even when it is live.
            ShippedDocumentException.ThrowIfShipped(article, "permanently delete");

            if (!article.IsDeleted)
            {
                throw new ArgumentException("Only a soft-deleted item can be permanently deleted.", nameof(articleId));
            }

            // The store returns the blockers instead of throwing. A non-empty list means nothing
            // was removed.
            var blockers = this.articleContext.HardDelete(articleId, GetGuid(correlationId));
            if (blockers.Count > 0)
            {
                throw new HardDeleteBlockedException(blockers);
            }
        }

        /// <summary>
        /// A null target means the same kind. The only cross-kind copy allowed is Article to
        /// Template, so Template to Article, or anything to Snippet, is refused.
        /// </summary>
        public static bool IsDuplicateTargetSupported(ArticleDocumentType sourceDocumentType, ArticleDocumentType? targetDocumentType)
        {
            return !targetDocumentType.HasValue
                || targetDocumentType.Value == sourceDocumentType
                || (sourceDocumentType == ArticleDocumentType.Article && targetDocumentType.Value == ArticleDocumentType.Template);
        }

        /// <summary>
        /// Returns the root's FILLED parts in the wire request shape (empty when the root carries no Document Profile).
        /// Template adoption and duplication must carry a source's decided parts over
        /// to the new Article -
        /// silently reverting them to their defaults is precisely the drift the propagation decision exists to kill.
        /// Shared by both clone paths so adoption and "Create a duplicate" cannot drift apart.
        /// </summary>
        public List<DocumentProfileContentPartSave> GetStoredContentParts(Article root)
        {
            ArgumentNullException.ThrowIfNull(root);
            // A root with no profile is never composed and yields an empty list.
            return ToStoredContentParts(root.DocumentProfileId.HasValue ? this.compositeManager.Compose(root) : null);
        }

        /// <summary>
        /// The decided parts of a composite in save-request shape: content sections with content,
        /// master content parts excluded.
        /// </summary>
        public static List<DocumentProfileContentPartSave> ToStoredContentParts(DocumentProfileComposite? composite)
        {
            if (composite?.Parts is null)
            {
                return [];
            }

            // Only content sections that carry content are kept. Master content parts and snippet
            // or other kinds are left out.
            return [.. composite.Parts
                .Where(part => part.Kind == DocumentProfilePartKind.ContentSection
                               && !part.IsMasterContentPart
                               && part.Content is not null)
                .Select(part => new DocumentProfileContentPartSave
                {
                    PartId = part.DocumentProfilePartId,
                    Content = part.Content!,
                    ContentType = part.ContentType,
                })];
        }

        private void CopyContentParts(Article source, int cloneArticleId, Guid guid)
        {
            foreach (var part in this.GetStoredContentParts(source))
            {
                // One upsert per part, inside the caller's scope. A failing part rolls back the
                // whole duplicate.
                this.articleContext.UpsertContentPart(cloneArticleId, part.PartId, part.Content, part.ContentType, guid);
            }
        }

        private void CopyDocumentProfileStructure(int sourceDocumentProfileId, int cloneDocumentProfileId, Guid guid)
        {
            var sourceParts = this.partManager.GetByProfileId(sourceDocumentProfileId);
            // A profile with no parts saves nothing, so the clone also has none.
            if (sourceParts.Count == 0)
            {
                return;
            }

            this.partManager.SaveParts(cloneDocumentProfileId, ToSaveItems(sourceParts), guid);
        }

        /// <summary>
        /// Converts stored source parts into the save-request shape used by UI and API.
        /// </summary>
        public static List<DocumentProfilePartSaveItem> ToSaveItems(List<DocumentProfilePart> sourceParts)
        {
            ArgumentNullException.ThrowIfNull(sourceParts);

            return [.. sourceParts.Select(part => new DocumentProfilePartSaveItem
            {
                Kind = part.Kind,
                SectionKey = part.SectionKey,
                Name = part.Name,
                SnippetArticleId = part.SnippetArticleId,
                SortOrder = part.SortOrder,
                IsMasterContentPart = part.IsMasterContentPart,
                IsRequired = part.IsRequired,
            })];
        }

        /// <summary>
        /// Same-kind duplicate with no store access.
        /// </summary>
        public static Article CreateDuplicate(Article source, string title)
        {
            return CreateDuplicate(source, title, null);
        }

        /// <summary>
        /// Static and store-free. It repeats the target check so direct callers are held to the
        /// same rule as Duplicate.
        /// </summary>
        public static Article CreateDuplicate(Article source, string title, ArticleDocumentType? targetDocumentType)
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentException.ThrowIfNullOrWhiteSpace(title);

            if (!IsDuplicateTargetSupported(source.DocumentType, targetDocumentType))
            {
                throw new ArgumentException($"A {source.DocumentType} cannot be copied as a {targetDocumentType}.", nameof(targetDocumentType));
            }

            // The slug falls back from the title, to the source's slug, to "article" when both
            // normalize to nothing.
            var slug = ArticleSlugHelper.Normalize(title);

            if (string.IsNullOrWhiteSpace(slug))
            {
                slug = ArticleSlugHelper.Normalize(source.Slug);
            }

            var resolvedDocumentType = targetDocumentType ?? source.DocumentType;
            // True only for an Article copied as a Template. Copying a Template to a Template
            // keeps its links.
            var markTemplate = source.DocumentType == ArticleDocumentType.Article && resolvedDocumentType == ArticleDocumentType.Template;

            return new()
            {
                Title = title,
                Slug = string.IsNullOrWhiteSpace(slug) ? "article" : slug,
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
                ReviewDate = source.ReviewDate,
                IsActive = source.IsActive,
                IsDeleted = false,
                ArticleTags = CloneArticleTags(source.ArticleTags),
                // A template made from an article carries no resource, application or category links
                Resources = markTemplate ? [] : CloneResources(source.Resources),
                Applications = markTemplate ? [] : CloneApplications(source.Applications),
                Categories = markTemplate ? [] : CloneCategories(source.Categories),
                CustomMetaDatas = CloneCustomMetaDatas(source.CustomMetaDatas),
            };
        }

        private string BuildUniqueSlug(string baseSlug, IReadOnlySet<string> reservedSlugs)
        {
            var normalizedSlug = ArticleSlugHelper.Normalize(baseSlug);

            if (string.IsNullOrWhiteSpace(normalizedSlug))
            {
                // A title with no letter or digit, a null title or an empty one derives from
                // "article".
                normalizedSlug = "article";
            }

            // A candidate is taken when the current import reserved it or the store already holds it;
            // numbered candidates are fitted to the column length.
            var slug = FitSlug(normalizedSlug, string.Empty);
            // Numbering starts at 2. If "setup" is taken, the candidates are "setup-2", then
            // "setup-3", and so on until one is free.
            var duplicateSuffix = 2;

            // Each iteration queries the store. The reserved set uses its own comparer, and
            // EmptySlugSet compares ignoring case.
            while (reservedSlugs.Contains(slug) || !this.IsSlugAvailable(slug))
            {
                slug = FitSlug(normalizedSlug, $"-{duplicateSuffix}");
                duplicateSuffix++;
            }

            return slug;
        }

        private static string FitSlug(string normalizedBase, string suffix)
        {
            // The suffix length comes off the 256-character budget. For example, a 256-character
            // base with "-2" is cut to 254 characters before the suffix is added.
            var maxBaseLength = MaxTitleAndSlugLength - suffix.Length;
            if (normalizedBase.Length <= maxBaseLength)
            {
                return normalizedBase + suffix;
            }

            // The trim avoids a double hyphen such as "abc--2" when the cut ends on a hyphen. That
            // can make the result shorter than 256. A base that trims to nothing becomes
            // "article".
            var shortenedBase = normalizedBase[..maxBaseLength].TrimEnd('-');
            return (shortenedBase.Length == 0 ? "article" : shortenedBase) + suffix;
        }

        /// <summary>
        /// Shared default for callers without reservations. It is exposed only as IReadOnlySet and
        /// never filled.
        /// </summary>
        private static readonly IReadOnlySet<string> EmptySlugSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly IReadOnlySet<int> EmptyIdSet = new HashSet<int>();

        public static List<ArticleTag> CloneArticleTags(IEnumerable<ArticleTag>? tags)
        {
            // Tag ids are kept, so the clone points at the same tag rows rather than new ones.
            return tags?.Select(tag => new ArticleTag
            {
                ArticleTagId = tag.ArticleTagId,
                Name = tag.Name,
                IsActive = tag.IsActive,
                IsDeleted = tag.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Resource> CloneResources(IEnumerable<Resource>? resources)
        {
            // Resource ids are kept, so the clone links to the same resources.
            return resources?.Select(resource => new Resource
            {
                ResourceId = resource.ResourceId,
                Name = resource.Name,
                Description = resource.Description,
                IsActive = resource.IsActive,
                IsDeleted = resource.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Application> CloneApplications(IEnumerable<Application>? applications)
        {
            return applications?.Select(application => new Application
            {
                ApplicationId = application.ApplicationId,
                Name = application.Name,
                Description = application.Description,
                IsDeleted = application.IsDeleted,
            }).ToList() ?? [];
        }

        private static List<Category> CloneCategories(IEnumerable<Category>? categories)
        {
            return categories?.Select(category => new Category
            {
                CategoryId = category.CategoryId,
                Name = category.Name,
                Description = category.Description,
                IsDeleted = category.IsDeleted,
            }).ToList() ?? [];
        }

        public static List<CustomMetaData> CloneCustomMetaDatas(IEnumerable<CustomMetaData>? customMetaDatas)
        {
            return customMetaDatas?.Select(CloneCustomMetaData).ToList() ?? [];
        }

        private static CustomMetaData CloneCustomMetaData(CustomMetaData customMetaData)
        {
            return new()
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
            var clonedValue = new CustomValue
            {
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
                File = customValue.File?.ToArray(),
                FileBase64 = customValue.FileBase64,
                ContentType = customValue.ContentType,
                IsActive = customValue.IsActive,
                IsDeleted = customValue.IsDeleted,
                ValueType = customValue.ValueType,
                Size = customValue.Size,
                FileChanged = customValue.FileChanged,
            };

            // Other data types get no id, so each cloned value is saved as a new row. Attachment,
            // HTML and Image values keep the source's CustomValueId.
            if (ShouldReuseCustomValueId(customMetaData))
            {
                clonedValue.CustomValueId = customValue.CustomValueId;
            }

            return clonedValue;
        }

        /// <summary>
        /// Attachment, HTML and Image values carry exactly ONE value row, so a clone keeps the value's
        /// id instead of forging a second live row.
        /// </summary>
        private static bool ShouldReuseCustomValueId(CustomMetaData customMetaData)
        {
            return customMetaData.DataType == CustomMetaDataType.Attachment
                || customMetaData.DataType == CustomMetaDataType.Html
                || customMetaData.DataType == CustomMetaDataType.Image;
        }
    }
}
