/*
 * Reads and writes the rows that link an article to a typed entity. Most calls run
 * cnfg_RepositoryEntitiesInArticle_* stored procedures through the DataAccess base helpers, and a
 * few run inline SQL over a connection opened per call. Insert and SelectByArticle each share one
 * parameter builder between their sync and async forms, so both forms send identical parameters to
 * the same procedure. Writes also send the constructor's currentUser as @domainUser and the
 * caller's correlation id. Enum values always travel as single bytes.
 */
using System.Data;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using ArticleLinkEntityType = Gallerel.Libraries.Model.Config.Types.ArticleLinkEntityType;
using C4LinkOriginType = Gallerel.Libraries.Model.Config.Types.C4LinkOriginType;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Repository of <see cref="Gallerel.Libraries.Model.Config.RepositoryEntityInArticle"/> - the link between a
/// knowledge-base article and something it documents. A row is (ArticleId, EntityType, EntityId) together with
/// the origin of the link (how it was created).
/// </summary>
public class RepositoryEntitiesInArticles(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Links an article to an entity.
    /// </summary>
    public virtual Task<int> InsertAsync(int articleId, ArticleLinkEntityType entityType, int entityId, C4LinkOriginType linkOrigin, Guid correlationId)
        => ExecuteScalarAsync<int>(InsertParameters(articleId, entityType, entityId, linkOrigin, correlationId), "cnfg_RepositoryEntitiesInArticle_Insert");

    /// <inheritdoc cref="InsertAsync(int, ArticleLinkEntityType, int, C4LinkOriginType, Guid)"/>
    public virtual void Insert(int articleId, ArticleLinkEntityType entityType, int entityId, C4LinkOriginType linkOrigin, Guid correlationId)
        => Execute(InsertParameters(articleId, entityType, entityId, linkOrigin, correlationId), "cnfg_RepositoryEntitiesInArticle_Insert");

    /// <summary>Removes a link row by id.</summary>
    public virtual Task DeleteAsync(int repositoryEntityInArticleId, Guid correlationId)
    {
        // Deletes by row id, whereas the sync Delete sends the (article, type, entity) triple to
        // the same procedure.
        var parameters = new DynamicParameters();
        parameters.Add("@repositoryEntityInArticleId", repositoryEntityInArticleId);
        // currentUser is the primary-constructor argument, so every write from this instance is
        // sent under the identity it was built with.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return ExecuteAsync(parameters, "cnfg_RepositoryEntitiesInArticle_Delete");
    }

    /// <summary>Removes the link for an (article, entity) pair.</summary>
    public virtual void Delete(int articleId, ArticleLinkEntityType entityType, int entityId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@articleId", articleId);
        // DbType.Byte sends the enum's numeric value as a SqlClient tinyint rather than as its
        // name or as an int.
        parameters.Add("@entityType", (byte)entityType, DbType.Byte);
        parameters.Add("@entityId", entityId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        Execute(parameters, "cnfg_RepositoryEntitiesInArticle_Delete");
    }

    /// <summary>Lists the entities linked from an article, optionally limited to one entity type.</summary>
    public virtual Task<List<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>> SelectByArticleAsync(int articleId, ArticleLinkEntityType? entityType = default)
        => QueryAsync<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(SelectByArticleParameters(articleId, entityType), "cnfg_RepositoryEntitiesInArticle_SelectByArticle");

    /// <inheritdoc cref="SelectByArticleAsync"/>
    public virtual List<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle> SelectByArticle(int articleId, ArticleLinkEntityType? entityType = default)
        => QueryLight<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(SelectByArticleParameters(articleId, entityType), "cnfg_RepositoryEntitiesInArticle_SelectByArticle");

    /// <summary>
    /// Static because it needs no instance state.
    /// </summary>
    private static DynamicParameters SelectByArticleParameters(int articleId, ArticleLinkEntityType? entityType)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@articleId", articleId);
        // A missing type is still sent, as a typed NULL byte, so the procedure always receives
        // @entityType; for example, null gives NULL and a given type gives its byte value.
        parameters.Add("@entityType", entityType.HasValue ? (byte)entityType.Value : null, DbType.Byte);
        return parameters;
    }

    /// <summary>Lists the articles that document a given entity.</summary>
    public virtual Task<List<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>> SelectByEntityAsync(ArticleLinkEntityType entityType, int entityId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@entityType", (byte)entityType, DbType.Byte);
        parameters.Add("@entityId", entityId);

        return QueryAsync<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(parameters, "cnfg_RepositoryEntitiesInArticle_SelectByEntity");
    }

    /// <summary>
    /// The article-link count for each of <paramref name="entityIds"/> in one query.
    /// <paramref name="linkVisibility"/> filters which links are counted.
    /// </summary>
    public virtual Task<List<Gallerel.Libraries.Model.Config.ArticleLinkCount>> SelectCountsByEntitiesAsync(ArticleLinkEntityType entityType, IEnumerable<int> entityIds, Gallerel.Libraries.Model.Config.ArticleLinkVisibility? linkVisibility = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@entityType", (byte)entityType, DbType.Byte);
        // All ids go to the procedure as one table parameter named entityIds, so the counts for
        // any number of entities take a single round trip.
        IdArrayTableType.AddIdTable(parameters, entityIds, "entityIds");
        // The visibility filter is added by the shared helper, which also receives a null filter
        // unchanged.
        ArticleLinkVisibilityParameters.AddArticleLinkVisibility(parameters, linkVisibility);

        return QueryAsync<Gallerel.Libraries.Model.Config.ArticleLinkCount>(parameters, "cnfg_RepositoryEntitiesInArticle_SelectCountsByEntities");
    }

    /// <summary>Selects a link by id (null if missing).</summary>
    public virtual async Task<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle?> SelectByIdAsync(int repositoryEntityInArticleId)
    {
        // Inline SQL rather than a procedure; QueryFirstOrDefaultAsync yields null when no row has
        // the id.
        using var connection = CreateConnection();
        return await connection.QueryFirstOrDefaultAsync<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(
            @"SELECT [RepositoryEntityInArticleId], [ArticleId], [EntityType], [EntityId], [LinkOrigin], [CreatedBy], [Created] FROM [dbo].[RepositoryEntitiesInArticles] WHERE [RepositoryEntityInArticleId] = @id",
            new { id = repositoryEntityInArticleId });
    }

    /// <summary>
    /// Resolves the C4 diagram set id of each of the given C4 diagram ids (batch; one query).
    /// </summary>
    public virtual async Task<Dictionary<int, int>> SelectC4DiagramSetIdsAsync(IEnumerable<int> c4DiagramIds)
    {
        // A null argument is treated as empty, and duplicates are removed before Dapper expands IN
        // @ids into one parameter per element: [3, 3, 5] becomes @ids1 and @ids2.
        var ids = (c4DiagramIds ?? Array.Empty<int>()).Distinct().ToList();
        // An empty list returns an empty dictionary without opening a connection.
        if (ids.Count == 0)
        {
            return new Dictionary<int, int>();
        }

        using var connection = CreateConnection();
        var rows = await connection.QueryAsync<(int C4DiagramId, int C4DiagramSetId)>(
            @"SELECT [C4DiagramId], [C4DiagramSetId] FROM [dbo].[C4Diagrams] WHERE [C4DiagramId] IN @ids",
            new { ids });

        // Ids with no diagram row are absent from the result, so callers must look them up with
        // TryGetValue.
        return rows.ToDictionary(row => row.C4DiagramId, row => row.C4DiagramSetId);
    }

    /// <summary>
    /// C4 diagram set id owning a C4Node / C4Boundary link target (through its diagram); null when the entity is
    /// another kind.
    /// </summary>
    public virtual async Task<int?> SelectC4DiagramSetIdOfEntityAsync(ArticleLinkEntityType entityType, int entityId)
    {
        // Only node and boundary targets have a query; each one goes from the entity row through
        // its diagram to the diagram's set id.
        string? sql = entityType switch
        {
            ArticleLinkEntityType.C4DiagramNode =>
                @"SELECT d.[C4DiagramSetId] FROM [dbo].[C4DiagramNodes] n INNER JOIN [dbo].[C4Diagrams] d ON d.[C4DiagramId] = n.[C4DiagramId] WHERE n.[C4DiagramNodeId] = @entityId",
            ArticleLinkEntityType.C4DiagramBoundary =>
                @"SELECT d.[C4DiagramSetId] FROM [dbo].[C4DiagramBoundaries] b INNER JOIN [dbo].[C4Diagrams] d ON d.[C4DiagramId] = b.[C4DiagramId] WHERE b.[C4DiagramBoundaryId] = @entityId",
            _ => null
        };

        // Every other entity type returns null here, before any connection is opened.
        if (sql is null)
        {
            return null;
        }

        using var connection = CreateConnection();
        // QuerySingleOrDefaultAsync gives null when the node or boundary does not exist, the same
        // as for an unsupported type, and throws if the join yields more than one row.
        return await connection.QuerySingleOrDefaultAsync<int?>(sql, new { entityId });
    }

    /// <summary>
    /// Lists the orphan repository-entity-in-article links.
    /// </summary>
    public virtual List<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle> SelectOrphans()
    {
        // This connection is handed to the base Query and disposed when the method returns. The
        // parameter set is empty because the procedure is sent no arguments.
        using var connection = CreateConnection();
        var parameters = new DynamicParameters();
        return Query<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(
            parameters,
            "cnfg_RepositoryEntitiesInArticle_SelectOrphans",
            connection
        );
    }

    /// <summary>
    /// An instance method because it reads currentUser. Insert discards the scalar the procedure
    /// returns, while InsertAsync hands it back to the caller.
    /// </summary>
    private DynamicParameters InsertParameters(int articleId, ArticleLinkEntityType entityType, int entityId, C4LinkOriginType linkOrigin, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@articleId", articleId);
        parameters.Add("@entityType", (byte)entityType, DbType.Byte);
        parameters.Add("@entityId", entityId);
        // The link origin is sent as a byte in the same way as the entity type.
        parameters.Add("@linkOrigin", (byte)linkOrigin, DbType.Byte);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return parameters;
    }

    public virtual Task<List<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>> SelectOrphansAsync()
    {
        return QueryAsync<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>(new DynamicParameters(),
            "cnfg_RepositoryEntitiesInArticle_SelectOrphans");
    }
}
