/*
 * Finds the documents downstream of a root with a breadth-first walk over its relations. GetImpact
 * loads the root, picks a display name and passes ArticleManager.GetRelations to the static Walk,
 * which accepts any relation lookup. Walk follows only outgoing, live relations. It reports each
 * document once, at the depth and path of the first route that reaches it. It does not follow
 * documents reached over snippet or profile relations.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core;

/// <summary>
/// One document reached from the root through the relation graph.
/// </summary>
public sealed class ArticleImpactEntry
{
    public int ArticleId { get; set; }

    public string? Title { get; set; }

    public string? Slug { get; set; }

    public ArticleDocumentType DocumentType { get; set; }

    /// <summary>Number of links from the root to this document.</summary>
    public int Depth { get; set; }

    /// <summary>The kind of relation that reached this document.</summary>
    public ArticleRelationKind Kind { get; set; }

    /// <summary>True for a document reached over an advisory relation; its own relations are not followed.</summary>
    public bool Advisory { get; set; }

    /// <summary>Title path from the root, inclusive at both ends.</summary>
    public List<string> Path { get; set; } = new();
}

/// <summary>
/// Computes the downstream impact of a document: every document that would be affected if it changed.
/// </summary>
public class ArticleImpactManager : BaseManager
{
    /// <summary>Default number of links away from the root.</summary>
    public const int DefaultDepth = 6;

    /// <summary>Hard ceiling on the depth a caller may ask for.</summary>
    public const int MaxDepth = 10;

    private readonly ArticleManager articleManager;

    public ArticleImpactManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
    {
        this.articleManager = new ArticleManager(databaseConnectionString, currentUser);
    }

    /// <summary>Impact of the document with the given id: every document that would be affected if it changed.</summary>
    public List<ArticleImpactEntry> GetImpact(int articleId, int? depth = null)
    {
        return GetImpact(this.articleManager.GetById(articleId), depth);
    }

    /// <summary>Impact of the given document: every document that would be affected if it changed.</summary>
    public List<ArticleImpactEntry> GetImpact(Article? root, int? depth = null)
    {
        // A null root or one without an id yields an empty list; the root's display name falls
        // back from title to slug to the id.
        return root?.ArticleId is not { } articleId
            ? new List<ArticleImpactEntry>()
            : Walk(articleId, root.Title ?? root.Slug ?? articleId.ToString(), depth, this.articleManager.GetRelations);
    }

    /// <summary>
    /// Walks outgoing relations breadth-first from the root, up to the given depth, and returns every reachable document once. A document reached
    /// over an advisory relation is reported as <see cref="ArticleImpactEntry.Advisory"/> and nothing reachable from it is followed.
    /// </summary>
    public static List<ArticleImpactEntry> Walk(int rootId, string rootTitle, int? depth, Func<int, IEnumerable<ArticleRelation>> relations)
    {
        ArgumentNullException.ThrowIfNull(relations);
        // Example: null gives 6, zero or a negative value gives 1, and 25 gives 10.
        var maxDepth = Math.Clamp(depth ?? DefaultDepth, 1, MaxDepth);
        var entries = new List<ArticleImpactEntry>();
        // The root is marked visited up front, so a relation leading back to it is skipped.
        var visited = new HashSet<int> { rootId };
        var queue = new Queue<(int NodeId, int Depth, List<string> Path)>();
        queue.Enqueue((rootId, 0, new List<string> { rootTitle }));
        while (queue.Count > 0)
        {
            var (nodeId, nodeDepth, path) = queue.Dequeue();
            // A null relation list is treated as empty.
            foreach (var relation in relations(nodeId) ?? [])
            {
                // visited.Add both tests and marks a document, so a document reached twice keeps
                // its first entry. Breadth-first order makes that entry the shallowest, but if it
                // was reached over an advisory relation it is never followed, even when a later
                // relation would reach it otherwise.
                if (relation == null || relation.Direction != ArticleRelationDirection.Outgoing || relation.IsDeleted || !visited.Add(relation.ArticleId))
                {
                    continue;
                }

                var advisory = relation.Kind is ArticleRelationKind.UsesSnippet or ArticleRelationKind.UsesDocumentProfile;
                // Each entry gets its own copy of the parent's path, so siblings never share or
                // alter one list.
                var entryPath = new List<string>(path) { relation.Title ?? relation.Slug ?? relation.ArticleId.ToString() };
                entries.Add(new ArticleImpactEntry
                {
                    ArticleId = relation.ArticleId,
                    Title = relation.Title,
                    Slug = relation.Slug,
                    DocumentType = relation.DocumentType,
                    Depth = nodeDepth + 1,
                    Kind = relation.Kind,
                    Advisory = advisory,
                    Path = entryPath,
                });
                // Example: with maxDepth 2, the root's targets at depth 1 are queued, while their
                // targets at depth 2 are reported but not queued, so nothing deeper is reached.
                if (!advisory && nodeDepth + 1 < maxDepth)
                {
                    queue.Enqueue((relation.ArticleId, nodeDepth + 1, entryPath));
                }
            }
        }

        return entries;
    }
}
