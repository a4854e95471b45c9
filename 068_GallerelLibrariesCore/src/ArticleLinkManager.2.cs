namespace Gallerel.Libraries.Core
{
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Types;

    /// <summary>
    /// The manager for the explicit Article↔entity link rows (<see cref="RepositoryEntityInArticle"/>).
    /// A thin wrapper over the link context that validates the entity type against the
    /// open catalog and is /Development-callable (the write path); the article view enriches the rows
    /// into named entries.
    /// </summary>
    public class ArticleLinkManager : Interfaces.BaseManager
    {
        private readonly DAL.Config.RepositoryEntitiesInArticles linkContext;

        public ArticleLinkManager(string connectionString, string domainUser) : base(connectionString, domainUser)
            => this.linkContext = new DAL.Config.RepositoryEntitiesInArticles(connectionString, domainUser);

        public Task<List<RepositoryEntityInArticle>> GetByArticleAsync(int articleId, ArticleLinkEntityType? entityType = null)
        {
            // The discriminator is an open catalog; an unknown value is rejected up front.
            if (entityType.HasValue)
            {
                EnsureKnown(entityType.Value);
            }

            return this.linkContext.SelectByArticleAsync(articleId, entityType);
        }

        public Task<List<RepositoryEntityInArticle>> GetByEntityAsync(ArticleLinkEntityType entityType, int entityId)
        {
            EnsureKnown(entityType);
            return this.linkContext.SelectByEntityAsync(entityType, entityId);
        }

        /// <summary>
        /// Links an entity to an article. Explicit, /Development-callable only (ADR-0034 §4):
        /// <paramref name="correlationId"/> is the write's causal correlation and always arrives in
        /// the body - never minted from a header here (rule 11).
        /// </summary>
        public Task<int> LinkAsync(int articleId, ArticleLinkEntityType entityType, int entityId, Guid correlationId)
        {
            EnsureKnown(entityType);
            // Zero and negative ids are rejected before any insert. The article id gets no such
            // check here.
            if (entityId <= 0)
            {
                throw new ArgumentException("The entity id must be positive.", nameof(entityId));
            }

            return this.linkContext.InsertAsync(articleId, entityType, entityId, C4LinkOriginType.Explicit, GetGuid(correlationId));
        }

        /// <summary>
        /// Unlinks a row, but only if it actually links a row to this article - a foreign row id
        /// is not removed (no cross-article data bleed via the URL pair). Returns false when not
        /// found on this article. Explicit links are /Development-callable only (ADR-0034 §4);
        /// <paramref name="correlationId"/> is the write's causal correlation (rule 11).
        /// </summary>
        public async Task<bool> UnlinkAsync(int articleId, int repositoryEntityInArticleId, Guid correlationId)
        {
            // Ownership is checked against this article's own link rows before deleting, so a row
            // id that belongs to another article is left alone and false is returned.
            var articleLinks = await linkContext.SelectByArticleAsync(articleId);
            if (!articleLinks.Any(link => link.RepositoryEntityInArticleId == repositoryEntityInArticleId))
            {
                return false;
            }

            await linkContext.DeleteAsync(repositoryEntityInArticleId, GetGuid(correlationId));
            return true;
        }

        /// <summary>
        /// Removes many links at once (C5.6; ADR-0034 §6.2). An id without a link row is reported
        /// as not found. Returns the per-id statuses ("Deleted" / "NotFound") in input order.
        /// Explicit links are /Development-callable only (ADR-0034 §4);
        /// <paramref name="correlationId"/> is the write's causal correlation and always arrives in
        /// the body - never minted from a header here (rule 11).
        /// </summary>
        public async Task<List<string>> UnlinkManyAsync(IEnumerable<int> repositoryEntityInArticleIds, Guid correlationId)
        {
            // The same correlation is applied to every delete in the batch.
            var correlation = GetGuid(correlationId);

            // Per id, not the article's whole link list: found vs. missing is settled by the key.
            var statuses = new List<string>();
            // Statuses follow input order one to one. A duplicate id yields "Deleted" first and
            // then "NotFound" if the first delete removed the row. Unlike UnlinkAsync, this path
            // does not check which article a row belongs to.
            foreach (var id in repositoryEntityInArticleIds)
            {
                // Each id costs one lookup plus one delete, with no transaction around the batch,
                // so a failure partway leaves the earlier deletes in place.
                var link = await this.linkContext.SelectByIdAsync(id);
                if (link is null)
                {
                    statuses.Add("NotFound");
                    continue;
                }

                await this.linkContext.DeleteAsync(id, correlation);
                statuses.Add("Deleted");
            }

            return statuses;
        }

        public Task<List<RepositoryEntityInArticle>> GetOrphansAsync() => this.linkContext.SelectOrphansAsync();

        public static void EnsureKnown(ArticleLinkEntityType entityType)
        {
            // The cast is a no-op. IsDefined rejects numeric values with no named member, which an
            // enum parameter can still hold. The message reports the value as a byte.
            if (!Enum.IsDefined((ArticleLinkEntityType)entityType))
            {
                throw new ArgumentException($"Unknown entity type '{(byte)entityType}'.", nameof(entityType));
            }
        }
    }
}
