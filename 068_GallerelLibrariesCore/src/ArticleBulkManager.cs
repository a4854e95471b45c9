/*
 * Applies one rule to many documents and returns one result per distinct id, in the order each id
 * first appears. Each public batch method hands its rule to ForEach. ForEach gets the correlation
 * id once and calls RunOne for each id. RunOne loads the document, reports a missing or child row
 * as NotFound, and turns any exception from loading or from the rule into a Failed result. Each
 * rule checks its refusals and no-op cases first, and only then calls the article, tag, revision
 * or composite manager. Argument checks that apply to the whole batch run before the loop, so a
 * bad argument throws instead of yielding per-document results.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Applies one manager action per document; one document's failure is reported, never thrown.
/// </summary>
public class ArticleBulkManager : BaseManager
{
    /// <summary>
    /// Shared by RunOne for loading every document and by the delete, restore and profile-title
    /// lookups; it is the only collaborator, with compositeManager, that a caller can supply.
    /// </summary>
    private readonly ArticleManager articleManager;
    private readonly Articles articleContext;
    private readonly Tags tagContext;
    private readonly ArticleRevisionManager revisionManager;
    private readonly DocumentProfileCompositeManager compositeManager;

    /// <summary>The batch refusal for a shipped document: it cannot be deleted.</summary>
    public const string ShippedRefusal = "Shipped by Gallerel; it cannot be deleted. Hide shipped documents with the list filter instead.";

    /// <summary>The batch refusal for a profile change aimed at a shipped document.</summary>
    public const string ShippedProfileRefusal = "Shipped by Gallerel; its Document Profile cannot be changed.";

    /// <summary>The batch refusal for adopting onto another Document Profile: a profile may not itself follow a profile.</summary>
    public const string ProfileOnProfileRefusal = "A Document Profile cannot follow another Document Profile.";

    /// <summary>The batch refusal for a snippet: its Document Profile is chosen in its editor, not in bulk.</summary>
    public const string SnippetRefusal = "A Snippet's Document Profile is chosen in its editor; it is included by other documents, so it is not changed in bulk.";

    /// <summary>The batch refusal for a deleted document: restore it first.</summary>
    public const string DeletedProfileRefusal = "Deleted; restore it first.";

    /// <summary>
    /// Both shorter constructors chain to the full one and build any missing manager from the same
    /// connection string and user.
    /// </summary>
    public ArticleBulkManager(string connectionString, string domainUser) : this(connectionString, domainUser, new ArticleManager(connectionString, domainUser), new DocumentProfileCompositeManager(connectionString, domainUser))
    {
    }

    public ArticleBulkManager(string connectionString, string domainUser, ArticleManager articleManager) : this(connectionString, domainUser, articleManager, new DocumentProfileCompositeManager(connectionString, domainUser))
    {
    }

    public ArticleBulkManager(string connectionString, string domainUser, ArticleManager articleManager, DocumentProfileCompositeManager compositeManager) : base(connectionString, domainUser)
    {
        this.articleManager = articleManager;
        this.compositeManager = compositeManager;
        this.articleContext = new Articles(connectionString, domainUser);
        this.tagContext = new Tags(connectionString, domainUser);
        this.revisionManager = new ArticleRevisionManager(connectionString, domainUser);
    }

    public List<ArticleBulkResult> Delete(IEnumerable<int> articleIds, Guid correlationId)
    {
        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            // The shipped check runs before the deleted check, so a shipped document that is
            // already deleted still reports Refused rather than Unchanged.
            if (ShippedDocumentException.IsShipped(article))
            {
                return Result(article, "Refused", ShippedRefusal);
            }

            if (article.IsDeleted)
            {
                return Result(article, "Unchanged", "Already deleted.");
            }

            // Only the id is carried into the manager call, not the loaded document.
            this.articleManager.Delete(new Article { ArticleId = article.ArticleId }, guid);
            return Result(article, "Deleted");
        });
    }

    public List<ArticleBulkResult> Restore(IEnumerable<int> articleIds, Guid correlationId)
    {
        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            // Restore has no shipped check; any deleted document is restored.
            if (!article.IsDeleted)
            {
                return Result(article, "Unchanged", "Not deleted.");
            }

            this.articleManager.Restore(new Article { ArticleId = article.ArticleId }, guid);
            return Result(article, "Restored");
        });
    }

    public List<ArticleBulkResult> HardDelete(IEnumerable<int> articleIds, Guid correlationId)
    {
        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            // There is no deleted-state check here, so whether a live document may be removed is
            // left to articleManager.HardDelete, whose refusals arrive as exceptions.
            if (ShippedDocumentException.IsShipped(article))
            {
                return Result(article, "Refused", ShippedRefusal);
            }

            try
            {
                this.articleManager.HardDelete(article.ArticleId!.Value, guid);
                return Result(article, "HardDeleted");
            }
            catch (HardDeleteBlockedException ex)
            {
                // The blockers are copied into the result so the caller can see what prevented the
                // removal; any other exception reaches RunOne and is reported as Failed.
                var refused = Result(article, "Refused", ex.Message);
                refused.Blockers = ex.Blockers.ToList();
                return refused;
            }
            catch (ArgumentException ex)
            {
                return Result(article, "Refused", ex.Message);
            }
        });
    }

    public List<ArticleBulkResult> ChangeTags(IEnumerable<int> articleIds, IReadOnlyCollection<int> addTagIds, IReadOnlyCollection<int> removeTagIds, Guid correlationId)
    {
        // Null tag collections throw before any document is touched, not once per document.
        ArgumentNullException.ThrowIfNull(addTagIds);
        ArgumentNullException.ThrowIfNull(removeTagIds);
        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            var articleId = article.ArticleId!.Value;
            // Only active tags with an id count as current; tags without an id are skipped.
            var current = this.tagContext.SelectByItem(articleId, ConfigItemTypes.Article, includeDeleted: false)
                .Where(tag => tag.TagId.HasValue).Select(tag => tag.TagId!.Value).ToHashSet();
            // Example: current {1, 2}, add [2, 3, 3], remove [1, 4] gives toAdd [3] and toRemove
            // [1], reported as "1 added, 1 removed."
            var toAdd = addTagIds.Distinct().Where(tagId => !current.Contains(tagId)).ToList();
            var toRemove = removeTagIds.Distinct().Where(current.Contains).ToList();
            // A tag id in both lists is added if absent or removed if present, never both, so it
            // can still flip state in one call.
            if (toAdd.Count == 0 && toRemove.Count == 0)
            {
                return Result(article, "Unchanged", "Already has these tags.");
            }

            // Additions run before removals with no rollback, so an exception partway leaves
            // earlier tag changes in place and the document reports Failed.
            toAdd.ForEach(tagId => this.articleContext.AddArticleTag(articleId, tagId, guid));
            toRemove.ForEach(tagId => this.articleContext.RemoveArticleTag(articleId, tagId, guid));
            return Result(article, "TagsChanged", $"{toAdd.Count} added, {toRemove.Count} removed.");
        });
    }

    public List<ArticleBulkResult> PurgeRevisions(IEnumerable<int> articleIds, int? keepNewest, Guid correlationId)
    {
        // A null keepNewest passes this check and is handed to Purge unchanged; only a negative
        // count throws, before any document is processed.
        if (keepNewest is < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(keepNewest), "keepNewest must be 0 or more.");
        }

        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            var removed = this.revisionManager.Purge(article.ArticleId!.Value, keepNewest, guid);
            // Example: removed = 1 gives "Removed 1 revision.", removed = 0 gives "Removed 0
            // revisions."
            return Result(article, "RevisionsPurged", removed == 1 ? "Removed 1 revision." : $"Removed {removed} revisions.");
        });
    }

    /// <summary>
    /// Adopts one Document Profile for many documents, one save per document. A document whose own sections have no place in the new profile is
    /// reported and left unchanged; the rest of the batch goes on.
    /// </summary>
    public List<ArticleBulkResult> ApplyDocumentProfile(IEnumerable<int> articleIds, int documentProfileId, Guid correlationId)
    {
        // The target profile is checked once, before the loop: it must exist, be a Document
        // Profile, have no parent and not be deleted, or the whole call throws.
        var profile = this.articleManager.GetById(documentProfileId);
        if (profile == null || profile.DocumentType != ArticleDocumentType.DocumentProfile || profile.ParentId.HasValue || profile.IsDeleted)
        {
            throw new ArgumentException("DocumentProfileId must reference a live Document Profile.", nameof(documentProfileId));
        }

        // One request object is reused for every document in the batch.
        var request = new DocumentProfileCompositeSaveRequest
        {
            ChangeDocumentProfile = true,
            DocumentProfileId = documentProfileId,
        };

        return ForEach(articleIds, correlationId, (article, guid) =>
        {
            // Refusals are tested in a fixed order: shipped, profile, snippet, deleted, then
            // already following. A document matching several of them reports only the first.
            if (ShippedDocumentException.IsShipped(article))
            {
                return Result(article, "Refused", ShippedProfileRefusal);
            }

            if (article.DocumentType == ArticleDocumentType.DocumentProfile)
            {
                return Result(article, "Refused", ProfileOnProfileRefusal);
            }

            if (article.DocumentType == ArticleDocumentType.Snippet)
            {
                return Result(article, "Refused", SnippetRefusal);
            }

            if (article.IsDeleted)
            {
                return Result(article, "Refused", DeletedProfileRefusal);
            }

            if (article.DocumentProfileId == documentProfileId)
            {
                return Result(article, "Unchanged", $"Already follows '{profile.Title}'.");
            }

            try
            {
                this.compositeManager.SaveComposite(article.ArticleId!.Value, request, guid);
                // The description uses the document as loaded before the save, so its
                // DocumentProfileId still names the previous profile.
                return Result(article, "ProfileApplied", DescribeProfileChange(article, profile));
            }
            catch (DanglingContentPartsException ex)
            {
                // Sections that would have no place under the new profile refuse only this
                // document; the batch continues.
                return Result(article, "Refused", DescribeDangling(ex, profile));
            }
            catch (ArgumentException ex)
            {
                return Result(article, "Refused", ex.Message);
            }
        });
    }

    private string DescribeProfileChange(Article article, Article profile)
    {
        // Example: the old profile 7 is missing or untitled, giving "Profile #7 -> 'New'."; with
        // no previous profile the text is "No profile -> 'New'."
        var from = article.DocumentProfileId.HasValue
            ? (this.articleManager.GetById(article.DocumentProfileId.Value)?.Title is { } fromTitle ? $"'{fromTitle}'" : $"Profile #{article.DocumentProfileId.Value}")
            : "No profile";
        return $"{from} -> '{profile.Title}'.";
    }

    private static string DescribeDangling(DanglingContentPartsException ex, Article profile)
    {
        // Example: parts A and B give "its sections 'A', 'B' have no place in 'P'". An empty list
        // falls back to plain "sections" with "have".
        var sectionNames = string.Join(", ", ex.DanglingParts.Select(part => $"'{part.PartName}'"));
        var describedSections = ex.DanglingParts.Count == 1 ? "section" : "sections";
        var partNames = sectionNames.Length > 0 ? $"{describedSections} {sectionNames}" : "sections";
        var typeOfAlignment = ex.DanglingParts.Count == 1 ? "has" : "have";

        // A batch reports per document and never fails the rest: the document is left for the editor to resolve its own content.
        return $"Left unchanged: its {partNames} {typeOfAlignment} no place in '{profile.Title}'. Open the document, choose the profile there and decide where that text goes.";
    }

    private List<ArticleBulkResult> ForEach(IEnumerable<int> articleIds, Guid correlationId, Func<Article, Guid, ArticleBulkResult> action)
    {
        ArgumentNullException.ThrowIfNull(articleIds);
        // One id from GetGuid is shared by every document's calls in this batch.
        var guid = GetGuid(correlationId);
        var results = new List<ArticleBulkResult>();
        // Duplicate ids are processed once, in the order of their first appearance.
        foreach (var articleId in articleIds.Distinct())
        {
            results.Add(RunOne(articleId, guid, action));
        }

        return results;
    }

    private ArticleBulkResult RunOne(int articleId, Guid guid, Func<Article, Guid, ArticleBulkResult> action)
    {
        Article? article;
        try
        {
            // A failure while loading is reported as Failed without a title, because the document
            // never loaded.
            article = this.articleManager.GetById(articleId);
        }
        catch (Exception ex)
        {
            return new ArticleBulkResult { ArticleId = articleId, Status = "Failed", Message = "Could not read the document: " + ex.Message };
        }

        // A row with a parent is reported as NotFound, like a missing id, so child rows are never
        // acted on by a batch.
        if (article == null || article.ParentId.HasValue)
        {
            return new ArticleBulkResult { ArticleId = articleId, Status = "NotFound", Message = "No such document." };
        }

        try
        {
            // Any exception the rule does not catch itself becomes a Failed result carrying the
            // document's title, so the loop always continues.
            return action(article, guid);
        }
        catch (Exception ex)
        {
            return Result(article, "Failed", ex.Message);
        }
    }

    /// <summary>
    /// The null-forgiving id relies on RunOne passing only documents loaded by id.
    /// </summary>
    private static ArticleBulkResult Result(Article article, string status, string? message = null) =>
        new() { ArticleId = article.ArticleId!.Value, Title = article.Title, Status = status, Message = message };
}
