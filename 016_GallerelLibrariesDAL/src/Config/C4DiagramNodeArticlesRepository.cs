/*
 * Links articles to C4 diagram nodes through the shared entity-in-article link storage of the base
 * class, and finds articles that could be linked. Reading and manual insertion go through base
 * methods with the entity type set to C4 diagram node. Both candidate queries open a connection,
 * skip articles already linked to the node, then reuse that connection to attach tag names in a
 * second query. Two more queries go from an article to the non-deleted diagrams holding its linked
 * nodes, and from a diagram to the active articles linked to its nodes.
 */
namespace Gallerel.Libraries.DAL.Config;

using Dapper;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using System.Data.Common;

/// <summary>
/// Repository for C4 diagram node article links — a thin repository that uses
/// the unified <c>RepositoryEntitiesInArticles</c> table with EntityType=11 (C4DIAGRAMNODE).
/// </summary>
public class C4DiagramNodeArticlesRepository : RepositoryEntitiesInArticles,
    IC4DiagramNodeArticlesRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramNodeArticlesRepository"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public C4DiagramNodeArticlesRepository(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <inheritdoc />
    public virtual async Task<List<C4NodeArticleLinkModel>> SelectByC4DiagramNodeIdAsync(int c4DiagramNodeId)
    {
        // Fetches the generic link rows filtered by the C4 node entity type and this node id.
        var links = await this.SelectByEntityAsync(
            ArticleLinkEntityType.C4DiagramNode,
            c4DiagramNodeId);

        // Maps each generic row onto the node-specific model, turning a null title into an empty
        // string and a null content type into 0.
        return [.. links.Select(l => new C4NodeArticleLinkModel
        {
            C4DiagramNodeArticleId = l.RepositoryEntityInArticleId,
            C4DiagramNodeId = l.EntityId,
            ArticleId = l.ArticleId,
            ArticleTitle = l.ArticleTitle ?? string.Empty,
            ContentType = (byte)(l.ContentType ?? 0)
        })];
    }

    /// <inheritdoc />
    public virtual async Task<int> InsertAsync(int c4DiagramNodeId, int articleId, Guid correlationId)
    {
        // Calls the base overload with the article id first and the node as the entity, marked as
        // a manual link, and returns whatever that overload returns.
        return await this.InsertAsync(
            articleId,
            ArticleLinkEntityType.C4DiagramNode,
            c4DiagramNodeId,
            C4LinkOriginType.Manual,
            correlationId);
    }

    /// <summary>
    /// Selects candidate document articles whose tags overlap with the provided tag set
    /// and which are not already linked to the C4 node. Returns up to <paramref name="limit"/> candidates,
    /// each enriched with their tag names.
    /// </summary>
    public virtual async Task<List<C4NodeArticleCandidateModel>> SelectCandidatesByTagsAsync(
        IEnumerable<int> tagIds,
        int c4DiagramNodeId,
        int limit)
    {
        // Materialises the sequence once, so it is enumerated a single time for the count and for
        // the parameter list that Dapper expands into the IN clause.
        var tagIdList = tagIds.ToList();
        // With no tags nothing can overlap, so no connection is opened and an empty list is
        // returned.
        if (tagIdList.Count == 0)
        {
            return [];
        }

        using var connection = this.CreateConnection();

        // DISTINCT is needed because the tag join yields one row per matching tag, so an article
        // carrying two of the given tags would otherwise appear twice and use up two of the limit
        // slots. Only active, non-deleted, top-level (no parent) articles of the document type
        // qualify, with the highest ids first.
        var candidates = (await connection.QueryAsync<C4NodeArticleCandidateModel>(@"
                SELECT DISTINCT TOP (@limit)
                       A.[ArticleId],
                       A.[Title]
                FROM [Articles] A WITH (NOLOCK)
                INNER JOIN [ArticleTagsInArticles] ATA WITH (NOLOCK) ON ATA.[ArticleId] = A.[ArticleId]
                WHERE ATA.[ArticleTagId] IN @tagIds
                  AND A.[IsDeleted] = 0
                  AND A.[IsActive] = 1
                  AND A.[ParentId] IS NULL
                  AND A.[DocumentType] = @documentType
                  AND A.[ArticleId] NOT IN (
                                            SELECT NA.[ArticleId] FROM [RepositoryEntitiesInArticles] NA WHERE NA.[EntityType] = @nodeEntityType AND NA.[EntityId] = @nodeId
                  )
                ORDER BY A.[ArticleId] DESC",
            new
            {
                tagIds = tagIdList,
                limit,
                documentType = (byte)ArticleDocumentType.Document,
                nodeEntityType = (byte)ArticleLinkEntityType.C4DiagramNode,
                nodeId = c4DiagramNodeId
            })).ToList();

        // Reuses the still-open connection for the tag lookup, before the using declaration
        // disposes it at method exit.
        return await PopulateCandidateTagsAsync(connection, candidates);
    }

    /// <summary>
    /// Selects the most recent document articles (highest id first),
    /// excluding those already linked to the node, each enriched with their tag names.
    /// </summary>
    public virtual async Task<List<C4NodeArticleCandidateModel>> SelectRecentCandidatesAsync(
        int c4DiagramNodeId,
        int limit)
    {
        // Applies the same article filters and link exclusion as the tag-based query, but there is
        // no join, so each article appears once without DISTINCT.
        using var connection = this.CreateConnection();

        var candidates = (await connection.QueryAsync<C4NodeArticleCandidateModel>(@"
                SELECT TOP (@limit)
                       A.[ArticleId],
                       A.[Title]
                FROM [Articles] A WITH (NOLOCK)
                WHERE A.[IsDeleted] = 0
                  AND A.[IsActive] = 1
                  AND A.[ParentId] IS NULL
                  AND A.[DocumentType] = @documentType
                  AND A.[ArticleId] NOT IN (
                                            SELECT NA.[ArticleId] FROM [RepositoryEntitiesInArticles] NA WHERE NA.[EntityType] = @nodeEntityType AND NA.[EntityId] = @nodeId
                  )
                ORDER BY A.[ArticleId] DESC",
            new
            {
                limit,
                documentType = (byte)ArticleDocumentType.Document,
                nodeEntityType = (byte)ArticleLinkEntityType.C4DiagramNode,
                nodeId = c4DiagramNodeId
            })).ToList();

        return await PopulateCandidateTagsAsync(connection, candidates);
    }

    /// <summary>
    /// Returns distinct C4 diagrams that contain a node linked to the given article.
    /// </summary>
    public virtual async Task<List<(int C4DiagramId, string Name)>> SelectDiagramsByArticleIdAsync(int articleId)
    {
        // Selected columns are aliased DiagramId and DiagramName, while the method returns
        // C4DiagramId and Name; value tuples convert by position, so the names do not have to
        // match.
        using var connection = this.CreateConnection();

        // The entity type test sits in the join condition, so only node links can match node ids.
        // DISTINCT collapses several linked nodes in one diagram into a single row, and diagrams
        // in the deleted state are excluded.
        return [.. await connection.QueryAsync<(int DiagramId, string DiagramName)>(@"
                SELECT DISTINCT D.[C4DiagramId] AS DiagramId, D.[Name] AS DiagramName
                FROM [RepositoryEntitiesInArticles] NA WITH (NOLOCK)
                    INNER JOIN [C4DiagramNodes] N WITH (NOLOCK) ON NA.[EntityType] = @nodeEntityType AND N.[C4DiagramNodeId] = NA.[EntityId]
                    INNER JOIN [C4Diagrams] D WITH (NOLOCK) ON D.[C4DiagramId] = N.[C4DiagramId]
                WHERE NA.[ArticleId] = @articleId
                  AND D.[DiagramState] <> @deletedState",
            new
            {
                articleId,
                deletedState = (int)C4DiagramState.Deleted,
                nodeEntityType = (byte)ArticleLinkEntityType.C4DiagramNode
            })];
    }

    /// <summary>
    /// Returns distinct articles linked to C4 nodes within the given diagram.
    /// </summary>
    public virtual async Task<List<(int ArticleId, string Title)>> SelectArticlesByDiagramIdAsync(int diagramId)
    {
        using var connection = this.CreateConnection();

        // Returns each active, non-deleted article once even when several nodes of the diagram
        // link to it; the diagram's state is not checked here.
        return [.. await connection.QueryAsync<(int ArticleId, string Title)>(@"
                SELECT DISTINCT A.[ArticleId], A.[Title] AS ArticleTitle
                FROM [RepositoryEntitiesInArticles] NA WITH (NOLOCK)
                INNER JOIN [C4DiagramNodes] N WITH (NOLOCK) ON NA.[EntityType] = @nodeEntityType AND N.[C4DiagramNodeId] = NA.[EntityId]
                INNER JOIN [Articles] A WITH (NOLOCK) ON A.[ArticleId] = NA.[ArticleId]
                WHERE N.[C4DiagramId] = @diagramId
                  AND A.[IsDeleted] = 0
                  AND A.[IsActive] = 1",
            new
            {
                diagramId,
                nodeEntityType = (byte)ArticleLinkEntityType.C4DiagramNode
            })];
    }

    /// <summary>
    /// Loads the tag names of all candidates in one extra query instead of one query per article.
    /// For example, candidates 42 and 17 with tag rows (42, "api") and (42, "auth") give 42 the
    /// tags ["api", "auth"] and give 17 an empty list.
    /// </summary>
    private static async Task<List<C4NodeArticleCandidateModel>> PopulateCandidateTagsAsync(
        DbConnection connection,
        List<C4NodeArticleCandidateModel> candidates)
    {
        // An empty candidate list is returned as is, with no tag query.
        if (candidates.Count == 0)
        {
            return candidates;
        }

        var articleIds = candidates.Select(c => c.ArticleId).ToList();

        // Tags marked deleted are left out, so an article whose only tags are deleted gets an
        // empty list.
        var tagRows = await connection.QueryAsync<(int ArticleId, string TagName)>(@"
                SELECT ATA.[ArticleId],
                       AT.[Name] AS TagName
                FROM [ArticleTagsInArticles] ATA WITH (NOLOCK)
                INNER JOIN [ArticleTags] AT WITH (NOLOCK) ON AT.[ArticleTagId] = ATA.[ArticleTagId]
                WHERE ATA.[ArticleId] IN @articleIds
                  AND AT.[IsDeleted] = 0",
            new { articleIds });

        var tagLookup = tagRows
            .GroupBy(r => r.ArticleId)
            .ToDictionary(g => g.Key, g => g.Select(r => r.TagName).ToList());

        // Builds new instances that copy only the id and title from the query results, keeping the
        // original candidate order and therefore the highest-id-first order from the SQL.
        return [.. candidates.Select(c => new C4NodeArticleCandidateModel
        {
            ArticleId = c.ArticleId,
            Title = c.Title,
            Tags = tagLookup.TryGetValue(c.ArticleId, out var tags) ? tags : []
        })];
    }
}
