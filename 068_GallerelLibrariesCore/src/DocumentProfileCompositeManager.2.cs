using System.Transactions;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public class DocumentProfileCompositeManager : BaseManager
{
    private readonly Articles articleContext;
    private readonly DocumentProfileParts partContext;
    private readonly ArticleRelationsManager relationsManager;
    // Lazy so the recursive manager graph (this manager → ArticleRevisionManager → this) resolves on first use.
    private readonly Lazy<ArticleRevisionManager> revisionManager;

    public DocumentProfileCompositeManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        this.articleContext = new Articles(databaseConnectionString, currentUser);
        this.partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
        this.relationsManager = new ArticleRelationsManager(databaseConnectionString, currentUser);
        this.revisionManager = new Lazy<ArticleRevisionManager>(() => new ArticleRevisionManager(databaseConnectionString, currentUser, this));
    }

    /// <summary>
    /// Splices a root Article's body together from its Document Profile's Parts and its content fragments.
    /// </summary>
    public DocumentProfileComposite Compose(int articleId)
    {
        var root = this.articleContext.SelectById(articleId);

        return this.Compose(root);
    }

    /// <summary>
    /// Splices a root Article's body together from its Document Profile's Parts and its content fragments.
    /// </summary>
    public DocumentProfileComposite Compose(Article root)
    {
        if (root?.ArticleId is null || root.DocumentProfileId is null)
            return null;

        return this.ComposeUnder(root, root.DocumentProfileId, false);
    }

    /// <summary>
    /// Composes a root Article under an arbitrary Document Profile without saving anything - used by the editor
    /// to show "what the Article becomes" when a different Document Profile is selected.
    /// </summary>
    public DocumentProfileComposite Preview(int articleId, int? targetProfileId)
    {
        var root = this.articleContext.SelectById(articleId);
        if (root?.ArticleId is null || root.ParentId is not null)
            return null;

        // Name matching is on only when the target differs from the stored profile, which mirrors
        // the placement that SaveComposite would do for a profile change.
        return this.ComposeUnder(root, targetProfileId, targetProfileId != root.DocumentProfileId);
    }

    /// <summary>
    /// Fails with <see cref="DanglingContentPartsException"/> when the Article's saved content fragments no
    /// longer place into its saved Document Profile - a concurrent profile save while the editor was open
    /// stranded them as "Unassigned", and the editor's own save would silently repair that in its transaction.
    /// A requested Document Profile change is instead saved through the normal save path.
    /// </summary>
    public void EnsureNoDanglingContentParts(int articleId, int? storedProfileId, int? requestedProfileId, Guid correlationId)
    {
        // A profile change is routed through SaveComposite with no content or resolutions, so it
        // either re-places every fragment by name or throws DanglingContentPartsException from the
        // post-save check and rolls back.
        if (requestedProfileId != storedProfileId)
        {
            this.SaveComposite(articleId, new DocumentProfileCompositeSaveRequest { ChangeDocumentProfile = true, DocumentProfileId = requestedProfileId }, correlationId);
            return;
        }

        var parts = this.SelectParts(storedProfileId);
        // Name matching is off here, so any fragment whose Part id is not a Part of the stored
        // profile counts as dangling, even if a same-named Part exists.
        var placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(articleId), parts, false);
        if (placement.Dangling.Count > 0)
            throw new DanglingContentPartsException(placement.Dangling);
    }

    /// <summary>
    /// Saves a root Article edited as a Document Profile composition: its body, its Document Profile (optionally
    /// changed), its Content Parts and the resolution of any dangling Parts - as one transaction and one revision.
    /// </summary>
    public virtual DocumentProfileComposite SaveComposite(int articleId, DocumentProfileCompositeSaveRequest request, Guid correlationId)
    {
        request ??= new DocumentProfileCompositeSaveRequest();

        var article = this.articleContext.SelectById(articleId);
        if (article?.ArticleId is null || article.ParentId is not null)
            throw new ArgumentException("Article is not a root Article.");
        ShippedDocumentException.ThrowIfShipped(article, "edit");

        // The profile the Parts must belong to after the save - the requested one when rebinding the Article.
        var targetProfileId = request.ChangeDocumentProfile ? request.DocumentProfileId : article.DocumentProfileId;
        if (targetProfileId is not null)
        {
            var profile = this.articleContext.SelectById(targetProfileId.Value);
            // The target must be a top-level Article of type DocumentProfile; a missing Article
            // fails this pattern as well.
            if (profile is not { DocumentType: ArticleDocumentType.DocumentProfile, ParentId: null })
                throw new ArgumentException("DocumentProfileId must reference a Document Profile.");
        }
        var targetParts = this.SelectParts(targetProfileId);

        var guid = GetGuid(correlationId);
        var profileChanged = targetProfileId != article.DocumentProfileId;

        using (var transaction = new TransactionScope(TransactionScopeOption.Required))
        {
            // The revision is captured inside the transaction before any write, so it holds the
            // pre-save state and is rolled back along with the save when the save fails.
            this.revisionManager.Value.Capture(article,
                profileChanged ? ArticleRevisionReason.BeforeChangeDocumentProfile : ArticleRevisionReason.BeforeContentChange, guid);

            if (profileChanged)
                this.articleContext.UpdateDocumentProfile(articleId, targetProfileId, guid);

            // Placement reads the fragments after the profile update, but it is computed against
            // targetParts, which were loaded from the target profile before the transaction began.
            var placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(articleId), targetParts, profileChanged);

            // Fragments that matched a Part by name are re-pointed to it.
            foreach (var repoint in placement.Repoints)
                this.articleContext.RepointContentPart(repoint.Key, repoint.Value, guid);

            // Fragments left on a Generated Part are stale generator output and are removed.
            foreach (var articleIdRelatedToOrphanedNode in placement.Orphaned)
                this.articleContext.DeleteContentPart(articleIdRelatedToOrphanedNode, guid);

            // A MainBodyContent of null leaves the body untouched, whereas an empty string clears
            // it. An item for the master Part in ContentParts that is applied afterwards
            // overwrites this value.
            if (request.MainBodyContent is not null)
                this.articleContext.UpdateContent(articleId, request.MainBodyContent, article.ContentType, guid);

            this.ApplyContentParts(articleId, targetParts, placement, request.ContentParts, guid);
            // Resolutions act only on fragments that were dangling in this placement; a resolution
            // naming any other fragment id is skipped.
            this.ApplyResolutions(articleId, targetParts, placement.Dangling, request.Resolutions, guid);

            // Re-place and verify: nothing may end up stranded as dangling.
            var remaining = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(articleId), targetParts, false).Dangling;
            if (remaining.Count > 0)
                throw new DanglingContentPartsException(remaining);

            // Save the content of the inclusions
            this.relationsManager.RefreshSnippetInclusions(articleId, guid);
            
            transaction.Complete();
        }

        // The result is composed after the transaction has been disposed, so it reflects the
        // committed state.
        return this.ComposeUnder(this.articleContext.SelectById(articleId), targetProfileId, false);
    }

    private List<DocumentProfilePart> SelectParts(int? profileId)
    {
        return profileId is null ? new List<DocumentProfilePart>() : this.partContext.SelectByProfileId(profileId.Value);
    }

    private DocumentProfileComposite ComposeUnder(Article root, int? profileId, bool autoMatchByName)
    {
        var parts = this.SelectParts(profileId);
        var placement = this.PlaceFragments(this.articleContext.SelectContentPartsByParent(root.ArticleId.Value), parts, autoMatchByName);

        var snippetsById = new Dictionary<int, Article>();
        foreach (var snippetId in parts
                     .Where(p => p.Kind == DocumentProfilePartKind.Snippet && p.SnippetArticleId is not null)
                     .Select(p => p.SnippetArticleId.Value).Distinct())
        {
            var snippet = this.articleContext.SelectById(snippetId);
            if (snippet is not null)
                snippetsById[snippetId] = snippet;
        }

        var composite = new DocumentProfileComposite
        {
            ArticleId = root.ArticleId.Value,
            DocumentProfileId = profileId,
            DocumentProfileTitle = profileId is null ? null : this.articleContext.SelectById(profileId.Value)?.Title,
            MainBodyContent = root.Content ?? string.Empty,
            DanglingParts = placement.Dangling,
        };

        foreach (var part in parts)
        {
            var compositePart = new DocumentProfileCompositePart
            {
                DocumentProfilePartId = part.DocumentProfilePartId.Value,
                Kind = part.Kind,
                SectionKey = part.SectionKey,
                Name = part.Name,
                SortOrder = part.SortOrder,
                IsRequired = part.Kind == DocumentProfilePartKind.Content && part.IsRequired,
            };

            if (part.Kind == DocumentProfilePartKind.Snippet)
            {
                ComposeSnippetPart(compositePart, part, snippetsById);
            }
            else if (part.Kind == DocumentProfilePartKind.Generated)
            {
                ComposeGeneratedPart(compositePart, part, placement.ByPartId);
            }
            else if (part.IsMasterContentPart)
            {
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

    private static void ComposeSnippetPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> snippetsById)
    {
        // A Snippet's source lives in the Snippet Article - it is shown read-only and always reflects that source.
        compositePart.ReadOnly = true;
        compositePart.SnippetArticleId = part.SnippetArticleId;
        if (part.SnippetArticleId is not null && snippetsById.TryGetValue(part.SnippetArticleId.Value, out var snippet))
        {
            compositePart.SnippetSlug = snippet.Slug;
            compositePart.SnippetTitle = snippet.Title;
            // A deleted snippet, or an Article that is no longer of Snippet type, still shows its
            // slug and title but contributes no content.
            var included = !snippet.IsDeleted && snippet.DocumentType == ArticleDocumentType.Snippet;
            compositePart.Content = included ? snippet.Content : string.Empty;
            compositePart.ContentType = included ? snippet.ContentType : ArticleContentType.PlainText;
            // A blank Part name falls back to the snippet title, and only when the snippet was
            // found.
            if (string.IsNullOrWhiteSpace(compositePart.Name))
                compositePart.Name = snippet.Title;
        }
    }

    private static void ComposeGeneratedPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> fragmentByPartId)
    {
        // The generator owns the content - it is shown read-only.
        compositePart.ReadOnly = true;
        if (fragmentByPartId.TryGetValue(part.DocumentProfilePartId.Value, out var fragment))
        {
            // Nothing is saved for this Part until the generator is run, so there may legitimately be no fragment yet.
            compositePart.Content = fragment.Content ?? string.Empty;
            compositePart.ContentType = fragment.ContentType;
            compositePart.ContentArticleId = fragment.ArticleId;
            compositePart.ContentChanged = fragment.Changed;
        }
        else
        {
            compositePart.Content = string.Empty;
            compositePart.ContentType = ArticleContentType.PlainText;
        }
    }

    private static void ComposeMasterContentPart(DocumentProfileCompositePart compositePart, Article root)
    {
        // The master Content Part - exactly one per Document Profile, ordered as that Part says - is backed by
        // the Article's own body rather than by a content fragment.
        compositePart.ReadOnly = false;
        compositePart.IsMasterContentPart = true;
        compositePart.Content = root.Content ?? string.Empty;
        compositePart.ContentType = root.ContentType;
        compositePart.ContentArticleId = null;
    }

    private static void ComposeContentPart(DocumentProfileCompositePart compositePart, DocumentProfilePart part, Dictionary<int, Article> fragmentByPartId)
    {
        compositePart.ReadOnly = false;
        if (fragmentByPartId.TryGetValue(part.DocumentProfilePartId.Value, out var fragment))
        {
            compositePart.Content = fragment.Content;
            compositePart.ContentType = fragment.ContentType;
            compositePart.ContentArticleId = fragment.ArticleId;
            compositePart.ContentChanged = fragment.Changed;
        }
        else
        {
            compositePart.Content = string.Empty;
            compositePart.ContentType = ArticleContentType.PlainText;
        }
    }

    // Places the parent Article's content fragments onto the Document Profile's Parts. Only written content Parts
    // are content-carrying; fragments whose Part is gone and cannot be matched by name become dangling.
    // Generated Parts carry content too, but nobody writes it: any fragment on one
    // is stale output from an earlier generator (removed, or a different arrangement) and simply disappears
    // here - it is removed from the database by the save that calls this, and a preview discards this result.
    private FragmentPlacement PlaceFragments(List<Article> fragments, List<DocumentProfilePart> parts, bool autoMatchByName)
    {
        var placement = new FragmentPlacement();
        // Only written, non-master Content Parts and Generated Parts can hold a fragment; the
        // master Part is backed by the Article body, so a fragment pointing at it never places and
        // falls through to name matching or dangling.
        var contentParts = parts.Where(p => (p.Kind == DocumentProfilePartKind.Content && !p.IsMasterContentPart) || p.Kind == DocumentProfilePartKind.Generated)
            .Where(p => p.DocumentProfilePartId is not null).ToList();
        var contentPartIds = new HashSet<int>(contentParts.Select(t => t.DocumentProfilePartId.Value));

        var unplaced = new List<Article>();
        foreach (var fragment in fragments.Where(f => f.ArticleId is not null && f.PartId is not null))
        {
            // The first fragment seen for a Part wins; a second fragment with the same PartId goes
            // to the unplaced list and, without a name match, shows up as dangling.
            if (contentPartIds.Contains(fragment.PartId.Value) && !placement.ByPartId.ContainsKey(fragment.PartId.Value))
                placement.ByPartId[fragment.PartId.Value] = fragment;
            else
                unplaced.Add(fragment);
        }

        // Parts that have no fragment yet are candidates for auto-matching by name.
        var freeByName = contentParts.Where(t => t.Kind == DocumentProfilePartKind.Content && !placement.ByPartId.ContainsKey(t.DocumentProfilePartId.Value))
            .GroupBy(t => NormalizePartName(t.Name)).Where(g => g.Key.Length > 0).ToDictionary(g => g.Key, g => g.First());

        foreach (var fragment in unplaced)
        {
            // The fragment's old Part is looked up by id even if it belongs to another profile; a
            // deleted Part gives a null name, which only matches nothing, because empty names were
            // filtered out of the free Parts.
            var part = this.partContext.SelectById(fragment.PartId.Value);
            var partName = part?.Name;
            var partIsGenerated = part?.Kind == DocumentProfilePartKind.Generated;

            if (partIsGenerated)
            {
                // The fragment still points at the Part it was saved for, but that Part is now generated - stale output
                // whose name must not out-rank a written Part of the same name.
                placement.Orphaned.Add(fragment.ArticleId.Value);
                continue;
            }

            // A Part already filled by an earlier unplaced fragment is not taken again, so two
            // fragments named alike cannot both land on one Part; the second stays dangling.
            if (autoMatchByName && freeByName.TryGetValue(NormalizePartName(partName), out var match) && !placement.ByPartId.ContainsKey(match.DocumentProfilePartId.Value))
            {
                placement.ByPartId[match.DocumentProfilePartId.Value] = fragment;
                placement.Repoints[fragment.ArticleId.Value] = match.DocumentProfilePartId.Value;
            }
            else
            {
                placement.Dangling.Add(new DocumentProfileDanglingContentPart
                {
                    ContentArticleId = fragment.ArticleId.Value,
                    PartId = fragment.PartId,
                    PartName = string.IsNullOrWhiteSpace(partName) ? "Unnamed section" : partName,
                    Content = fragment.Content ?? string.Empty,
                    ContentType = fragment.ContentType,
                });
            }
        }
        return placement;
    }

    private static string NormalizePartName(string name)
    {
        // Names are trimmed and upper-cased with invariant rules, so " intro" and "INTRO" match;
        // null becomes empty and never matches.
        return (name ?? string.Empty).Trim().ToUpperInvariant();
    }

    private static string Normalize(string content)
    {
        // This compares generated content while ignoring CRLF versus LF and trailing whitespace,
        // so an editor that round-trips the text unchanged does not look like a hand edit.
        return (content ?? string.Empty).Replace("\r\n", "\n").TrimEnd();
    }

    private void ApplyContentParts(
        int articleId,
        List<DocumentProfilePart> parts,
        FragmentPlacement placement,
        List<DocumentProfileContentPartSave> contentParts,
        Guid guid)
    {
        // This set includes the master Part, so an item targeting it writes the Article body
        // instead of a fragment.
        var contentPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.Content && p.DocumentProfilePartId is not null)
            .ToDictionary(p => p.DocumentProfilePartId.Value, p => p);
        var generatedPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.Generated && p.DocumentProfilePartId is not null)
            .ToDictionary(p => p.DocumentProfilePartId.Value, p => p);

        foreach (var item in contentParts ?? new List<DocumentProfileContentPartSave>())
        {
            if (generatedPartsById.TryGetValue(item.PartId, out var generatedPart))
            {
                // With no fragment yet, a generated section compares against empty content, so any
                // non-blank content submitted for it is rejected.
                var current = placement.ByPartId.TryGetValue(item.PartId, out var fragment) ? fragment.Content ?? string.Empty : string.Empty;
                if (!string.Equals(Normalize(item.Content), Normalize(current), StringComparison.Ordinal))
                    throw new ArgumentException($"The section '{generatedPart.Name}' is generated and cannot be written by hand; regenerate it to update it.");

                continue; // Unchanged generated content is left to the generator.
            }

            if (!contentPartsById.TryGetValue(item.PartId, out var part))
                continue; // Not one of our Part ids -> a dangling fragment to resolve.

            if (part.IsMasterContentPart)
                this.articleContext.UpdateContent(articleId, item.Content ?? string.Empty, item.ContentType, guid);
            else
                this.articleContext.UpsertContentPart(articleId, item.PartId, item.Content ?? string.Empty, item.ContentType, guid);
        }
    }

    // Resolves dangling fragments: their content is optionally moved to a target Content Part (a normal Part, or the
    // Document Profile's master one, which is backed by the Article's own body rather than a fragment), or back onto
    // the Article body when the Article has no Document Profile; the fragment itself is then removed.
    private void ApplyResolutions(
        int articleId,
        List<DocumentProfilePart> parts,
        List<DocumentProfileDanglingContentPart> dangling,
        List<DanglingContentPartResolution> resolutions,
        Guid guid)
    {
        // This throws if the same fragment id is dangling twice; PlaceFragments adds each fragment
        // at most once, because its input comes from a single list.
        var danglingByFragment = dangling.ToDictionary(d => d.ContentArticleId, d => d);
        var contentPartsById = parts.Where(p => p.Kind == DocumentProfilePartKind.Content && p.DocumentProfilePartId is not null)
            .ToDictionary(p => p.DocumentProfilePartId.Value, p => p);

        foreach (var resolution in resolutions ?? new List<DanglingContentPartResolution>())
        {
            if (!danglingByFragment.TryGetValue(resolution.ContentArticleId, out var item))
                continue; // Unknown fragment -> nothing to do.

            if (resolution.Action == DanglingContentPartAction.MoveIntoPart)
            {
                this.MoveDanglingContent(
                    articleId,
                    parts.Count > 0,
                    contentPartsById,
                    item,
                    resolution,
                    guid);
            }

            // The dangling fragment is deleted for every action; its content survives only if
            // MoveIntoPart merged it first.
            this.articleContext.DeleteContentPart(item.ContentArticleId, guid);
        }
    }

    private void MoveDanglingContent(
        int articleId,
        bool hasProfile,
        Dictionary<int, DocumentProfilePart> contentPartsById,
        DocumentProfileDanglingContentPart item,
        DanglingContentPartResolution resolution,
        Guid guid)
    {
        DocumentProfilePart target = null;
        if (resolution.TargetPartId is not null)
        {
            if (!contentPartsById.TryGetValue(resolution.TargetPartId.Value, out target))
                throw new ArgumentException($"Target part {resolution.TargetPartId} is not a Content Part of the Article's Document Profile.");
        }
        else if (hasProfile)
        {
            throw new ArgumentException("A target Content Part is required when the Article uses a Document Profile.");
        }

        if (target is null || target.IsMasterContentPart)
        {
            // The Document Profile's master Content Part lives in the Article's own body.
            var article = this.articleContext.SelectById(articleId);
            this.articleContext.UpdateContent(articleId, MergeContent(article.Content, item.Content, resolution.Placement), article.ContentType, guid);
        }
        else
        {
            // The dangling fragment itself is excluded, because it could still carry the target
            // Part id. If the target has no fragment yet, the moved content becomes its whole
            // content, with the moved fragment's content type.
            var existing = this.articleContext.SelectContentPartsByParent(articleId).FirstOrDefault(f => f.PartId == target.DocumentProfilePartId && f.ArticleId != item.ContentArticleId);
            this.articleContext.UpsertContentPart(
                articleId,
                target.DocumentProfilePartId.Value,
                MergeContent(existing?.Content, item.Content, resolution.Placement),
                existing?.ContentType ?? item.ContentType,
                guid);
        }
    }

    public static string MergeContent(string targetContent, string movedContent, DanglingContentPartPlacement placement)
    {
        var current = (targetContent ?? string.Empty).Trim();
        var moved = (movedContent ?? string.Empty).Trim();
        // Empty or whitespace-only moved content returns the target unchanged, not trimmed.
        // Otherwise both sides are trimmed and joined with one blank line; for example, "A " plus
        // " B" appended gives "A\n\nB".
        if (moved.Length == 0)
            return targetContent ?? string.Empty;
        if (current.Length == 0)
            return moved;

        return placement == DanglingContentPartPlacement.Prepend ? moved + "\n\n" + current : current + "\n\n" + moved;
    }

    // Where the fragments landed on the chosen profile: by Part id, the fragments to RE-POINT onto a Part
    // matched by name, the dangling ones, and the stale fragments on Generated Parts
    // (they are removed by the save).
    private sealed class FragmentPlacement
    {
        /// <summary>
        /// Keyed by Part id, each entry is the one fragment shown for that Part.
        /// </summary>
        public Dictionary<int, Article> ByPartId { get; } = new();
        /// <summary>
        /// This maps a fragment's ArticleId to the Part id it should be re-pointed to.
        /// </summary>
        public Dictionary<int, int> Repoints { get; } = new();
        public List<DocumentProfileDanglingContentPart> Dangling { get; } = new();
        /// <summary>
        /// These are the ArticleIds of fragments left on a Generated Part; the save deletes them.
        /// </summary>
        public List<int> Orphaned { get; } = new();
    }
}
