/*
 * Builds an editable view of a profile-based article and saves edits back to it. Compose reads the
 * part definitions of the article's document profile, indexes the article's child content articles
 * by part id, and loads each referenced snippet article once. It then emits one composite part per
 * profile part, in the order the part query returns them. SaveContentParts writes only to the
 * profile's Content-kind parts, upserting each one inside a single TransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class DocumentProfileComposer : BaseManager
    {
        private readonly Articles articleContext;
        private readonly DocumentProfileParts partContext;

        public DocumentProfileComposer(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            this.articleContext = new Articles(databaseConnectionString, currentUser);
            this.partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
        }

        /// <summary>
        /// Delegates to the Article overload, so an id whose lookup yields null produces a null
        /// composite.
        /// </summary>
        public DocumentProfileComposite Compose(int articleId)
        {
            var article = this.articleContext.SelectById(articleId);
            return this.Compose(article);
        }

        public DocumentProfileComposite Compose(Article root)
        {
            // Returns null rather than throwing when the article lacks an id or a profile, so
            // callers must check the result. SaveContentParts throws for the same condition
            // instead.
            if (root == null || !root.ArticleId.HasValue || !root.DocumentProfileId.HasValue)
            {
                return null;
            }

            var profileId = root.DocumentProfileId.Value;
            // The profile parts decide which parts appear and in what order. If several child
            // articles share a PartId, only the first one the query returns is kept.
            var parts = this.partContext.SelectByProfileId(profileId);

            // Article-backed content parts (Kind=Content)
            var contentArticles = this.articleContext
                .SelectContentPartsByParent(root.ArticleId.Value)
                .Where(f => f.PartId.HasValue)
                .GroupBy(f => f.PartId.Value)
                .ToDictionary(g => g.Key, g => g.First());

            // Shared snippet articles (Kind=Snippet)
            var snippetArticleIds = parts
                .Where(p => p.Kind == DocumentProfilePartKind.Snippet && p.SnippetArticleId.HasValue)
                .Select(p => p.SnippetArticleId.Value)
                .Distinct();

            // Ids are distinct, so each snippet is fetched once. Snippets that are not found are
            // left out, and their parts end up with no content.
            var snippetArticles = new Dictionary<int, Article>();
            foreach (var id in snippetArticleIds)
            {
                var a = this.articleContext.SelectById(id);
                if (a != null)
                {
                    snippetArticles[id] = a;
                }
            }

            // Profile title
            var profileArticle = this.articleContext.SelectById(profileId);

            // The profile title comes from the article whose id equals the profile id. It stays
            // null if no such article exists.
            var composite = new DocumentProfileComposite
            {
                ArticleId = root.ArticleId.Value,
                DocumentProfileId = profileId,
                DocumentProfileTitle = profileArticle?.Title,
            };

            foreach (var part in parts)
            {
                // Reading DocumentProfilePartId.Value throws InvalidOperationException for a part
                // without an id.
                var compositePart = new DocumentProfileCompositePart
                {
                    DocumentProfilePartId = part.DocumentProfilePartId.Value,
                    Kind = part.Kind,
                    Name = part.Name,
                    SortOrder = part.SortOrder,
                };

                // Snippet parts are shared text and are marked read-only. A blank part name falls
                // back to the snippet's title.
                if (part.Kind == DocumentProfilePartKind.Snippet)
                {
                    compositePart.ReadOnly = true;
                    compositePart.SnippetArticleId = part.SnippetArticleId;
                    if (part.SnippetArticleId.HasValue && snippetArticles.TryGetValue(part.SnippetArticleId.Value, out var snip))
                    {
                        compositePart.SnippetSlug = snip.Slug;
                        compositePart.SnippetTitle = snip.Title;
                        compositePart.Content = snip.Content;
                        compositePart.ContentType = snip.ContentType;
                        if (string.IsNullOrWhiteSpace(compositePart.Name))
                        {
                            compositePart.Name = snip.Title;
                        }
                    }
                }
                else
                {
                    compositePart.ReadOnly = false;
                    // A content part with no saved child article gets empty Markdown and no
                    // ContentArticleId, so it shows as a blank, not-yet-created part.
                    if (contentArticles.TryGetValue(part.DocumentProfilePartId.Value, out var child))
                    {
                        compositePart.Content = child.Content;
                        compositePart.ContentType = child.ContentType;
                        compositePart.ContentArticleId = child.ArticleId;
                    }
                    else
                    {
                        compositePart.Content = string.Empty;
                        compositePart.ContentType = ArticleContentType.Markdown;
                    }
                }

                composite.Parts.Add(compositePart);
            }

            return composite;
        }

        public Article SaveContentParts(int articleId, List<DocumentProfileContentPartSave> contentParts, Guid correlationId)
        {
            var root = this.articleContext.SelectById(articleId);
            if (root == null || !root.ArticleId.HasValue || !root.DocumentProfileId.HasValue)
            {
                throw new ArgumentException("Article is not a profile-based Article.");
            }

            // Only Content-kind part ids are writable, which keeps snippet parts out of reach of
            // this method.
            var partIds = new HashSet<int>(
                this.partContext.SelectByProfileId(root.DocumentProfileId.Value)
                    .Where(p => p.Kind == DocumentProfilePartKind.Content && p.DocumentProfilePartId.HasValue)
                    .Select(p => p.DocumentProfilePartId.Value));

            var realCorrelationId = GetGuid(correlationId);

            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // A null list is treated as empty, so nothing is written and the scope still
                // completes.
                foreach (var save in contentParts ?? new List<DocumentProfileContentPartSave>())
                {
                    // Unknown part ids are silently skipped. For example, a save for part 7 is
                    // ignored when the profile's content parts are {3, 5}.
                    if (!partIds.Contains(save.PartId))
                    {
                        continue;
                    }

                    // Null content is stored as an empty string.
                    this.articleContext.UpsertContentPart(articleId, save.PartId, save.Content ?? string.Empty, save.ContentType, realCorrelationId);
                }

                // Complete runs only after every upsert returns. An exception leaves the scope
                // uncompleted, so disposing it rolls back any enlisted work.
                scope.Complete();
            }

            // Returns the article as loaded before the save, not a reloaded copy.
            return root;
        }
    }
}
