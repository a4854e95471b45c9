namespace Gallerel.Libraries.Core
{
    using Gallerel.Libraries.Model.Config;

    /// <summary>
    /// Walks the inbound <see cref="ArticleRelationDirection.Incoming"/> relation graph of one
    /// config article per ADR-0036 §6: the inverse of the outbound edges. A child or a client that
    /// relies on the root is an incoming edge; so is a consumer depending on the ERP system the root
    /// describes ("which interfaces break if this system changes"). Pure derived read over
    /// <see cref="ArticleManager.GetRelations"/> - no new storage - so cycles and leaves follow the
    /// relation graph. Pass-through / capability consumers are surfaced advisory per the migration
    /// DR-6, so the walk reports them but does not traverse past them.
    /// </summary>
    public class ArticleImpactManager : Interfaces.BaseManager
    {
        public const int DefaultDepth = 6;
        public const int MaxDepth = 10;

        private readonly ArticleManager articleManager;
        public ArticleImpactManager(string databaseConnectionString, string currentUser)
            : base(databaseConnectionString, currentUser)
        {
            this.articleManager = new ArticleManager(databaseConnectionString, currentUser);
        }

        public List<ArticleImpactEntry> GetImpact(int articleId, int? depth = null)
            => this.GetImpact(this.articleManager.GetById(articleId), depth);

        /// <summary>
        /// Walks the inbound relation graph of <paramref name="root"/> breadth-first up to
        /// <paramref name="depth"/> hops (default 6), reading the relations from the database.
        /// </summary>
        public List<ArticleImpactEntry> GetImpact(Article root, int? depth = null)
        {
            // A null root or one without an id gives an empty list rather than an exception.
            int? rootId = root?.ArticleId;
            if (!rootId.HasValue)
            {
                return new List<ArticleImpactEntry>();
            }

            var id = rootId.Value;
            return Walk(id, root.Title ?? root.Slug ?? id.ToString(), depth, this.articleManager.GetRelations);
        }

        /// <summary>
        /// The walk itself, over an injected relation source - the database path is just
        /// <c>articleManager.GetRelations</c>. <paramref name="depth"/> clamps to
        /// 1..<see cref="MaxDepth"/>; a null depth uses <see cref="DefaultDepth"/>.
        /// </summary>
        public static List<ArticleImpactEntry> Walk(int rootId, string rootTitle, int? depth, Func<int, IEnumerable<ArticleRelation>> relations)
        {
            ArgumentNullException.ThrowIfNull(relations);

            // Example: a null depth gives 6, 0 or less gives 1, and 15 gives 10, so the walk
            // always covers at least one hop and never more than ten.
            var maxDepth = Math.Clamp(depth ?? DefaultDepth, 1, MaxDepth);
            var entries = new List<ArticleImpactEntry>();
            // The root is seeded as visited, so a cycle leading back to it is never reported as an
            // entry, and each article appears at most once, at its shallowest depth.
            var visited = new HashSet<int> { rootId };
            var queue = new Queue<(int Id, int D, List<string> Path)>();
            // Each queue item carries its own title path from the root, and a child copies that
            // path before appending, so sibling branches never share a list.
            queue.Enqueue((rootId, 0, new List<string> { rootTitle }));
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                // A null relation list is treated as empty, so a leaf or an unknown id simply adds
                // nothing.
                foreach (var rel in relations(node.Id) ?? Array.Empty<ArticleRelation>())
                {
                    // Only live incoming edges count. The visited check runs last, so a deleted or
                    // outgoing edge never marks an article as seen.
                    if (rel == null || rel.Direction != ArticleRelationDirection.Incoming || rel.IsDeleted || !visited.Add(rel.ArticleId))
                    {
                        continue;
                    }

                    // Pass-through and capability consumers are reported but never expanded, so
                    // anything reachable only through them stays out of the result.
                    var advisory = rel.Kind == ArticleRelationKind.PassThrough || rel.Kind == ArticleRelationKind.Capability;
                    var path = new List<string>(node.Path) { rel.Title ?? rel.Slug ?? rel.ArticleId.ToString() };
                    entries.Add(new ArticleImpactEntry
                    {
                        ArticleId = rel.ArticleId,
                        Title = rel.Title,
                        Slug = rel.Slug,
                        DocumentType = rel.DocumentType,
                        Depth = node.D + 1,
                        Kind = rel.Kind,
                        Advisory = advisory,
                        Path = path,
                    });
                    // Example: with a maxDepth of 1, only direct dependents are listed and none
                    // are queued, because 0 + 1 is not less than 1.
                    if (!advisory && node.D + 1 < maxDepth)
                    {
                        queue.Enqueue((rel.ArticleId, node.D + 1, path));
                    }
                }
            }

            return entries;
        }
    }
}
