/*
 * Composes a root page and its section fragments into a sectioned view, and saves edits to that
 * page without losing section content. Every read and every save relies on PlaceFragments, which
 * matches the page's stored fragment children to a profile's parts. It matches by exact part id
 * first and then, optionally, by normalized part name; fragments of retired generated parts are
 * marked for deletion, and anything else left over is reported as dangling. Compose and Preview
 * only read, while SaveComposite does all of its writes inside one transaction in a fixed order:
 * validate, snapshot, switch profile, repoint, drop orphans, apply bodies, apply resolutions, then
 * re-check before committing and recomposing. The static helpers only reshape an already composed
 * tree or merge two bodies, and touch no storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using ArticleDAL = Gallerel.Libraries.DAL.Config.Articles;
using DocumentProfilePartsDAL = Gallerel.Libraries.DAL.Config.DocumentProfileParts;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Composes and saves Document Profile documents. A Document Profile is an ordinary
    /// page-shaped Article (DocumentType = DocumentProfile) with a Configurable part tree. Instances
    /// are ordinary Articles whose DocumentProfileId points at their Profile; their content is placed
    /// into the matching ContentPart fragments. Compose serves the Property Page; Save writes
    /// non-destructively — structure changes never delete content silently (dangling fragments must
    /// be resolved) — and a save captures a version-history row when the page changed.
    /// </summary>
    public class DocumentProfileCompositeManager : BaseManager
    {
        /// <summary>
        /// Reads and writes root Articles and their ContentPart fragment children; every write in
        /// this class passes the save's correlation guid.
        /// </summary>
        private readonly ArticleDAL articleContext;
        /// <summary>
        /// Looks up a profile's parts and, during placement, the stored Part behind each unmatched
        /// fragment, which supplies its retired name and kind.
        /// </summary>
        private readonly DocumentProfilePartsDAL partContext;
        /// <summary>
        /// Used only by SaveComposite, to rebuild snippet inclusions inside the save transaction.
        /// </summary>
        private readonly ArticleRelationsManager relationsManager;
        private readonly Lazy<ArticleRevisionManager> revisionManager; // lazy — ArticleRevisionManager composes back into this manager

        /// <summary>
        /// Represents an instance of a Manager.
        /// </summary>
        /// <param name="databaseConnectionString">Connectionstring to the Database.</param>
        /// <param name="currentUser">E-mail/name of current user.</param>
        public DocumentProfileCompositeManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            this.articleContext = new ArticleDAL(databaseConnectionString, currentUser);
            this.partContext = new DocumentProfilePartsDAL(databaseConnectionString, currentUser);
            this.relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
            // The revision manager receives this instance and is built on the first Value access,
            // which happens only inside SaveComposite, so read-only calls never create it.
            this.revisionManager = new Lazy<ArticleRevisionManager>(() => new ArticleRevisionManager(databaseConnectionString, currentUser, this));
        }

        /// <summary>
        /// Composes an Article root into a Document Profile document for the Property Page.
        /// </summary>
        /// <param name="articleId">Id of the root Article.</param>
        /// <returns>The composed document with its Parts in SortOrder order.</returns>
        public virtual DocumentProfileComposite Compose(int articleId)
        {
            // SelectById may return null; the overload below turns a missing Article into a null
            // result.
            var root = this.articleContext.SelectById(articleId);
            return this.Compose(root);
        }

        /// <summary>
        /// Composes an Article root into a Document Profile document for the Property Page.
        /// </summary>
        /// <param name="root">Root Article to compose.</param>
        /// <returns>The composed document with its Parts in SortOrder order.</returns>
        public DocumentProfileComposite Compose(Article root)
        {
            // Returns null for a missing Article, one without an id, or one with no Document
            // Profile. Placement uses exact Part ids only, so fragments not on a current Part show
            // up in DanglingParts. No ParentId check is made here, unlike Preview.
            return (root?.ArticleId == null || root.DocumentProfileId == null)
                ? null
                : this.ComposeUnder(root, root.DocumentProfileId, autoMatchByName: false);
        }

        /// <summary>
        /// Composes an Article against an arbitrary Profile WITHOUT persisting anything (Preview):
        /// placement is recomputed on the fly — exact ContentPart fragments stay "placed", the rest fall back
        /// to the stored name-matching rule — so switching the Profile in the form shows where the current
        /// content would land.
        /// </summary>
        /// <param name="articleId">Id of the root Article.</param>
        /// <param name="targetProfileId">Profile to preview against; null = no profile.</param>
        public virtual DocumentProfileComposite Preview(int articleId, int? targetProfileId)
        {
            var root = this.articleContext.SelectById(articleId);
            // Only root Articles are previewed. Name matching is on only when the target differs
            // from the stored profile: with stored 5 and target 8, fragments of profile 5 can land
            // on same-named Parts of 8, while target 5 shows exactly the stored placement. A null
            // target previews with no parts, so every non-generated fragment shows as dangling.
            return (root?.ArticleId == null || root.ParentId != null)
                ? null
                : this.ComposeUnder(root, targetProfileId, autoMatchByName: targetProfileId != root.DocumentProfileId);
        }

        /// <summary>
        /// Version-history restore guard: when the requested profile differs from the stored one, the profile is
        /// switched via the non-destructive SaveComposite; otherwise every stored ContentPart child is checked against
        /// the stored profile WITHOUT persisting anything, and dangling content is reported.
        /// </summary>
        /// <param name="articleId">Id of the root Article being restored.</param>
        /// <param name="storedProfileId">Profile the root had when the version was captured.</param>
        /// <param name="requestedProfileId">Profile the restore is about to set.</param>
        public void EnsureNoDanglingContentParts(int articleId, int? storedProfileId, int? requestedProfileId, Guid correlationId)
        {
            // A profile switch runs the full save, so fragments are re-pointed by name and
            // persisted. That save throws DanglingContentPartsException itself if anything is left
            // without a Part, and the whole switch then rolls back.
            if (requestedProfileId != storedProfileId)
            {
                this.SaveComposite(articleId, new DocumentProfileCompositeSaveRequest { ChangeDocumentProfile = true, DocumentProfileId = requestedProfileId }, correlationId);
                return;
            }

            // Same profile: this is a read-only, exact-id placement. Fragments of retired
            // generated Parts are only collected as orphans here and are neither deleted nor
            // reported.
            var parts = this.SelectParts(storedProfileId);
            var fragments = this.articleContext.SelectContentPartsByParent(articleId);
            var placement = this.PlaceFragments(fragments, parts, autoMatchByName: false);
            if (placement.Dangling.Count > 0)
            {
                throw new DanglingContentPartsException(placement.Dangling);
            }
        }

        /// <summary>
        /// Non-destructive composite save. Structure changes never delete silently: re-points match parts by
        /// exact Part id, then (when the profile changes) by normalized name; fragments with stored content
        /// left without a Part are surfaced as dangling and BLOCK the save (DanglingContentPartsException).
        /// </summary>
        public virtual DocumentProfileComposite SaveComposite(int articleId, DocumentProfileCompositeSaveRequest request, Guid correlationId)
        {
            // Plain saves tag history with ArticleRevisionReason.Save unless the profile changes.
            return this.SaveComposite(articleId, request, correlationId, ArticleRevisionReason.Save);
        }

        /// <summary>
        /// Saves a composite and tags the captured history snapshot with a specific reason.
        /// </summary>
        public virtual DocumentProfileComposite SaveComposite(int articleId, DocumentProfileCompositeSaveRequest request, Guid correlationId, ArticleRevisionReason saveReason)
        {
            // A null request behaves as an empty one: no profile change, no posted bodies and no
            // resolutions. The save then only deletes orphaned generated fragments, re-checks
            // placement, refreshes inclusions and captures history if something changed.
            request ??= new DocumentProfileCompositeSaveRequest();
            var guid = GetGuid(correlationId);
            // Declared outside the scope so the recompose after commit can use it.
            int? requestedProfileId;

            // Every write below joins one ambient transaction. Any exception before Complete,
            // including the final dangling check, rolls back the profile switch, repoints,
            // deletions and body edits together.
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                var article = this.articleContext.SelectById(articleId);
                // Only root Articles (ParentId null) are saved here; fragments are children of a
                // root.
                if (article?.ArticleId == null || article.ParentId != null)
                {
                    throw new ArgumentException("Article is not a root Article.");
                }
                // Runs before any write, so a refused page is left with nothing changed.
                ShippedDocumentException.ThrowIfShipped(article, "edit");

                // Requested profile: the given Document Profile, or none.
                requestedProfileId = request.ChangeDocumentProfile ? request.DocumentProfileId : article.DocumentProfileId;
                // A null profile is allowed and means a page without parts; a non-null id must
                // name an existing root Article of type DocumentProfile.
                if (requestedProfileId != null)
                {
                    var requested = this.articleContext.SelectById(requestedProfileId.Value);
                    if (requested == null || requested.DocumentType != ArticleDocumentType.DocumentProfile || requested.ParentId != null)
                    {
                        throw new ArgumentException("DocumentProfileId must reference a Document Profile.");
                    }
                }

                var requestedParts = this.SelectParts(requestedProfileId);
                // True for any switch, including to or from no profile. For example, stored 5 with
                // a requested null gives no parts, so every non-generated fragment must be
                // resolved or the save fails.
                var profileChanging = requestedProfileId != article.DocumentProfileId;

                // Snapshot taken before anything changes, so the history captures the full
                // PREVIOUS page; the profile switch is the reason for that captured row.
                var previousState = this.revisionManager.Value.Snapshot(article);
                if (profileChanging)
                {
                    this.articleContext.UpdateDocumentProfile(articleId, requestedProfileId, guid);
                }

                // First pass, with name matching only on a switch; its Dangling list is what the
                // request's resolutions are matched against.
                var placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(articleId), requestedParts, autoMatchByName: profileChanging);

                // Persists the name matches so that the later exact-id pass finds these fragments
                // on their new Parts.
                foreach (var (contentArticleId, partId) in placement.Repoints)
                {
                    this.articleContext.RepointContentPart(contentArticleId, partId, guid);
                }
                foreach (var orphanId in placement.Orphaned)
                {
                    // Fragments of retired generated Parts are deleted rather than blocking the
                    // save.
                    this.articleContext.DeleteContentPart(orphanId, guid);
                }

                // Written before the posted parts, so a posted master Content Part body, written
                // later by ApplyContentParts, replaces this one; the root keeps its stored
                // ContentType here.
                if (request.MainBodyContent != null)
                {
                    this.articleContext.UpdateContent(articleId, request.MainBodyContent, article.ContentType, guid);
                }

                // Generated bodies are checked against this first-pass placement, taken after
                // repoints.
                this.ApplyContentParts(articleId, requestedParts, placement, request.ContentParts, guid);
                // Resolutions run after the posted bodies, so a move merges into freshly written
                // target text.
                this.ApplyResolutions(articleId, requestedParts, placement.Dangling, request.Resolutions, guid);

                // Re-read: content moved/edited above may have grown the dangling set again.
                placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(articleId), requestedParts, autoMatchByName: false);
                // Exact-id pass only: persisted repoints now match by id, and any fragment still
                // without a Part, whether unresolved or newly stranded, blocks the save and rolls
                // it all back.
                if (placement.Dangling.Count > 0)
                {
                    throw new DanglingContentPartsException(placement.Dangling);
                }

                // Rebuild content inclusions from the FINAL stored page; commits with the page save.
                this.relationsManager.RefreshSnippetInclusions(articleId, guid);

                // Version history — captured from the fully resolved page so restore is faithful end to end,
                // in the caller's declared reason (plain Save, or a profile switch committed together with content).
                this.revisionManager.Value.CaptureIfChanged(previousState, profileChanging ? ArticleRevisionReason.ProfileChanged : saveReason, guid);

                // Reached only when nothing threw; leaving the scope without this call discards
                // every write above.
                scope.Complete();
            }

            // Re-compose after commit AND outside the scope.
            return this.ComposeUnder(this.articleContext.SelectById(articleId), requestedProfileId);
        }

        /// <summary>
        /// No profile yields an empty part list, which every caller treats as a page without
        /// sections.
        /// </summary>
        private List<DocumentProfilePart> SelectParts(int? profileId)
        {
            return profileId == null
                ? new List<DocumentProfilePart>()
                : this.partContext.SelectByProfileId(profileId.Value);
        }

        /// <summary>
        /// Builds the view with one placement pass, one read per distinct snippet id, then one
        /// composite part per profile part in the returned order, with dangling fragments exposed
        /// alongside. Reads only: orphans and repoints found here are never applied.
        /// </summary>
        private DocumentProfileComposite ComposeUnder(Article root, int? profileId, bool autoMatchByName = false)
        {
            var parts = this.SelectParts(profileId);
            var placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(root.ArticleId.Value), parts, autoMatchByName);

            var snippetsById = new Dictionary<int, Article>();
            // Unreadable snippets are skipped, so their parts compose with a SnippetArticleId but
            // with no content or title.
            foreach (var snippetId in parts.Where(p => p.Kind == DocumentProfilePartKind.Snippet && p.SnippetArticleId != null).Select(p => p.SnippetArticleId.Value).Distinct())
            {
                var snippet = this.articleContext.SelectById(snippetId);
                if (snippet != null)
                {
                    snippetsById[snippetId] = snippet;
                }
            }

            // DocumentProfileTitle is null when no profile is set or the profile Article cannot be
            // read.
            var composite = new DocumentProfileComposite
            {
                ArticleId = root.ArticleId.Value,
                DocumentProfileId = profileId,
                DocumentProfileTitle = profileId == null ? null : this.articleContext.SelectById(profileId.Value)?.Title,
                MainBodyContent = root.Content ?? string.Empty,
                DanglingParts = placement.Dangling,
            };

            foreach (var part in parts)
            {
                // IsRequired is honoured only on Content Parts; a required flag on a Snippet or
                // Generated part is dropped.
                var compositePart = new DocumentProfileCompositePart
                {
                    DocumentProfilePartId = part.DocumentProfilePartId.Value,
                    Kind = part.Kind,
                    SectionKey = part.SectionKey,
                    Name = part.Name,
                    SortOrder = part.SortOrder,
                    IsRequired = part.Kind == DocumentProfilePartKind.ContentPart && part.IsRequired,
                };

                if (part.Kind == DocumentProfilePartKind.Snippet)
                {
                    // References only — the Part shows the Snippet's current content.
                    ComposeSnippetPart(compositePart, part, snippetsById);
                }
                else if (part.Kind == DocumentProfilePartKind.Generated)
                {
                    // Produced under this Composite — never editable.
                    ComposeGeneratedPart(compositePart, part, placement.ByPartId);
                }
                else if (part.IsMasterContentPart)
                {
                    // The master flag is checked only after the Snippet and Generated kinds, so it
                    // takes effect for Content Parts; any remaining part composes from its
                    // fragment.
                    ComposeMasterContentPart(compositePart, root);
                }
                else
                {
                    ComposeContentPart(compositePart, part, placement.ByPartId);
                }

                composite.Parts.Add(compositePart);
            }

            return composite;
        }

        /// <summary>
        /// Applies an explicit hidden-Snippet list to a freshly composed tree: the Part's content is cleared
        /// but the PART PLACEMENT REMAINS, so hidden Parts keep their position. The stored page is untouched.
        /// </summary>
        public static void HideSnippets(DocumentProfileComposite composite, ICollection<int> hiddenSnippetIds)
        {
            // A missing part list or an empty hidden list leaves the tree exactly as composed.
            if (composite?.Parts == null || hiddenSnippetIds == null || hiddenSnippetIds.Count == 0)
            {
                return;
            }

            // SnippetArticleId is kept, so hidden parts are still counted by SnippetIdsOf.
            foreach (var part in composite.Parts.Where(p => p.Kind == DocumentProfilePartKind.Snippet && p.SnippetArticleId is int id && hiddenSnippetIds.Contains(id)))
            {
                // Only a Name copied from the Snippet's title, as ComposeSnippetPart does for
                // unnamed parts, is replaced. For example, SnippetTitle 'Intro' with Name 'Intro'
                // becomes 'Snippet', while Name 'Preface' stays.
                if (part.SnippetTitle != null && part.Name == part.SnippetTitle)
                {
                    part.Name = "Snippet"; // generic label once the Snippet's title is gone
                }
                part.Content = string.Empty;
                part.ContentType = ArticleContentType.PlainText;
                part.SnippetTitle = null;
                part.SnippetSlug = null;
            }
        }

        /// <summary>
        /// Snippets currently placed in a composed design: any SnippetPart carrying a SnippetArticleId,
        /// whether or not its Snippet still resolves.
        /// </summary>
        public static List<int> SnippetIdsOf(DocumentProfileComposite composite)
        {
            // A null composite or part list gives an empty list; each id appears once even when it
            // is placed in several parts.
            return composite?.Parts?
                .Where(p => p.Kind == DocumentProfilePartKind.Snippet && p.SnippetArticleId != null)
                .Select(p => p.SnippetArticleId.Value)
                .Distinct()
                .ToList() ?? new List<int>();
        }

        /// <summary>
        /// Snippet parts are never editable and always keep their SnippetArticleId, even when the
        /// snippet cannot be read.
        /// </summary>
        private static void ComposeSnippetPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> snippetsById)
        {
            compositePart.ReadOnly = true;
            compositePart.SnippetArticleId = part.SnippetArticleId;
            if (part.SnippetArticleId != null && snippetsById.TryGetValue(part.SnippetArticleId.Value, out var snippet))
            {
                compositePart.SnippetSlug = snippet.Slug;
                compositePart.SnippetTitle = snippet.Title;
                // Content is shown only while the Article is not deleted and is still a Snippet;
                // otherwise the part is blank plain text, though slug and title are still filled.
                var showable = ((ConfigDeletedItem)snippet).IsDeleted == false && snippet.DocumentType == ArticleDocumentType.Snippet;
                compositePart.Content = showable ? snippet.Content : string.Empty;
                compositePart.ContentType = showable ? snippet.ContentType : ArticleContentType.PlainText;

                // Until the Part is explicitly named, it shows the Snippet's current title.
                if (string.IsNullOrWhiteSpace(compositePart.Name))
                {
                    compositePart.Name = snippet.Title;
                }
            }
        }

        private static void ComposeGeneratedPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> fragmentByPartId)
        {
            // Read-only in the view; ApplyContentParts also refuses a changed body for these
            // parts.
            compositePart.ReadOnly = true;
            if (fragmentByPartId.TryGetValue(part.DocumentProfilePartId.Value, out var fragment))
            {
                compositePart.Content = fragment.Content ?? string.Empty;
                compositePart.ContentType = fragment.ContentType;
                compositePart.ContentArticleId = fragment.ArticleId;
                compositePart.ContentChanged = ((ConfigCreatedChangedItem)fragment).Changed; // staleness signal
            }
            else
            {
                // No fragment yet: the part is blank plain text with no ContentArticleId and no
                // ContentChanged.
                compositePart.Content = string.Empty;
                compositePart.ContentType = ArticleContentType.PlainText;
            }
        }

        private static void ComposeMasterContentPart(DocumentProfileCompositePart compositePart, Article root)
        {
            // Editable, and ApplyContentParts routes saves of this part to the root's body; the
            // null ContentArticleId marks that no fragment Article stands behind it.
            compositePart.ReadOnly = false;
            compositePart.IsMasterContentPart = true;

            // Always the root's CURRENT body — never a fragment.
            compositePart.Content = root.Content ?? string.Empty;
            compositePart.ContentType = root.ContentType;
            compositePart.ContentArticleId = null;
        }

        private static void ComposeContentPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> fragmentByPartId)
        {
            compositePart.ReadOnly = false;
            // Same lookup as for generated parts, but the part stays editable; with no fragment it
            // shows blank plain text until a save upserts one.
            if (fragmentByPartId.TryGetValue(part.DocumentProfilePartId.Value, out var fragment))
            {
                compositePart.Content = fragment.Content;
                compositePart.ContentType = fragment.ContentType;
                compositePart.ContentArticleId = fragment.ArticleId;
                compositePart.ContentChanged = ((ConfigCreatedChangedItem)fragment).Changed; // staleness signal
            }
            else
            {
                compositePart.Content = string.Empty;
                compositePart.ContentType = ArticleContentType.PlainText;
            }
        }

        /// <summary>
        /// Result of one placement pass. ByPartId holds at most one fragment per Part; Repoints and
        /// Orphaned are the writes a save must apply; Dangling holds what still has no Part.
        /// Read-only callers ignore Repoints and Orphaned.
        /// </summary>
        private sealed class FragmentPlacement
        {
            public Dictionary<int, Article> ByPartId { get; } = new Dictionary<int, Article>();
            public Dictionary<int, int> Repoints { get; } = new Dictionary<int, int>(); // content article id → new Part id
            public List<DocumentProfileDanglingContentPart> Dangling { get; } = new List<DocumentProfileDanglingContentPart>();
            public List<int> Orphaned { get; } = new List<int>(); // fragments whose retired Part carried GENERATED content — re-derivable, safe to drop
        }

        private FragmentPlacement PlaceFragments(List<Article> fragments, List<DocumentProfilePart> parts, bool autoMatchByName)
        {
            var placement = new FragmentPlacement();
            // Parts that hold fragments: non-master Content Parts and Generated Parts.
            var contentParts = parts.Where(p => (p.Kind == DocumentProfilePartKind.ContentPart && !p.IsMasterContentPart) || p.Kind == DocumentProfilePartKind.Generated).Where(p => p.DocumentProfilePartId != null).ToList();
            var contentPartIds = new HashSet<int>(contentParts.Select(t => t.DocumentProfilePartId.Value));

            var unmatched = new List<Article>();
            // Fragments with a null ArticleId or PartId are ignored entirely, neither placed nor
            // reported.
            foreach (var fragment in fragments.Where(f => f.ArticleId != null && f.PartId != null))
            {
                // The first fragment on a Part takes it. A second fragment on the same Part, or
                // one whose Part is missing from this profile or is the master part, goes on to
                // the fallback. For example, with fragments 40 and 41 both on Part 7, 40 is placed
                // and 41 ends up dangling under Part 7's name unless another free Part matches.
                if (contentPartIds.Contains(fragment.PartId.Value) && !placement.ByPartId.ContainsKey(fragment.PartId.Value))
                {
                    placement.ByPartId[fragment.PartId.Value] = fragment; // explicit Part id always wins
                }
                else
                {
                    unmatched.Add(fragment);
                }
            }

            // The name fallback targets only Content Parts not already filled by id; when several
            // share a normalized name, the first in part order is used.
            var namedParts = contentParts
                .Where(t => t.Kind == DocumentProfilePartKind.ContentPart && !placement.ByPartId.ContainsKey(t.DocumentProfilePartId.Value))
                .GroupBy(t => NormalizePartName(t.Name))
                .Where(g => g.Key.Length > 0) // no fallback on unnamed Parts — a blank name never matches blank fragments
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var fragment in unmatched)
            {
                // One part lookup per unmatched fragment. A deleted or unknown Part gives a null
                // retired name, which normalizes to an empty key and so never name-matches.
                var db = this.partContext.SelectById(fragment.PartId.Value);
                var retiredName = db?.Name;

                // A fragment whose Part carried GENERATED content is re-derivable: it is DROPPED rather
                // than raised as dangling content.
                if (db?.Kind == DocumentProfilePartKind.Generated)
                {
                    // Applies even on read-only calls and without name matching; only
                    // SaveComposite deletes these fragments.
                    placement.Orphaned.Add(fragment.ArticleId.Value);
                    continue;
                }

                // Each name target is taken at most once: namedParts is built before this loop,
                // and the ByPartId check stops a second fragment with the same retired name. For
                // example, retired 'Risks ' matches new 'risks' because both normalize to 'RISKS',
                // which places the fragment on the new Part and records a repoint to its id.
                if (autoMatchByName && namedParts.TryGetValue(NormalizePartName(retiredName), out var byName) && !placement.ByPartId.ContainsKey(byName.DocumentProfilePartId.Value))
                {
                    placement.ByPartId[byName.DocumentProfilePartId.Value] = fragment;
                    placement.Repoints[fragment.ArticleId.Value] = byName.DocumentProfilePartId.Value;
                }
                else
                {
                    // Everything else is dangling and keeps its stored content and type so the
                    // caller can show and resolve it; a blank retired name is labelled 'Unnamed
                    // section'.
                    placement.Dangling.Add(new DocumentProfileDanglingContentPart
                    {
                        ContentArticleId = fragment.ArticleId.Value,
                        PartId = fragment.PartId,
                        PartName = string.IsNullOrWhiteSpace(retiredName) ? "Unnamed section" : retiredName,
                        Content = fragment.Content ?? string.Empty,
                        ContentType = fragment.ContentType,
                    });
                }
            }

            return placement;
        }

        // Part names match case-insensitively, ignoring surrounding whitespace.
        private static string NormalizePartName(string name)
        {
            // For example, '  Summary ' and 'summary' both give 'SUMMARY', and null gives an empty
            // string.
            return (name ?? string.Empty).Trim().ToUpperInvariant();
        }

        private static string Normalize(string content)
        {
            // Used only to compare generated bodies. CRLF becomes LF and trailing whitespace is
            // dropped, so 'Text' followed by CRLF equals 'Text', while leading whitespace still
            // counts.
            return (content ?? string.Empty).Replace("\r\n", "\n").TrimEnd();
        }

        /// <summary>
        /// Writes the posted part bodies against the requested profile; posted ids that are neither
        /// a Content Part nor a Generated Part of that profile are ignored.
        /// </summary>
        private void ApplyContentParts(int articleId, List<DocumentProfilePart> parts, FragmentPlacement placement, List<DocumentProfileContentPartSave> contentParts, Guid guid)
        {
            var contentPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.ContentPart && p.DocumentProfilePartId != null).ToDictionary(p => p.DocumentProfilePartId.Value);
            var generatedPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.Generated && p.DocumentProfilePartId != null).ToDictionary(p => p.DocumentProfilePartId.Value);

            foreach (var saved in contentParts ?? new List<DocumentProfileContentPartSave>())
            {
                if (generatedPartsById.TryGetValue(saved.PartId, out var generatedPart))
                {
                    // A generated body is read-only: re-posting it unchanged is a no-op, a changed one is refused.
                    placement.ByPartId.TryGetValue(saved.PartId, out var current);
                    // The current text is the fragment placed in the first pass, after repoints. A
                    // generated part with no fragment counts as empty, so posting an empty body
                    // for it is accepted.
                    var currentContent = current == null ? string.Empty : (current.Content ?? string.Empty);
                    var saveContent = saved.Content ?? string.Empty;
                    if (!string.Equals(Normalize(saveContent), Normalize(currentContent), StringComparison.Ordinal))
                    {
                        // Throwing here rolls back the whole save transaction.
                        throw new ArgumentException($"The section '{generatedPart.Name}' is generated and cannot be written by hand; regenerate it to update it.");
                    }
                    continue;
                }

                if (contentPartsById.TryGetValue(saved.PartId, out var ownPart))
                {
                    if (ownPart.IsMasterContentPart)
                    {
                        // The master body goes to the root with the posted ContentType, replacing
                        // any MainBodyContent written earlier in this save.
                        this.articleContext.UpdateContent(articleId, saved.Content ?? string.Empty, saved.ContentType, guid);
                    }
                    else
                    {
                        // Null content is stored as an empty string, so posting a part always
                        // leaves a fragment for it.
                        this.articleContext.UpsertContentPart(articleId, saved.PartId, saved.Content ?? string.Empty, saved.ContentType, guid);
                    }
                }
                // Remaining parts without a posted body keep their existing fragment untouched — non-destructive.
            }
        }

        private void ApplyResolutions(int articleId, List<DocumentProfilePart> parts, List<DocumentProfileDanglingContentPart> dangling, List<DanglingContentPartResolution> resolutions, Guid guid)
        {
            // Keyed by the first-pass dangling set; resolutions naming any other article id are
            // skipped without error.
            var byId = dangling.ToDictionary(d => d.ContentArticleId);
            var contentPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.ContentPart && p.DocumentProfilePartId != null).ToDictionary(p => p.DocumentProfilePartId.Value);

            foreach (var resolution in resolutions ?? new List<DanglingContentPartResolution>())
            {
                if (!byId.TryGetValue(resolution.ContentArticleId, out var item))
                {
                    continue;
                }

                switch (resolution.Action)
                {
                    case DanglingContentPartAction.MoveToContentPart:
                        // A profile with zero parts counts as no profile here, so the target may
                        // be omitted.
                        this.MoveDanglingContent(articleId, parts.Count > 0, contentPartsById, item, resolution, guid);
                        break;
                }

                // Every matched resolution deletes the dangling fragment, after its content has
                // been merged in the case of a move. Dangling fragments with no resolution survive
                // and block the save at the final check.
                this.articleContext.DeleteContentPart(item.ContentArticleId, guid);
            }
        }

        private void MoveDanglingContent(int articleId, bool hasProfile, Dictionary<int, DocumentProfilePart> contentPartsById, DocumentProfileDanglingContentPart item, DanglingContentPartResolution resolution, Guid guid)
        {
            DocumentProfilePart target = null;
            // Targets must be Content Parts of the requested profile; Generated Parts are not
            // accepted.
            if (resolution.TargetPartId != null)
            {
                if (!contentPartsById.TryGetValue(resolution.TargetPartId.Value, out target))
                {
                    throw new ArgumentException($"Target part {resolution.TargetPartId} is not a Content Part of the Article's Document Profile.");
                }
            }
            else if (hasProfile)
            {
                throw new ArgumentException("A target Content Part is required when the Article uses a Document Profile.");
            }

            // No target, or the master part: the content is merged into the root's body.
            if (target == null || target.IsMasterContentPart)
            {
                // Re-read inside the transaction, so the merge includes body edits and earlier
                // moves made by this same save.
                var root = this.articleContext.SelectById(articleId);
                this.articleContext.UpdateContent(articleId, MergeContent(root.Content, item.Content, resolution.Placement), root.ContentType, guid);
            }
            else
            {
                // Finds the target's current fragment while skipping the moved fragment itself.
                // The re-read means content posted or moved earlier in this save is merged rather
                // than overwritten, and the existing fragment's ContentType wins over the moved
                // one.
                var existing = this.articleContext.SelectContentPartsByParent(articleId).FirstOrDefault(f => f.PartId == target.DocumentProfilePartId && f.ArticleId != item.ContentArticleId);
                this.articleContext.UpsertContentPart(articleId, target.DocumentProfilePartId.Value, MergeContent(existing?.Content, item.Content, resolution.Placement), existing?.ContentType ?? item.ContentType, guid);
            }
        }

        public static string MergeContent(string targetContent, string movedContent, DanglingContentPartPlacement placement)
        {
            // Both sides are trimmed before merging. For example, target 'A ' and moved ' B' with
            // Before give 'B', a blank line, then 'A'; any other placement gives 'A', a blank
            // line, then 'B'.
            var existing = (targetContent ?? string.Empty).Trim();
            var moved = (movedContent ?? string.Empty).Trim();

            if (moved.Length == 0)
            {
                // Blank moved content returns the target untouched and untrimmed, with null turned
                // into an empty string.
                return targetContent ?? string.Empty;
            }
            if (existing.Length == 0)
            {
                // An empty target returns just the trimmed moved text, with no separator.
                return moved;
            }

            return placement == DanglingContentPartPlacement.Before
                ? moved + "\n\n" + existing
                : existing + "\n\n" + moved;
        }
    }
}
