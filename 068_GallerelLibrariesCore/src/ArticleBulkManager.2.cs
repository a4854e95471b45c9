/*
 * Runs bulk actions on documents: delete, restore, permanent delete, tag add and remove, revision
 * purge and applying a Document Profile. Each public action hands a per-document lambda to
 * ForEach. ForEach turns the correlation id into one guid through GetGuid, handles each distinct
 * id once, and reports NotFound for ids that load nothing or load a child document (ParentId set).
 * Any exception thrown by the lambda becomes a Failed result, so one document cannot stop the
 * batch. Every processed id yields one ArticleBulkResult with a status string and an optional
 * message. Checks that cover the whole request, such as the range of keepNewest and a valid
 * profile, throw before ForEach starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
    public class ArticleBulkManager : BaseManager
    {
        /// <summary>
        /// Can be injected through the constructors; articleContext, articleTagContext and
        /// revisionManager are always built here.
        /// </summary>
        private readonly ArticleManager articleManager;
        private readonly Articles articleContext;
        private readonly ArticleTags articleTagContext;
        private readonly ArticleRevisionManager revisionManager;
        private readonly DocumentProfileCompositeManager compositeManager;

        public const string ShippedRefusal = "Shipped by Gallerel; it cannot be deleted. Hide shipped documents with the list filter instead.";
        public const string ProfileOnProfileRefusal = "A Document Profile cannot follow another Document Profile.";
        public const string SnippetRefusal = "A Snippet's Document Profile is chosen in its editor; it is included by other documents, so it is not changed in bulk.";
        public const string DeletedProfileRefusal = "Deleted; restore it first.";

        /// <summary>
        /// The shorter constructors chain to the full one and build default managers from the same
        /// connection string and domain user.
        /// </summary>
        public ArticleBulkManager(string connectionString, string domainUser)
            : this(connectionString, domainUser, new ArticleManager(connectionString, domainUser), new DocumentProfileCompositeManager(connectionString, domainUser))
        {
        }

        public ArticleBulkManager(string connectionString, string domainUser, ArticleManager articleManager) : this(connectionString, domainUser, articleManager, new DocumentProfileCompositeManager(connectionString, domainUser))
        {
        }

        public ArticleBulkManager(string connectionString, string domainUser, ArticleManager articleManager, DocumentProfileCompositeManager compositeManager)
            : base(connectionString, domainUser)
        {
            this.articleManager = articleManager;
            this.compositeManager = compositeManager;
            articleContext = new Articles(connectionString, domainUser);
            articleTagContext = new ArticleTags(connectionString, domainUser);
            revisionManager = new ArticleRevisionManager(connectionString, domainUser);
        }

        public List<ArticleBulkResult> Delete(IEnumerable<int> articleIds, Guid correlationId)
        {
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                // The shipped check runs before the deleted check, so a shipped document is
                // reported Refused even when it is already deleted.
                if (ShippedDocumentException.IsShipped(article))
                {
                    return Result(article, "Refused", ShippedRefusal);
                }
                if ((article.IsDeleted))
                {
                    return Result(article, "Unchanged", "Already deleted.");
                }
                // Only the id is passed on, in a fresh Article, and not the loaded instance.
                articleManager.Delete(new Article { ArticleId = article.ArticleId }, guid);
                return Result(article, "Deleted");
            });
        }

        public List<ArticleBulkResult> Restore(IEnumerable<int> articleIds, Guid correlationId)
        {
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                // Restore has no shipped check; the only condition is that the document is
                // deleted.
                if (!(article.IsDeleted))
                {
                    return Result(article, "Unchanged", "Not deleted.");
                }
                articleManager.Restore(new Article { ArticleId = article.ArticleId }, guid);
                return Result(article, "Restored");
            });
        }

        public List<ArticleBulkResult> HardDelete(IEnumerable<int> articleIds, Guid correlationId)
        {
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                // Checks run in this order: shipped, then not yet soft-deleted. A permanent delete
                // is only tried on a soft-deleted, non-shipped document.
                if (ShippedDocumentException.IsShipped(article))
                {
                    return Result(article, "Refused", ShippedRefusal);
                }
                if (!(article.IsDeleted))
                {
                    return Result(article, "Refused", "Only deleted documents can be permanently deleted; delete it first.");
                }
                try
                {
                    articleManager.HardDelete(article.ArticleId!.Value, guid);
                    return Result(article, "HardDeleted");
                }
                catch (HardDeleteBlockedException ex)
                {
                    var blocked = Result(article, "Refused", ex.Message);
                    // The blockers from the exception are copied onto the result, so the caller
                    // sees why the delete was stopped.
                    blocked.Blockers = ex.Blockers.ToList();
                    return blocked;
                }
                catch (ArgumentException ex)
                {
                    // Other exception types fall through to ForEach, which reports them as Failed
                    // rather than Refused.
                    return Result(article, "Refused", ex.Message);
                }
            });
        }

        public List<ArticleBulkResult> AddTag(IEnumerable<int> articleIds, int articleTagId, Guid correlationId)
        {
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                // Checking the existing tags first makes repeated calls report Unchanged instead
                // of adding the tag again.
                if (HasTag(article.ArticleId!.Value, articleTagId))
                {
                    return Result(article, "Unchanged", "Already has the tag.");
                }
                articleContext.AddArticleTag(article.ArticleId.Value, articleTagId, guid);
                return Result(article, "Tagged");
            });
        }

        public List<ArticleBulkResult> RemoveTag(IEnumerable<int> articleIds, int articleTagId, Guid correlationId)
        {
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                if (!HasTag(article.ArticleId!.Value, articleTagId))
                {
                    return Result(article, "Unchanged", "Does not have the tag.");
                }
                articleContext.RemoveArticleTag(article.ArticleId.Value, articleTagId, guid);
                return Result(article, "Untagged");
            });
        }

        public List<ArticleBulkResult> PurgeRevisions(IEnumerable<int> articleIds, int? keepNewest, Guid correlationId)
        {
            // Null is allowed and goes to Purge as null. A negative value throws before ForEach,
            // so no document is touched.
            if (keepNewest != null && keepNewest.Value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(keepNewest), "keepNewest must be 0 or more.");
            }
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                var removed = revisionManager.Purge(article.ArticleId!.Value, keepNewest, guid);
                // The wording follows the count: 1 gives "Removed 1 revision.", 0 gives "Removed 0
                // revisions." and 3 gives "Removed 3 revisions.".
                return Result(article, "RevisionsPurged", removed == 1 ? "Removed 1 revision." : $"Removed {removed} revisions.");
            });
        }

        public List<ArticleBulkResult> ApplyDocumentProfile(IEnumerable<int> articleIds, int documentProfileId, Guid correlationId)
        {
            var profile = articleManager.GetById(documentProfileId);
            // The target must exist, be of type DocumentProfile, have no parent and not be
            // deleted. Otherwise the whole call throws before any document is processed.
            if (profile == null || profile.DocumentType != ArticleDocumentType.DocumentProfile || profile.ParentId != null || profile.IsDeleted)
            {
                throw new ArgumentException("DocumentProfileId must reference a live Document Profile.", nameof(documentProfileId));
            }
            // One request object is built here and shared by every document in the batch.
            var request = new DocumentProfileCompositeSaveRequest()
            {
                ChangeDocumentProfile = true,
                DocumentProfileId = documentProfileId
            };
            return ForEach(articleIds, correlationId, (article, guid) =>
            {
                // Refusals are checked in order: shipped, profile, snippet, deleted. Only after
                // all of them does a document already on this profile count as Unchanged.
                if (ShippedDocumentException.IsShipped(article))
                {
                    return Result(article, "Refused", ShippedRefusal);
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
                    return Result(article, "Unchanged", "Already follows '" + profile.Title + "'.");
                }
                try
                {
                    compositeManager.SaveComposite(article.ArticleId!.Value, request, guid);
                    // The article passed here was loaded before the save, so the message names the
                    // profile it had before the change.
                    return Result(article, "ProfileApplied", DescribeProfileChange(article, profile));
                }
                catch (DanglingContentPartsException ex)
                {
                    // A DanglingContentPartsException leaves the document unchanged and is
                    // reported as Refused with the names of the parts, not as Failed.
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
            // The result looks like "'A' -> 'B'.". If the old profile cannot be loaded or has no
            // title it becomes "Profile #7 -> 'B'.", and with no old profile it becomes "No
            // profile -> 'B'.".
            var banner = "No profile";
            if (article.DocumentProfileId != null)
            {
                var current = articleManager.GetById(article.DocumentProfileId.Value);
                banner = current?.Title != null ? "'" + current.Title + "'" : $"Profile #{article.DocumentProfileId.Value}";
            }
            return banner + " -> '" + profile.Title + "'.";
        }

        private static string DescribeDangling(DanglingContentPartsException ex, Article profile)
        {
            // One part gives "section 'X'" and two give "sections 'X', 'Y'". An empty part list
            // leaves names empty, so the plain word "sections" is used.
            var names = string.Join(", ", ex.DanglingParts.Select(part => "'" + part.PartName + "'"));
            var what = ex.DanglingParts.Count == 1 ? "section" : "sections";
            var objects = names.Length > 0 ? what + " " + names : "sections";
            return $"Left unchanged: its {objects} have no place in '{profile.Title}'. Open the document, choose the profile there and decide where that text goes.";
        }

        private List<ArticleBulkResult> ForEach(IEnumerable<int> articleIds, Guid correlationId, Func<Article, Guid, ArticleBulkResult> action)
        {
            // Throws before GetGuid runs, so a null list produces no results at all.
            if (articleIds == null)
            {
                throw new ArgumentNullException(nameof(articleIds));
            }
            var guid = GetGuid(correlationId);
            var results = new List<ArticleBulkResult>();
            foreach (var articleId in articleIds.Distinct())
            {
                var article = articleManager.GetById(articleId);
                // Child documents count as not found, so bulk actions only apply to top-level
                // documents.
                if (article == null || article.ParentId != null)
                {
                    results.Add(new ArticleBulkResult { ArticleId = articleId, Status = "NotFound", Message = "No such document." });
                    continue;
                }
                try
                {
                    results.Add(action(article, guid));
                }
                catch (Exception ex)
                {
                    results.Add(Result(article, "Failed", ex.Message));
                }
            }
            return results;
        }

        private bool HasTag(int articleId, int articleTagId)
        {
            // Loads the document's full tag list and scans it for the tag id.
            return articleTagContext.SelectByArticleId(articleId, true).Any(tag => tag.ArticleTagId == articleTagId);
        }

        private static ArticleBulkResult Result(Article article, string status, string? message = null)
        {
            // ArticleId!.Value is safe here only because callers pass documents that were loaded
            // by id.
            return new ArticleBulkResult { ArticleId = article.ArticleId!.Value, Title = article.Title, Status = status, Message = message };
        }
    }
}
