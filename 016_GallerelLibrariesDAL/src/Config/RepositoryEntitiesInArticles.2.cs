/*
 * Maintains links between articles and repository entities, each link keyed by article, entity
 * type and entity id. Inserts and deletes go through stored procedures with the current user and a
 * correlation id attached. Reads return link rows by article, by entity, by row id or as orphans.
 * Enum values are converted to byte before they are sent, so the procedures receive small numeric
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config
{
    public class RepositoryEntitiesInArticles : DataAccess
    {
        public RepositoryEntitiesInArticles(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Shares InsertParameters and the insert procedure with Insert; this variant returns the
        /// scalar the procedure yields as an int, while Insert discards any result.
        /// </summary>
        public virtual Task<int> InsertAsync(int articleId, ArticleLinkEntityType entityType, int entityId,
            C4LinkOriginType linkOrigin, Guid correlationId)
        {
            return ExecuteScalarAsync<int>(InsertParameters(articleId, entityType, entityId, linkOrigin, correlationId),
                "cnfg_RepositoryEntitiesInArticle_Insert");
        }

        public virtual void Insert(int articleId, ArticleLinkEntityType entityType, int entityId,
            C4LinkOriginType linkOrigin, Guid correlationId)
        {
            Execute(InsertParameters(articleId, entityType, entityId, linkOrigin, correlationId),
                "cnfg_RepositoryEntitiesInArticle_Insert");
        }

        /// <summary>
        /// Deletes by row id, whereas the synchronous Delete sends article, type and entity
        /// instead; both call the same procedure with different parameter sets.
        /// </summary>
        public virtual Task DeleteAsync(int repositoryEntityInArticleId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@repositoryEntityInArticleId", repositoryEntityInArticleId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return ExecuteAsync(p, "cnfg_RepositoryEntitiesInArticle_Delete");
        }

        public virtual void Delete(int articleId, ArticleLinkEntityType entityType, int entityId, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@entityType", (byte)entityType);
            p.Add("@entityId", entityId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_RepositoryEntitiesInArticle_Delete");
        }

        public virtual Task<List<RepositoryEntityInArticle>> SelectByArticleAsync(int articleId,
            ArticleLinkEntityType? entityType = null)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);
            // A null entityType is sent as a database NULL rather than a byte, and the procedure
            // decides how to treat it.
            p.Add("@entityType", entityType.HasValue ? (byte)entityType.Value : (byte?)null);

            return QueryAsync<RepositoryEntityInArticle>(p, "cnfg_RepositoryEntitiesInArticle_SelectByArticle");
        }

        public virtual Task<List<RepositoryEntityInArticle>> SelectByEntityAsync(ArticleLinkEntityType entityType,
            int entityId)
        {
            var p = new DynamicParameters();
            p.Add("@entityType", (byte)entityType);
            p.Add("@entityId", entityId);

            return QueryAsync<RepositoryEntityInArticle>(p, "cnfg_RepositoryEntitiesInArticle_SelectByEntity");
        }

        public virtual async Task<RepositoryEntityInArticle?> SelectByIdAsync(int repositoryEntityInArticleId)
        {
            using var connection = CreateConnection();
            // Uses inline SQL against the table instead of a procedure; the await keeps the
            // connection open until the query finishes, because returning the task directly would
            // let the using dispose it first.
            return await connection.QueryFirstOrDefaultAsync<RepositoryEntityInArticle>(
                @"SELECT [RepositoryEntityInArticleId], [ArticleId], [EntityType], [EntityId], [LinkOrigin], [CreatedBy], [Created]
                  FROM [dbo].[RepositoryEntitiesInArticles]
                  WHERE [RepositoryEntityInArticleId] = @id",
                new { id = repositoryEntityInArticleId });
        }

        public virtual List<RepositoryEntityInArticle> SelectOrphans()
        {
            using var connection = CreateConnection();
            // The connection is handed to the base Query and disposed when this method returns, so
            // the returned List already holds every row.
            return Query<RepositoryEntityInArticle>(new DynamicParameters(),
                "cnfg_RepositoryEntitiesInArticle_SelectOrphans", connection);
        }

        /// <summary>
        /// Built for both insert variants so they send identical parameters, with entityType and
        /// linkOrigin narrowed to byte.
        /// </summary>
        private DynamicParameters InsertParameters(int articleId, ArticleLinkEntityType entityType, int entityId,
            C4LinkOriginType linkOrigin, Guid correlationId)
        {
            var p = new DynamicParameters();
            p.Add("@articleId", articleId);
            p.Add("@entityType", (byte)entityType);
            p.Add("@entityId", entityId);
            p.Add("@linkOrigin", (byte)linkOrigin);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);
            return p;
        }
    }
}
