/*
 * Filters the linked-item lists on an article so that a reader sees only the items they may read.
 * KeepReadable just drops unreadable items. KeepHidden also appends a bare placeholder, carrying
 * only the id, for each stored link the reader may not read, so the link stays visible without its
 * details. Both funnel into Apply, which runs the same generic filter, Of, over each of the ten
 * lists, giving it that list's kind, id selector and placeholder factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using SystemEntity = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.Libraries.Core
{
    public static class ArticleLinkLists
    {
        /// <summary>
        /// Lists that are null stay null here, because no stored links are passed and Of returns
        /// null in that case.
        /// </summary>
        public static void KeepReadable(Article article, Func<ArticleLinkEntityType, int, bool> mayRead)
        {
            ArgumentNullException.ThrowIfNull(article);
            ArgumentNullException.ThrowIfNull(mayRead);
            Apply(article, mayRead, stored: null);
        }

        /// <summary>
        /// Every list comes back non-null after this call, even one that was null, since stored
        /// links are present.
        /// </summary>
        public static void KeepHidden(
            Article article,
            IEnumerable<RepositoryEntityInArticle> storedLinks,
            Func<ArticleLinkEntityType, int, bool> mayRead)
        {
            ArgumentNullException.ThrowIfNull(article);
            ArgumentNullException.ThrowIfNull(storedLinks);
            ArgumentNullException.ThrowIfNull(mayRead);
            // Null entries in storedLinks are skipped before grouping by kind, so each list sees
            // only its own ids, and a kind with no links gets an empty group rather than an error.
            Apply(
                article,
                mayRead,
                storedLinks.Where(link => link != null).ToLookup(
                    link => link.EntityType,
                    link => link.EntityId));
        }

        /// <summary>
        /// Each list is replaced independently of the others, so their order does not matter, and
        /// any list not named here is left untouched.
        /// </summary>
        private static void Apply(
            Article article,
            Func<ArticleLinkEntityType, int, bool> mayRead,
            ILookup<ArticleLinkEntityType, int> stored)
        {
            article.Systems = Of(
                article.Systems,
                ArticleLinkEntityType.System,
                item => item.SystemId,
                id => new SystemEntity { SystemId = id },
                mayRead,
                stored);
            article.Services = Of(
                article.Services,
                ArticleLinkEntityType.Service,
                item => item.ServiceId,
                id => new Service { ServiceId = id },
                mayRead,
                stored);
            article.Integrations = Of(
                article.Integrations,
                ArticleLinkEntityType.Integration,
                item => item.IntegrationId,
                id => new Integration { IntegrationId = id },
                mayRead,
                stored);
            article.Contracts = Of(
                article.Contracts,
                ArticleLinkEntityType.Contract,
                item => item.ContractId,
                id => new Contract { ContractId = id },
                mayRead,
                stored);
            article.MessageTypes = Of(
                article.MessageTypes,
                ArticleLinkEntityType.MessageType,
                item => item.MessageTypeId,
                id => new MessageType { MessageTypeId = id },
                mayRead,
                stored);
            article.EndPoints = Of(
                article.EndPoints,
                ArticleLinkEntityType.EndPoint,
                item => item.EndPointId,
                id => new EndPoint { EndPointId = id },
                mayRead,
                stored);
            article.Domains = Of(
                article.Domains,
                ArticleLinkEntityType.Domain,
                item => item.DomainId,
                id => new Domain { DomainId = id },
                mayRead,
                stored);
            article.Resources = Of(
                article.Resources,
                ArticleLinkEntityType.Resource,
                item => item.ResourceId,
                id => new Resource { ResourceId = id },
                mayRead,
                stored);
            article.Applications = Of(
                article.Applications,
                ArticleLinkEntityType.Application,
                item => item.ApplicationId,
                id => new Application { ApplicationId = id },
                mayRead,
                stored);
            article.Categories = Of(
                article.Categories,
                ArticleLinkEntityType.Category,
                item => item.CategoryId,
                id => new Category { CategoryId = id },
                mayRead,
                stored);
        }

        /// <summary>
        /// Keeps non-null items whose id is absent or readable, then appends placeholders for the
        /// distinct stored ids of this kind that the reader may not read. Example: items with ids 1
        /// and 2, where reading 2 is denied, and stored ids 2, 2 and 3, where 3 is readable, give
        /// item 1 plus one placeholder for 2. An unreadable item with no stored link is dropped,
        /// and a readable stored id that is missing from the list is not added.
        /// </summary>
        private static List<T> Of<T>(
            List<T> list,
            ArticleLinkEntityType kind,
            Func<T, int?> idOf,
            Func<int, T> hidden,
            Func<ArticleLinkEntityType, int, bool> mayRead,
            ILookup<ArticleLinkEntityType, int> stored)
        {
            if (list == null && stored == null)
            {
                return null;
            }

            var result = (list ?? new List<T>()).Where(item =>
                item != null && (!idOf(item).HasValue || mayRead(kind, idOf(item).Value))).ToList();

            if (stored != null)
            {
                result.AddRange(stored[kind].Distinct().Where(id => !mayRead(kind, id)).Select(hidden));
            }

            return result;
        }
    }
}
