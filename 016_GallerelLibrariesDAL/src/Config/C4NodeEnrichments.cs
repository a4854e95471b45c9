/*
 * Reads the per-entity data that decorates C4 diagram nodes from a SQL database through Dapper:
 * metadata counts, website links and article tags; explicit article links on diagram nodes;
 * article links inferred for bound repository entities; and entity descriptions. Each public
 * method opens its own connection through the inherited CreateConnection, runs one query per
 * entity kind, and merges the rows into a dictionary keyed by entity kind and id. Services and
 * contracts also reach articles through the resources attached to them, and through those
 * resources' categories and applications. Two private helpers build these queries by splicing a
 * relation table and an id column into a shared CTE shape. Deleted rows are filtered in SQL, so a
 * missing key can mean an unknown id, a deleted entity or a row with nothing to report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Every method here is virtual or static and holds no state besides what the base class keeps, so
/// each call stands on its own and can be overridden independently.
/// </summary>
public class C4NodeEnrichments : DataAccess
{
    public C4NodeEnrichments(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Builds one enrichment entry per non-deleted system, service or contract whose id was passed.
    /// systemIds and serviceIds must not be null because their Count is read directly; contractIds
    /// may be null, which is treated like an empty list.
    /// </summary>
    public virtual async Task<Dictionary<(C4NodeEntityType Type, int EntityId), C4ViewModeNodeEnrichmentModel>> LoadAsync(
        List<int> systemIds,
        List<int> serviceIds,
        List<int> contractIds = null)
    {
        var result = new Dictionary<(C4NodeEntityType Type, int EntityId), C4ViewModeNodeEnrichmentModel>();

        // Returns before any connection is opened when there is nothing to look up.
        if (systemIds.Count == 0 && serviceIds.Count == 0 && (contractIds == null || contractIds.Count == 0))
        {
            return result;
        }

        using var connection = this.CreateConnection();

        // Tags are loaded before the entity rows, on the same connection, so each entity loop can
        // look up its tags by id. The empty collection expression yields an empty dictionary, so
        // the lookups below never see null.
        var serviceArticleTags = serviceIds.Count > 0
            ? await LoadRelatedArticleTagsAsync(connection, serviceIds, "ResourcesInServices", "ServiceId")
            : [];

        var contractArticleTags = contractIds != null && contractIds.Count > 0
            ? await LoadRelatedArticleTagsAsync(connection, contractIds, "ResourcesInContracts", "ContractId")
            : [];

        if (systemIds.Count > 0)
        {
            // Dapper expands the IN @Ids list into one parameter per id. The correlated subquery
            // counts the custom field rows attached to each system.
            var systems = await connection.QueryAsync<EnrichmentRow>(
                """
                SELECT s.SystemId AS EntityId,
                             (SELECT COUNT(*) FROM dbo.CustomFieldsInSystems cfs WHERE cfs.SystemId = s.SystemId) AS CustomMetaDataCount,
                             s.WebSite AS ExternalUrl
                      FROM dbo.Systems s
                      WHERE s.SystemId IN @Ids AND s.IsDeleted = 0
                """, new { Ids = systemIds });

            foreach (var row in systems)
            {
                // Systems have no tag lookup, so their TagCount is always 0 and their tag list is
                // empty. The indexer assignment overwrites instead of throwing if a key is ever
                // produced twice.
                result[(C4NodeEntityType.System, row.EntityId)] = new C4ViewModeNodeEnrichmentModel
                {
                    TagCount = 0,
                    CustomMetaDataCount = row.CustomMetaDataCount,
                    ExternalUrl = string.IsNullOrWhiteSpace(row.ExternalUrl) ? null : row.ExternalUrl,
                    HasRemoteActions = false,
                    ArticleTags = []
                };
            }
        }

        if (serviceIds.Count > 0)
        {
            var services = await connection.QueryAsync<EnrichmentRow>(
                """
                SELECT s.ServiceId AS EntityId,
                             (SELECT COUNT(*) FROM dbo.CustomFieldsInServices cfs WHERE cfs.ServiceId = s.ServiceId) AS CustomMetaDataCount,
                             s.WebSite AS ExternalUrl
                      FROM dbo.Services s
                      WHERE s.ServiceId IN @Ids AND s.IsDeleted = 0
                """, new { Ids = serviceIds });

            foreach (var row in services)
            {
                // A service reached by no active tag gets an empty list, and TagCount is taken
                // from the same list so the two always agree.
                var articleTags = serviceArticleTags.TryGetValue(row.EntityId, out var tags)
                    ? tags
                    : [];

                result[(C4NodeEntityType.Service, row.EntityId)] = new C4ViewModeNodeEnrichmentModel
                {
                    TagCount = articleTags.Count,
                    CustomMetaDataCount = row.CustomMetaDataCount,
                    ExternalUrl = string.IsNullOrWhiteSpace(row.ExternalUrl) ? null : row.ExternalUrl,
                    HasRemoteActions = false,
                    ArticleTags = articleTags
                };
            }
        }

        if (contractIds != null && contractIds.Count > 0)
        {
            var contracts = await connection.QueryAsync<EnrichmentRow>(
                """
                SELECT c.ContractId AS EntityId,
                             (SELECT COUNT(*) FROM dbo.CustomFieldsInContracts cfc WHERE cfc.ContractId = c.ContractId) AS CustomMetaDataCount,
                             c.WebSite AS ExternalUrl
                      FROM dbo.Contracts c
                      WHERE c.ContractId IN @Ids AND c.IsDeleted = 0
                """, new { Ids = contractIds });

            foreach (var row in contracts)
            {
                var articleTags = contractArticleTags.TryGetValue(row.EntityId, out var tags)
                    ? tags
                    : [];

                result[(C4NodeEntityType.Contract, row.EntityId)] = new C4ViewModeNodeEnrichmentModel
                {
                    TagCount = articleTags.Count,
                    CustomMetaDataCount = row.CustomMetaDataCount,
                    ExternalUrl = string.IsNullOrWhiteSpace(row.ExternalUrl) ? null : row.ExternalUrl,
                    HasRemoteActions = false,
                    ArticleTags = articleTags
                };
            }
        }

        return result;
    }

    /// <summary>
    /// Returns, for each entity id, its distinct active tags, ordered by name. relationTable and
    /// entityColumn are spliced into the SQL text; the callers here pass fixed literals. Entities
    /// with no tags have no key.
    /// </summary>
    private static async Task<Dictionary<int, List<C4ViewModeArticleTagEntryModel>>> LoadRelatedArticleTagsAsync(
        IDbConnection connection,
        IReadOnlyCollection<int> entityIds,
        string relationTable,
        string entityColumn)
    {
        if (entityIds.Count == 0)
        {
            return [];
        }

        // ResourceScope lists the non-deleted resources linked to each entity. RelatedArticles
        // gathers the articles linked to each resource directly, or to its category or
        // application; UNION removes duplicate entity/article pairs. The final select keeps only
        // tags that are active and not deleted, on articles that are active and not deleted. The
        // enum values are cast to byte and embedded as literals.
        var sql = $@"
                WITH ResourceScope AS (
                    SELECT DISTINCT rel.[{entityColumn}] AS EntityId,
                           r.[ResourceId],
                           r.[CategoryId],
                           r.[ApplicationId]
                    FROM dbo.[{relationTable}] rel
                    INNER JOIN dbo.[Resources] r ON r.[ResourceId] = rel.[ResourceId]
                    WHERE rel.[{entityColumn}] IN @Ids
                      AND r.[IsDeleted] = 0
                ),
                RelatedArticles AS (
                    SELECT DISTINCT rs.EntityId, ria.[ArticleId]
                    FROM ResourceScope rs
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] ria ON ria.[EntityType] = {(byte)ArticleLinkEntityType.Resource} AND ria.[EntityId] = rs.[ResourceId]

                    UNION

                    SELECT DISTINCT rs.EntityId, cia.[ArticleId]
                    FROM ResourceScope rs
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] cia ON rs.[CategoryId] IS NOT NULL AND cia.[EntityType] = {(byte)ArticleLinkEntityType.Category} AND cia.[EntityId] = rs.[CategoryId]

                    UNION

                    SELECT DISTINCT rs.EntityId, aia.[ArticleId]
                    FROM ResourceScope rs
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] aia ON rs.[ApplicationId] IS NOT NULL AND aia.[EntityType] = {(byte)ArticleLinkEntityType.Application} AND aia.[EntityId] = rs.[ApplicationId]
                )
                SELECT DISTINCT ra.EntityId,
                       at.[ArticleTagId],
                       at.[Name]
                FROM RelatedArticles ra
                INNER JOIN dbo.[Articles] a ON a.[ArticleId] = ra.[ArticleId]
                INNER JOIN dbo.[ArticleTagsInArticles] atia ON atia.[ArticleId] = a.[ArticleId]
                INNER JOIN dbo.[ArticleTags] at ON at.[ArticleTagId] = atia.[ArticleTagId]
                WHERE a.[IsDeleted] = 0
                  AND a.[IsActive] = 1
                  AND at.[IsDeleted] = 0
                  AND at.[IsActive] = 1
                ORDER BY ra.EntityId, at.[Name]";

        // The ids are copied to an array so Dapper can expand them into the IN list.
        var rows = await connection.QueryAsync<TagRow>(sql, new { Ids = entityIds.ToArray() });

        // Rows are grouped by entity and then by tag id, so a tag reached through several articles
        // appears once per entity with the first name seen. For example, service 7 reaching tag 3
        // through both a resource article and a category article yields a single entry for tag 3.
        return rows
            .GroupBy(row => row.EntityId)
            .ToDictionary(
                group => group.Key,
                group => group
                    .GroupBy(row => row.ArticleTagId)
                    .Select(tagGroup => new C4ViewModeArticleTagEntryModel
                    {
                        ArticleTagId = tagGroup.Key,
                        Name = tagGroup.First().Name
                    })
                    .OrderBy(tag => tag.Name)
                    .ToList());
    }

    /// <summary>
    /// Returns the explicit article links stored against C4 diagram node ids, grouped per node in
    /// ascending link-row order. Links to deleted articles are dropped, and nodes without links
    /// have no key.
    /// </summary>
    public virtual async Task<Dictionary<int, List<C4NodeArticleLinkModel>>> LoadArticleLinksAsync(IEnumerable<int> nodeIds)
    {
        // An existing IList is reused as is; any other sequence is enumerated once into a list, so
        // it is not read again by Count and by Dapper.
        var ids = nodeIds as IList<int> ?? nodeIds.ToList();
        if (ids.Count == 0)
        {
            return [];
        }

        using var connection = this.CreateConnection();

        var rows = await connection.QueryAsync<C4NodeArticleLinkModel>(
            """
                  SELECT NA.[RepositoryEntityInArticleId] AS [C4DiagramNodeArticleId], NA.[EntityId] AS [C4DiagramNodeId], NA.[ArticleId],
                         A.[Title] AS [ArticleTitle], A.[ContentType], NA.[LinkOrigin]
                  FROM dbo.[RepositoryEntitiesInArticles] NA
                  INNER JOIN dbo.[Articles] A ON A.[ArticleId] = NA.[ArticleId]
                  WHERE A.[IsDeleted] = 0 AND NA.[EntityType] = @NodeEntityType AND NA.[EntityId] IN @Ids
                  ORDER BY NA.[RepositoryEntityInArticleId] ASC
                  """,
            new { NodeEntityType = (byte)ArticleLinkEntityType.C4DiagramNode, Ids = ids });

        return rows
            .GroupBy(r => r.C4DiagramNodeId)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>
    /// Collects the articles tied to each bound entity, marked as auto-inferred: links made
    /// directly on the entity, plus, for services and contracts, links reached through their
    /// resources. Directly linked rows are added first. Because AddInferredRows keeps only the
    /// first row per article, an article found both ways keeps the direct entry, with no reason
    /// text.
    /// </summary>
    public virtual async Task<Dictionary<(C4NodeEntityType Type, int EntityId), List<C4NodeArticleLinkModel>>> LoadInferredArticleLinksAsync(
        IEnumerable<(C4NodeEntityType Type, int EntityId)> bindings)
    {
        var result = new Dictionary<(C4NodeEntityType Type, int EntityId), List<C4NodeArticleLinkModel>>();
        // Bindings of kind None or with ids of zero or below are dropped, and Distinct removes
        // repeated kind/id pairs before the ids are split by kind.
        var uniqueBindings = bindings
            .Where(binding => binding.Type != C4NodeEntityType.None && binding.EntityId > 0)
            .Distinct()
            .ToList();
        if (uniqueBindings.Count == 0)
        {
            return result;
        }

        // A kind with no bindings yields an empty list, which Dapper renders as an IN clause that
        // matches nothing, so the single query below still runs for all five kinds.
        var systemIds = SelectIds(uniqueBindings, C4NodeEntityType.System);
        var serviceIds = SelectIds(uniqueBindings, C4NodeEntityType.Service);
        var integrationIds = SelectIds(uniqueBindings, C4NodeEntityType.Integration);
        var contractIds = SelectIds(uniqueBindings, C4NodeEntityType.Contract);
        var messageTypeIds = SelectIds(uniqueBindings, C4NodeEntityType.MessageType);

        using var connection = this.CreateConnection();

        // Via is selected as a typed NULL so these rows map to the same row class as the resource
        // query, and direct links get no reason text.
        var directRows = await connection.QueryAsync<InferredArticleRow>(
            """
                  SELECT RIA.[EntityType], RIA.[EntityId], A.[ArticleId], A.[Title] AS [ArticleTitle], A.[ContentType], CAST(NULL AS NVARCHAR(1100)) AS [Via]
                  FROM dbo.[RepositoryEntitiesInArticles] RIA
                  INNER JOIN dbo.[Articles] A ON A.[ArticleId] = RIA.[ArticleId]
                  WHERE A.[IsDeleted] = 0
                    AND ((RIA.[EntityType] = @SystemType AND RIA.[EntityId] IN @SystemIds)
                      OR (RIA.[EntityType] = @ServiceType AND RIA.[EntityId] IN @ServiceIds)
                      OR (RIA.[EntityType] = @IntegrationType AND RIA.[EntityId] IN @IntegrationIds)
                      OR (RIA.[EntityType] = @ContractType AND RIA.[EntityId] IN @ContractIds)
                      OR (RIA.[EntityType] = @MessageTypeType AND RIA.[EntityId] IN @MessageTypeIds))
                  ORDER BY RIA.[EntityType], RIA.[EntityId], A.[Title]
                  """,
            new
            {
                SystemType = (byte)ArticleLinkEntityType.System,
                SystemIds = systemIds,
                ServiceType = (byte)ArticleLinkEntityType.Service,
                ServiceIds = serviceIds,
                IntegrationType = (byte)ArticleLinkEntityType.Integration,
                IntegrationIds = integrationIds,
                ContractType = (byte)ArticleLinkEntityType.Contract,
                ContractIds = contractIds,
                MessageTypeType = (byte)ArticleLinkEntityType.MessageType,
                MessageTypeIds = messageTypeIds
            });

        // The stored entity-type byte is cast straight to C4NodeEntityType, so the key is correct
        // only while the numeric values of the two enums match for these five kinds.
        AddInferredRows(result, directRows.Select(row => ((C4NodeEntityType)row.EntityType, row)));

        // Only services and contracts have resource relation tables, so only they get
        // resource-derived links.
        if (serviceIds.Count > 0)
        {
            var serviceRows = await LoadResourceArticlesAsync(connection, serviceIds, "ResourcesInServices", "ServiceId");
            AddInferredRows(result, serviceRows.Select(row => (C4NodeEntityType.Service, row)));
        }

        if (contractIds.Count > 0)
        {
            var contractRows = await LoadResourceArticlesAsync(connection, contractIds, "ResourcesInContracts", "ContractId");
            AddInferredRows(result, contractRows.Select(row => (C4NodeEntityType.Contract, row)));
        }

        return result;
    }

    /// <summary>
    /// Merges rows into the per-entity link lists, creating a list the first time a key appears.
    /// Within a key, an article already present is skipped, so the first row for an article decides
    /// its title and reason. That makes the order of the incoming rows significant. The duplicate
    /// check scans the list once for each row.
    /// </summary>
    private static void AddInferredRows(
        Dictionary<(C4NodeEntityType Type, int EntityId), List<C4NodeArticleLinkModel>> result,
        IEnumerable<(C4NodeEntityType Type, InferredArticleRow Row)> rows)
    {
        foreach (var (type, row) in rows)
        {
            var key = (type, row.EntityId);
            if (!result.TryGetValue(key, out var links))
            {
                links = [];
                result[key] = links;
            }

            if (links.Any(link => link.ArticleId == row.ArticleId))
            {
                continue;
            }

            links.Add(new C4NodeArticleLinkModel
            {
                ArticleId = row.ArticleId,
                ArticleTitle = row.ArticleTitle ?? string.Empty,
                ContentType = row.ContentType,
                LinkOrigin = C4LinkOriginType.InferredAuto,
                InferredReason = string.IsNullOrWhiteSpace(row.Via) ? null : $"via {row.Via}"
            });
        }
    }

    /// <summary>
    /// Returns one row for every path from an entity to an article, through a resource, its
    /// category or its application. There is no empty-input guard, so callers check the id count
    /// first.
    /// </summary>
    private static async Task<IEnumerable<InferredArticleRow>> LoadResourceArticlesAsync(
        IDbConnection connection,
        IReadOnlyCollection<int> entityIds,
        string relationTable,
        string entityColumn)
    {
        // UNION ALL keeps every path, and Rank orders them as resource 1, category 2, application
        // 3. Combined with the first-wins rule in AddInferredRows, the closest path becomes the
        // reason. For example, article 12 linked to resource 'Queue' and to its category
        // 'Messaging' yields rows ranked 1 and 2; rank 1 sorts first, so the reason is "via
        // Resource 'Queue'". The inner joins on Categories and Applications skip resources with no
        // category or application. Only deleted articles are filtered out here; inactive articles
        // are still returned.
        var sql = $@"
                WITH ResourceScope AS (
                    SELECT DISTINCT rel.[{entityColumn}] AS EntityId,
                           r.[ResourceId],
                           r.[Name] AS ResourceName,
                           r.[CategoryId],
                           r.[ApplicationId]
                    FROM dbo.[{relationTable}] rel
                    INNER JOIN dbo.[Resources] r ON r.[ResourceId] = rel.[ResourceId]
                    WHERE rel.[{entityColumn}] IN @Ids
                      AND r.[IsDeleted] = 0
                ),
                RelatedArticles AS (
                    SELECT rs.EntityId, ria.[ArticleId], N'Resource ''' + rs.ResourceName + N'''' AS Via, 1 AS Rank
                    FROM ResourceScope rs
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] ria ON ria.[EntityType] = {(byte)ArticleLinkEntityType.Resource} AND ria.[EntityId] = rs.[ResourceId]

                    UNION ALL

                    SELECT rs.EntityId, cia.[ArticleId], N'Category ''' + c.[Name] + N'''' AS Via, 2 AS Rank
                    FROM ResourceScope rs
                    INNER JOIN dbo.[Categories] c ON c.[CategoryId] = rs.[CategoryId]
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] cia ON cia.[EntityType] = {(byte)ArticleLinkEntityType.Category} AND cia.[EntityId] = rs.[CategoryId]

                    UNION ALL

                    SELECT rs.EntityId, aia.[ArticleId], N'Application ''' + ap.[Name] + N'''' AS Via, 3 AS Rank
                    FROM ResourceScope rs
                    INNER JOIN dbo.[Applications] ap ON ap.[ApplicationId] = rs.[ApplicationId]
                    INNER JOIN dbo.[RepositoryEntitiesInArticles] aia ON aia.[EntityType] = {(byte)ArticleLinkEntityType.Application} AND aia.[EntityId] = rs.[ApplicationId]
                )
                SELECT ra.EntityId, a.[ArticleId], a.[Title] AS ArticleTitle, a.[ContentType], ra.Via
                FROM RelatedArticles ra
                INNER JOIN dbo.[Articles] a ON a.[ArticleId] = ra.[ArticleId]
                WHERE a.[IsDeleted] = 0
                ORDER BY ra.EntityId, a.[Title], ra.Rank, ra.Via";

        return await connection.QueryAsync<InferredArticleRow>(sql, new { Ids = entityIds.ToArray() });
    }

    /// <summary>
    /// Returns the description of each non-deleted system, service or contract. It follows the same
    /// null and empty-list rules as LoadAsync and stores only non-blank descriptions, so a missing
    /// key also covers an empty description.
    /// </summary>
    public virtual async Task<Dictionary<(C4NodeEntityType Type, int EntityId), string>> LoadEntityDescriptionsAsync(
        List<int> systemIds,
        List<int> serviceIds,
        List<int> contractIds = null)
    {
        var result = new Dictionary<(C4NodeEntityType Type, int EntityId), string>();

        if (systemIds.Count == 0 && serviceIds.Count == 0 && (contractIds == null || contractIds.Count == 0))
        {
            return result;
        }

        using var connection = this.CreateConnection();

        if (systemIds.Count > 0)
        {
            var systems = await connection.QueryAsync<EntityDescriptionRow>(
                """
                SELECT s.SystemId AS EntityId, s.[Description]
                      FROM dbo.Systems s
                      WHERE s.SystemId IN @Ids AND s.IsDeleted = 0
                """, new { Ids = systemIds });

            foreach (var row in systems)
            {
                if (!string.IsNullOrWhiteSpace(row.Description))
                {
                    result[(C4NodeEntityType.System, row.EntityId)] = row.Description;
                }
            }
        }

        if (serviceIds.Count > 0)
        {
            var services = await connection.QueryAsync<EntityDescriptionRow>(
                """
                SELECT s.ServiceId AS EntityId, s.[Description]
                      FROM dbo.Services s
                      WHERE s.ServiceId IN @Ids AND s.IsDeleted = 0
                """, new { Ids = serviceIds });

            foreach (var row in services)
            {
                if (!string.IsNullOrWhiteSpace(row.Description))
                {
                    result[(C4NodeEntityType.Service, row.EntityId)] = row.Description;
                }
            }
        }

        if (contractIds != null && contractIds.Count > 0)
        {
            var contracts = await connection.QueryAsync<EntityDescriptionRow>(
                """
                SELECT c.ContractId AS EntityId, c.[Description]
                      FROM dbo.Contracts c
                      WHERE c.ContractId IN @Ids AND c.IsDeleted = 0
                """, new { Ids = contractIds });

            foreach (var row in contracts)
            {
                if (!string.IsNullOrWhiteSpace(row.Description))
                {
                    result[(C4NodeEntityType.Contract, row.EntityId)] = row.Description;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Dapper maps the query's column aliases onto these properties by name; the same class serves
    /// the system, service and contract queries.
    /// </summary>
    private sealed class EnrichmentRow
    {
        public int EntityId { get; set; }
        public int CustomMetaDataCount { get; set; }
        public string ExternalUrl { get; set; }
    }

    private sealed class TagRow
    {
        public int EntityId { get; set; }
        public int ArticleTagId { get; set; }
        /// <summary>
        /// Name defaults to an empty string, so a row with no name still groups and sorts without a
        /// null.
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// EntityType is filled only by the direct-link query. The resource query has no such column,
    /// so it stays 0 there, and the caller supplies the kind alongside each row.
    /// </summary>
    private sealed class InferredArticleRow
    {
        public byte EntityType { get; set; }
        public int EntityId { get; set; }
        public int ArticleId { get; set; }
        public string ArticleTitle { get; set; }
        public byte ContentType { get; set; }
        public string Via { get; set; }
    }

    private sealed class EntityDescriptionRow
    {
        public int EntityId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Returns the ids of one kind in their input order. It does not remove duplicates itself;
    /// LoadInferredArticleLinksAsync applies Distinct before calling it.
    /// </summary>
    internal static List<int> SelectIds(List<(C4NodeEntityType Type, int EntityId)> items, C4NodeEntityType type)
        => items.Where(binding => binding.Type == type).Select(binding => binding.EntityId).ToList();
}
