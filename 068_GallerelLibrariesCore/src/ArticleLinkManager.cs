/*
 * Wraps the article-link repository and the per-kind data contexts behind methods that load,
 * count, create and remove links between articles and other items. Entry points check the entity
 * type with EnsureKnown and clean id lists with NormalizeEntityIds before calling the data layer,
 * so bad input fails with ArgumentException instead of reaching a query. Inserts and deletes pass
 * a value from GetGuid built from the caller's correlation id. The lookup-then-delete methods
 * report missing links instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using SystemEntity = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.Libraries.Core
{
    public class ArticleLinkManager : BaseManager
    {
        /// <summary>
        /// The limit applies after non-positive ids and duplicates are dropped, so 600 ids that
        /// reduce to 500 distinct positive ones still pass.
        /// </summary>
        public const int MaxCountedEntities = 500;

        /// <summary>
        /// Holds the link rows themselves, while the contexts below load the light item lists for
        /// each kind.
        /// </summary>
        private readonly RepositoryEntitiesInArticles linkContext;
        private readonly Systems systemContext;
        private readonly Services serviceContext;
        private readonly Integrations integrationContext;
        private readonly DAL.Config.Contracts contractContext;
        private readonly MessageTypes messageTypeContext;
        private readonly EndPoints endPointContext;
        private readonly Domains domainContext;

        /// <summary>
        /// Every context gets the same connection string and user as the base manager.
        /// </summary>
        public ArticleLinkManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            linkContext = new RepositoryEntitiesInArticles(connectionString, domainUser);
            systemContext = new Systems(connectionString, domainUser);
            serviceContext = new Services(connectionString, domainUser);
            integrationContext = new Integrations(connectionString, domainUser);
            contractContext = new DAL.Config.Contracts(connectionString, domainUser);
            messageTypeContext = new MessageTypes(connectionString, domainUser);
            endPointContext = new EndPoints(connectionString, domainUser);
            domainContext = new Domains(connectionString, domainUser);
        }

        /// <summary>
        /// An article with no id has no stored links, so it gets empty lists without any query.
        /// Only the seven kinds below are set, and the article's other lists are left as they were.
        /// </summary>
        public Article LoadRepositoryEntities(Article article)
        {
            ArgumentNullException.ThrowIfNull(article);

            if (!article.ArticleId.HasValue)
            {
                article.Systems = new List<SystemEntity>();
                article.Services = new List<Service>();
                article.Integrations = new List<Integration>();
                article.Contracts = new List<Contract>();
                article.MessageTypes = new List<MessageType>();
                article.EndPoints = new List<EndPoint>();
                article.Domains = new List<Domain>();

                return article;
            }

            var articleId = article.ArticleId.GetValueOrDefault();

            article.Systems = systemContext.SelectLightByArticleId(articleId);
            article.Services = serviceContext.SelectLightByArticleId(articleId);
            article.Integrations = integrationContext.SelectLightByArticleId(articleId);
            article.Contracts = contractContext.SelectLightByArticleId(articleId);
            article.MessageTypes = messageTypeContext.SelectLightByArticleId(articleId);
            article.EndPoints = endPointContext.SelectLightByArticleId(articleId);
            article.Domains = domainContext.SelectLightByArticleId(articleId);

            return article;
        }

        /// <summary>
        /// The type is checked only when one is given, and a null type is passed through to the
        /// query unchanged.
        /// </summary>
        public virtual Task<List<RepositoryEntityInArticle>> GetByArticleAsync(
            int articleId,
            ArticleLinkEntityType? entityType = null)
        {
            if (entityType.HasValue)
            {
                EnsureKnown(entityType.Value);
            }

            return linkContext.SelectByArticleAsync(articleId, entityType);
        }

        public virtual List<RepositoryEntityInArticle> GetByArticle(int articleId)
        {
            return linkContext.SelectByArticle(articleId);
        }

        public virtual Task<Dictionary<int, int>> GetC4DiagramSetIdsAsync(IEnumerable<int> c4DiagramIds)
        {
            return linkContext.SelectC4DiagramSetIdsAsync(c4DiagramIds);
        }

        public virtual Task<int?> GetC4DiagramSetIdOfEntityAsync(ArticleLinkEntityType entityType, int entityId)
        {
            return linkContext.SelectC4DiagramSetIdOfEntityAsync(entityType, entityId);
        }

        public Task<List<RepositoryEntityInArticle>> GetByEntityAsync(ArticleLinkEntityType entityType, int entityId)
        {
            EnsureKnown(entityType);

            return linkContext.SelectByEntityAsync(entityType, entityId);
        }

        /// <summary>
        /// An id list that is empty after normalising returns an empty result without touching the
        /// database.
        /// </summary>
        public Task<List<ArticleLinkCount>> GetCountsByEntitiesAsync(
            ArticleLinkEntityType entityType,
            IEnumerable<int> entityIds,
            ArticleLinkVisibility linkVisibility = null)
        {
            EnsureKnown(entityType);

            var ids = NormalizeEntityIds(entityIds);
            return ids.Count == 0
                ? Task.FromResult(new List<ArticleLinkCount>())
                : linkContext.SelectCountsByEntitiesAsync(entityType, ids, linkVisibility);
        }

        /// <summary>
        /// Splits on commas, trims tokens and skips empty ones, then normalises. Example: " 3,
        /// 5,,3, -1 " gives the tokens 3, 5, 3 and -1, all of which parse, and normalising leaves 3
        /// and 5. A token such as "x" throws with the token named in the message. Null or empty
        /// input gives an empty list.
        /// </summary>
        public static List<int> ParseEntityIds(string entityIds)
        {
            var ids = new List<int>();
            foreach (var token in (entityIds ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!int.TryParse(token, out var id))
                {
                    throw new ArgumentException($"'{token}' is not an entity id.", nameof(entityIds));
                }

                ids.Add(id);
            }

            return NormalizeEntityIds(ids);
        }

        public static List<int> NormalizeEntityIds(IEnumerable<int> entityIds)
        {
            // Null counts as empty, zero and negative ids are dropped, and duplicates are removed
            // before the limit is checked.
            var ids = (entityIds ?? Enumerable.Empty<int>()).Where(id => id > 0).Distinct().ToList();
            if (ids.Count > MaxCountedEntities)
            {
                throw new ArgumentException(
                    $"At most {MaxCountedEntities} entity ids can be counted in one call.",
                    nameof(entityIds));
            }

            return ids;
        }

        /// <summary>
        /// Rejects unknown types and non-positive ids before inserting, and always records the link
        /// with the manual origin.
        /// </summary>
        public Task<int> LinkAsync(int articleId, ArticleLinkEntityType entityType, int entityId, Guid correlationId)
        {
            EnsureKnown(entityType);

            if (entityId <= 0)
            {
                throw new ArgumentException("The entity id must be positive.", nameof(entityId));
            }

            return linkContext.InsertAsync(
                articleId,
                entityType,
                entityId,
                C4LinkOriginType.Manual,
                GetGuid(correlationId));
        }

        /// <summary>
        /// Searches only this article's links, so an id that belongs to another article, or to
        /// none, returns false and deletes nothing.
        /// </summary>
        public async Task<bool> UnlinkAsync(int articleId, int repositoryEntityInArticleId, Guid correlationId)
        {
            var link = (await linkContext.SelectByArticleAsync(articleId))
                .FirstOrDefault(l => l.RepositoryEntityInArticleId == repositoryEntityInArticleId);

            if (link == null)
            {
                return false;
            }

            await linkContext.DeleteAsync(repositoryEntityInArticleId, GetGuid(correlationId));
            return true;
        }

        /// <summary>
        /// Handles ids one at a time in input order and adds one status string per id, so the
        /// result lines up index by index with the input. Unlike UnlinkAsync, it does not check
        /// which article a link belongs to.
        /// </summary>
        public async Task<List<string>> UnlinkManyAsync(IEnumerable<int> repositoryEntityInArticleIds, Guid correlationId)
        {
            // Computed once, so every delete in the batch carries the same value.
            var modified = GetGuid(correlationId);
            var statuses = new List<string>();

            foreach (var id in repositoryEntityInArticleIds)
            {
                var link = await linkContext.SelectByIdAsync(id);

                if (link == null)
                {
                    statuses.Add("NotFound");
                    continue;
                }

                await linkContext.DeleteAsync(id, modified);
                statuses.Add("Deleted");
            }

            return statuses;
        }

        public Task<RepositoryEntityInArticle> GetLinkAsync(int repositoryEntityInArticleId)
        {
            return linkContext.SelectByIdAsync(repositoryEntityInArticleId);
        }

        /// <summary>
        /// Duplicate ids are looked up once and ids with no link are skipped, so the result may be
        /// shorter than the input, and null input gives an empty list.
        /// </summary>
        public async Task<List<RepositoryEntityInArticle>> GetLinksAsync(IEnumerable<int> repositoryEntityInArticleIds)
        {
            var links = new List<RepositoryEntityInArticle>();

            foreach (var id in (repositoryEntityInArticleIds ?? Enumerable.Empty<int>()).Distinct())
            {
                var link = await linkContext.SelectByIdAsync(id);

                if (link != null)
                {
                    links.Add(link);
                }
            }

            return links;
        }

        /// <summary>
        /// Rejects any value that is not a named member of the enum, and shows its raw numeric
        /// value in the message.
        /// </summary>
        public static void EnsureKnown(ArticleLinkEntityType entityType)
        {
            if (!Enum.IsDefined(entityType))
            {
                throw new ArgumentException($"Unknown entity type '{(byte)entityType}'.", nameof(entityType));
            }
        }
    }
}
