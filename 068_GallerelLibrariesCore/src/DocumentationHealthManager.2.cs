/*
 * Builds the documentation health report by combining three sources of findings: the stale and
 * other article checks queried from the database, a scan of article content for broken references,
 * and links to repository entities that no longer exist. GetFindings picks the sources from the
 * requested rule, then filters and sorts the combined list. The reference scan resolves each token
 * through an IDocumentReferenceTargets wrapped in a per-scan cache. That scan is static and takes
 * its targets as a parameter, so it can run on any documents and any target implementation.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    public class DocumentationHealthManager : BaseManager
    {
        /// <summary>
        /// Used whenever the ArticleStaleDays system parameter is missing, not an integer, zero or
        /// negative, or fails to load.
        /// </summary>
        public const int DefaultStaleDays = 180;

        private readonly Articles articleContext;
        private readonly RepositoryEntitiesInArticles linkContext;
        private readonly SystemParameterManager systemParameters;
        private readonly IDocumentReferenceTargets targets;

        /// <summary>
        /// The two-argument constructor wires in DAL-backed reference targets; the three-argument
        /// one accepts any implementation.
        /// </summary>
        public DocumentationHealthManager(string databaseConnectionString, string currentUser)
            : this(databaseConnectionString, currentUser, new DalDocumentReferenceTargets(databaseConnectionString, currentUser))
        {
        }

        public DocumentationHealthManager(string databaseConnectionString, string currentUser, IDocumentReferenceTargets targets)
            : base(databaseConnectionString, currentUser)
        {
            this.articleContext = new Articles(databaseConnectionString, currentUser);
            this.linkContext = new RepositoryEntitiesInArticles(databaseConnectionString, currentUser);
            this.systemParameters = new SystemParameterManager(databaseConnectionString, currentUser);
            this.targets = targets ?? throw new ArgumentNullException(nameof(targets));
        }

        public List<DocumentationHealthFinding> GetFindings(
            DocumentationHealthRule? rule = null,
            ArticleDocumentType? documentType = null)
        {
            var findings = new List<DocumentationHealthFinding>();

            // The database health query runs for no rule or for any rule other than the two
            // computed here; its rows are later narrowed to the requested rule by the final
            // filter.
            if (rule == null || (rule != DocumentationHealthRule.BrokenReference &&
                rule != DocumentationHealthRule.OrphanLink))
            {
                findings.AddRange(this.articleContext.SelectDocumentationHealth(this.GetStaleDays()));
            }

            if (rule == null || rule == DocumentationHealthRule.BrokenReference)
            {
                // Content rows are grouped by ArticleId and merged into the first row of each
                // group, joined by blank lines. For example, three rows for article 7 holding "a",
                // "b" and "c" become one Article whose Content is "a\n\nb\n\nc". This replaces
                // that first row's Content, and because the projection is lazy, the merging
                // happens while ScanBrokenReferences enumerates it.
                var referenceContent = System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.GroupBy(
                        this.articleContext.SelectReferenceContent(), article => article.ArticleId),
                    group =>
                    {
                        var merged = System.Linq.Enumerable.First(group);
                        merged.Content = string.Join("\n\n", System.Linq.Enumerable.Select(group, section => section.Content));
                        return merged;
                    });

                findings.AddRange(ScanBrokenReferences(referenceContent, this.targets));
            }

            if (rule == null || rule == DocumentationHealthRule.OrphanLink)
            {
                findings.AddRange(ToOrphanLinkFindings(this.linkContext.SelectOrphans()));
            }

            // The rule and document type filters apply to every source, and the result is sorted
            // by rule and then by title ignoring case.
            return findings
                .Where(f => !rule.HasValue || f.Rule == rule.Value)
                .Where(f => !documentType.HasValue || f.DocumentType == documentType.Value)
                .OrderBy(f => f.Rule)
                .ThenBy(f => f.Title, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public static System.Collections.Generic.IEnumerable<DocumentationHealthFinding> ToOrphanLinkFindings(
            System.Collections.Generic.IEnumerable<RepositoryEntityInArticle> orphans)
        {
            // A null DocumentType becomes 0, and Changed and Created both take the link's Created
            // time. The projection is lazy and runs when the caller enumerates it.
            return System.Linq.Enumerable.Select(orphans, link => new DocumentationHealthFinding
            {
                Rule = DocumentationHealthRule.OrphanLink,
                ArticleId = link.ArticleId,
                Title = link.ArticleTitle,
                Slug = link.ArticleSlug,
                DocumentType = link.DocumentType ?? 0,
                Detail = $"Linked {link.EntityType} {link.EntityId} no longer exists",
                Changed = link.Created,
                Created = link.Created,
                LinkId = link.RepositoryEntityInArticleId,
                LinkEntityType = link.EntityType,
                LinkEntityId = link.EntityId
            });
        }

        /// <summary>
        /// Core of the broken-reference rule: classifies every reference token
        /// found in the given documents against the supplied on-demand reference targets,
        /// returning one finding per broken reference. Deleted and wrong-type targets are
        /// both reported as broken.
        /// </summary>
        public static System.Collections.Generic.List<DocumentationHealthFinding> ScanBrokenReferences(
            System.Collections.Generic.IEnumerable<Article> documents, IDocumentReferenceTargets targets)
        {
            System.ArgumentNullException.ThrowIfNull(targets);
            // A fresh cache is created for each scan, so repeated tokens are looked up once per
            // call and results never carry over between scans.
            var resolver = new MemoizedDocumentReferenceTargets(targets);
            var findings = new System.Collections.Generic.List<DocumentationHealthFinding>();

            foreach (var document in documents ?? System.Array.Empty<Article>())
            {
                // Null documents, documents without an id and documents with empty content are
                // skipped; a null documents sequence counts as empty.
                if (document?.ArticleId == null || string.IsNullOrEmpty(document.Content))
                {
                    continue;
                }

                foreach (var reference in ArticleReferenceTokens.ExtractReferences(document.Content))
                {
                    // Each non-resolved occurrence adds its own finding, so a token repeated in
                    // one document is reported each time, even though the cache saves the repeat
                    // lookups. An Image token "logo.png" with status Missing yields "Broken image
                    // reference 'logo.png' (not found)".
                    var status = Resolve(reference, resolver);
                    if (status == ReferenceTargetStatus.Resolved)
                    {
                        continue;
                    }

                    findings.Add(new DocumentationHealthFinding
                    {
                        Rule = DocumentationHealthRule.BrokenReference,
                        ArticleId = document.ArticleId.Value,
                        Title = document.Title,
                        Slug = document.Slug,
                        DocumentType = document.DocumentType,
                        Detail = $"Broken {reference.Kind.ToString().ToLowerInvariant()} reference '{reference.Token}' " +
                                 $"({Describe(status)})",
                        Changed = document.Changed,
                        Created = document.Created
                    });
                }
            }

            return findings;
        }

        private static ReferenceTargetStatus Resolve(ArticleReference reference, IDocumentReferenceTargets targets)
        {
            // A kind with no matching arm is reported Missing without any lookup.
            return reference.Kind switch
            {
                ArticleReferenceKind.Snippet => targets.Snippet(reference.Token),
                ArticleReferenceKind.Article => targets.Article(reference.Token),
                ArticleReferenceKind.Image => targets.Image(reference.Token),
                ArticleReferenceKind.File => targets.File(reference.Token),
                ArticleReferenceKind.Icon => targets.Icon(reference.Token),
                _ => ReferenceTargetStatus.Missing,
            };
        }

        /// <summary>
        /// "ok" is the fallback text for Resolved and any other value.
        /// </summary>
        private static string Describe(ReferenceTargetStatus status) => status switch
        {
            ReferenceTargetStatus.Missing => "not found",
            ReferenceTargetStatus.Deleted => "target is deleted",
            ReferenceTargetStatus.WrongType => "wrong item type",
            _ => "ok",
        };

        private int GetStaleDays()
        {
            try
            {
                var parameter = this.systemParameters.GetByKey(SystemParameterKeys.ArticleStaleDays);
                // For example, "90" gives 90, while "0", "-5", "abc" or a missing parameter all
                // give 180.
                return int.TryParse(parameter?.Value, out var days) && days > 0 ? days : DefaultStaleDays;
            }
            catch (Exception)
            {
                return DefaultStaleDays;
            }
        }

        // Memoizes per-scan lookup results so each distinct (kind, token) round-trip happens once.
        private sealed class MemoizedDocumentReferenceTargets : IDocumentReferenceTargets
        {
            private readonly IDocumentReferenceTargets inner;
            private readonly Dictionary<string, ReferenceTargetStatus> cache = new(StringComparer.OrdinalIgnoreCase);

            public MemoizedDocumentReferenceTargets(IDocumentReferenceTargets inner)
            {
                this.inner = inner;
            }

            public ReferenceTargetStatus Snippet(string token) => this.Get(ArticleReferenceKind.Snippet, token, this.inner.Snippet);
            public ReferenceTargetStatus Article(string token) => this.Get(ArticleReferenceKind.Article, token, this.inner.Article);
            public ReferenceTargetStatus Image(string token) => this.Get(ArticleReferenceKind.Image, token, this.inner.Image);
            public ReferenceTargetStatus File(string token) => this.Get(ArticleReferenceKind.File, token, this.inner.File);
            public ReferenceTargetStatus Icon(string token) => this.Get(ArticleReferenceKind.Icon, token, this.inner.Icon);

            private ReferenceTargetStatus Get(ArticleReferenceKind kind, string token, Func<string, ReferenceTargetStatus> lookup)
            {
                // The key joins the kind name and the token, and the dictionary compares keys
                // ignoring case, so tokens differing only in letter case share one lookup and its
                // result.
                var key = kind.ToString() + ":" + token;
                if (!this.cache.TryGetValue(key, out var status))
                {
                    status = lookup(token);
                    this.cache[key] = status;
                }

                return status;
            }
        }
    }
}
