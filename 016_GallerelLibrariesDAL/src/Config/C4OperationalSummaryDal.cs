/*
 * Builds summary figures for diagram nodes and boundaries. It runs one grouped count query per
 * figure and entity kind over a single shared connection, then fills a summary object for every
 * requested id. System, service and contract summaries go into one dictionary keyed by node kind
 * and id, and domain summaries go into a separate dictionary keyed by domain id. Service and
 * contract summaries also use LoadResourceSummariesAsync, which counts linked non-deleted
 * resources and takes their highest effective status code, and MonitoringStateOf, which turns that
 * row into a state string. Ids with no matching rows still get a summary with zero counts, because
 * every loop walks the caller's ids rather than the query results.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// DAL that returns operational summary numbers for a set of C4 nodes and boundaries, one query per count and entity kind.
/// </summary>
public class C4OperationalSummaryDal : DataAccess
{
    /// <summary>
    /// The connection string and current user go straight to the base class; apart from the two
    /// static resource sources, this class keeps no state of its own.
    /// </summary>
    public C4OperationalSummaryDal(string connectionString, string currentUser) : base(connectionString, currentUser) { }

    /// <summary>
    /// Loads operational summaries for the supplied Repository entity IDs.
    /// For Services and Contracts the loaders also collect monitoring state (worst effective resource status) and resource count,
    /// via <c>dbo.cnfg_ufnResourceEffectiveStatusCode</c>.
    /// <see cref="C4OperationalSummaryResult.NodeSummaries"/> keys are <c>(entityType, id)</c> so a single C4 diagram node can look itself up.
    /// <see cref="C4OperationalSummaryResult.BoundarySummaries"/> keys are raw Domain IDs.
    /// </summary>
    public virtual async Task<C4OperationalSummaryResult> LoadAsync(
        List<int> systemIds,
        List<int> serviceIds,
        List<int> domainIds,
        bool useContracts = false,
        List<int> contractIds = null,
        List<int> allowedResourceIds = null)
    {
        // Ids of different kinds can share a number, so node summaries are keyed by the pair of
        // kind and id; a system 7 and a service 7 occupy separate entries.
        Dictionary<(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType Type, int Id), Gallerel.Libraries.Model.Config.C4OperationalSummaryBase> nodeSummaries = new();
        Dictionary<int, Gallerel.Libraries.Model.Config.C4OperationalSummaryBase> boundarySummaries = new();
        // contractIds is the only optional id list, and null is treated as empty so the later
        // Count checks work. The other three lists must not be null, since reading Count on a null
        // list throws NullReferenceException.
        List<int> contractIdsToQuery = contractIds ?? new List<int>();

        // When nothing is requested, empty dictionaries are returned without creating a
        // connection.
        if (systemIds.Count == 0 && serviceIds.Count == 0 && domainIds.Count == 0 && contractIdsToQuery.Count == 0)
        {
            return new C4OperationalSummaryResult
            {
                NodeSummaries = nodeSummaries,
                BoundarySummaries = boundarySummaries
            };
        }

        // One connection serves every query below. Each query is awaited before the next starts,
        // so they never overlap on it, and the using declaration disposes it when the method
        // returns.
        using var connection = CreateConnection();

        // System counts
        if (systemIds.Count > 0)
        {
            // Each block below runs only when its id list is non-empty. Every count query groups
            // by the entity id, so ToDictionary never sees a duplicate key; ids with no matching
            // rows are absent and later read as 0 through GetValueOrDefault.
            var servicesInSystem = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT SystemId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.Services
                  WHERE SystemId IN @Ids AND IsDeleted = 0
                  GROUP BY SystemId",
                new { Ids = systemIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Counts distinct integrations over all non-deleted services of the system, so an
            // integration linking two services of the same system counts once: services 10 and 11
            // in system 3, both in integration 50, give 1, not 2.
            var integrationsInSystem = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT s.SystemId AS EntityId, COUNT(DISTINCT si.IntegrationId) AS CountValue
                  FROM dbo.ServicesInIntegrations si
                  JOIN dbo.Services s ON s.ServiceId = si.ServiceId AND s.IsDeleted = 0
                  WHERE s.SystemId IN @Ids
                  GROUP BY s.SystemId",
                new { Ids = systemIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Stays empty unless useContracts is set, in which case every system's ContractsCount
            // comes out 0.
            var contractsInSystem = new Dictionary<int, int>();

            if (useContracts)
            {
                contractsInSystem = (await connection.QueryAsync<EntityCountRow>(
                    @"SELECT SystemId AS EntityId, COUNT(*) AS CountValue
                      FROM dbo.Contracts
                      WHERE SystemId IN @Ids AND IsDeleted = 0
                      GROUP BY SystemId",
                    new { Ids = systemIds })).ToDictionary(r => r.EntityId, r => r.CountValue);
            }

            // Counts distinct diagrams rather than nodes, so a system placed twice on one diagram
            // counts once. The RepositoryEntityType filter keeps node rows of another type that
            // have the same RepositoryEntityId out of the count.
            var diagramUsageInSystem = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 1 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId",
                new { Ids = systemIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // COUNT(*) counts every junction row whose custom metadata definition is not deleted,
            // so two values for one system count as 2. Values whose definition is deleted are
            // dropped by the join.
            var customMetaDataInSystem = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT j.SystemId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInSystems j JOIN dbo.CustomValues cv ON cv.CustomValueId = j.CustomValueId JOIN dbo.CustomMetaDatas cmd ON cmd.CustomMetaDataId = cv.CustomMetaDataId AND cmd.IsDeleted = 0
                  WHERE j.SystemId IN @Ids
                  GROUP BY j.SystemId",
                new { Ids = systemIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Walks the caller's ids, not the query results, so every requested system gets an
            // entry; a repeated id just overwrites its entry with an identical summary.
            foreach (var systemId in systemIds)
            {
                // Systems get no resource lookup in this method, so RemoteActionAvailable is
                // always false for them.
                nodeSummaries[(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System, systemId)] = new Gallerel.Libraries.Model.Config.C4SystemOperationalSummary
                {
                    ServicesCount = servicesInSystem.GetValueOrDefault(systemId),
                    IntegrationsCount = integrationsInSystem.GetValueOrDefault(systemId),
                    ContractsCount = contractsInSystem.GetValueOrDefault(systemId),
                    C4DiagramUsageCount = diagramUsageInSystem.GetValueOrDefault(systemId),
                    CustomMetaDataCount = customMetaDataInSystem.GetValueOrDefault(systemId),
                    RemoteActionAvailable = false,
                };
            }
        }

        // Service counts
        if (serviceIds.Count > 0)
        {
            // Gives resource count, highest effective status and direction for each non-deleted
            // service, optionally limited to allowedResourceIds. Deleted or unknown services have
            // no row.
            var serviceResources = await LoadResourceSummariesAsync(connection, ServiceResources, serviceIds, allowedResourceIds);

            // Counts distinct TransportContractId values among the service's non-deleted
            // contracts; COUNT(DISTINCT) skips NULLs, so contracts with no TransportContractId add
            // nothing.
            var contractsCountForService = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT ServiceId AS EntityId, COUNT(DISTINCT TransportContractId) AS CountValue
                  FROM dbo.Contracts
                  WHERE ServiceId IN @Ids AND IsDeleted = 0
                  GROUP BY ServiceId",
                new { Ids = serviceIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Counts distinct BPMId values, so a service placed in two lanes of one process counts
            // that process once.
            var bpmsCountForService = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT ServiceId AS EntityId, COUNT(DISTINCT BPMId) AS CountValue
                  FROM dbo.BPMServices
                  WHERE ServiceId IN @Ids
                  GROUP BY ServiceId",
                new { Ids = serviceIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            var integrationsCountForService = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT ServiceId AS EntityId, COUNT(DISTINCT IntegrationId) AS CountValue
                  FROM dbo.ServicesInIntegrations
                  WHERE ServiceId IN @Ids
                  GROUP BY ServiceId",
                new { Ids = serviceIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            var diagramUsageInService = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 2 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId",
                new { Ids = serviceIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            var customMetaDataInService = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT j.ServiceId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInServices j JOIN dbo.CustomValues cv ON cv.CustomValueId = j.CustomValueId JOIN dbo.CustomMetaDatas cmd ON cmd.CustomMetaDataId = cv.CustomMetaDataId AND cmd.IsDeleted = 0
                  WHERE j.ServiceId IN @Ids
                  GROUP BY j.ServiceId",
                new { Ids = serviceIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var serviceId in serviceIds)
            {
                // Null when the service is deleted or unknown. The count is then 0, the state is
                // NotConfigured and Direction falls back to -1.
                var serviceResourceRow = serviceResources.GetValueOrDefault(serviceId);
                var serviceResourceCount = serviceResourceRow?.ResourceCount ?? 0;
                // Remote action is offered only when at least one linked resource passed both the
                // deletion filter and the allowedResourceIds filter.
                nodeSummaries[(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service, serviceId)] = new Gallerel.Libraries.Model.Config.C4ServiceOperationalSummary
                {
                    MonitoringState = MonitoringStateOf(serviceResourceRow),
                    ResourceCount = serviceResourceCount,
                    RemoteActionAvailable = serviceResourceCount > 0,
                    TransportContractsCount = contractsCountForService.GetValueOrDefault(serviceId),
                    BpmsCount = bpmsCountForService.GetValueOrDefault(serviceId),
                    IntegrationsCount = integrationsCountForService.GetValueOrDefault(serviceId),
                    C4DiagramUsageCount = diagramUsageInService.GetValueOrDefault(serviceId),
                    CustomMetaDataCount = customMetaDataInService.GetValueOrDefault(serviceId),
                    Direction = serviceResourceRow?.Direction ?? -1,
                };
            }
        }

        // Contract counts
        if (contractIdsToQuery.Count > 0)
        {
            // Uses the same resource loader as services, but ContractResources supplies a constant
            // -1 direction, which the contract summary does not read.
            var contractResources = await LoadResourceSummariesAsync(connection, ContractResources, contractIdsToQuery, allowedResourceIds);

            var integrationsCountForContract = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT ContractId AS EntityId, COUNT(DISTINCT IntegrationId) AS CountValue
                  FROM dbo.ContractsInIntegrations
                  WHERE ContractId IN @Ids
                  GROUP BY ContractId",
                new { Ids = contractIdsToQuery })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // The LEFT JOINs keep the contract row when its service or system is missing or
            // deleted, and that name is then NULL. Deleted contracts produce no row, which leaves
            // both names null in the summary.
            var contractInfo = (await connection.QueryAsync<ContractParentRow>(
                @"SELECT c.ContractId AS EntityId,
                         svc.Name AS ServiceName,
                         sys.Name AS SystemName
                  FROM dbo.Contracts c
                  LEFT JOIN dbo.Services svc ON svc.ServiceId = c.ServiceId AND svc.IsDeleted = 0
                  LEFT JOIN dbo.Systems sys ON sys.SystemId = c.SystemId AND sys.IsDeleted = 0
                  WHERE c.ContractId IN @Ids AND c.IsDeleted = 0",
                new { Ids = contractIdsToQuery })).ToDictionary(r => r.EntityId);

            // Uses the same distinct-diagram count as for systems and services, restricted to this
            // kind's own RepositoryEntityType value.
            var diagramUsageInContract = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 4 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId",
                new { Ids = contractIdsToQuery })).ToDictionary(r => r.EntityId, r => r.CountValue);

            var customMetaDataInContract = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT j.ContractId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInContracts j JOIN dbo.CustomValues cv ON cv.CustomValueId = j.CustomValueId JOIN dbo.CustomMetaDatas cmd ON cmd.CustomMetaDataId = cv.CustomMetaDataId AND cmd.IsDeleted = 0
                  WHERE j.ContractId IN @Ids
                  GROUP BY j.ContractId",
                new { Ids = contractIdsToQuery })).ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var contractId in contractIdsToQuery)
            {
                var contractInfoRow = contractInfo.GetValueOrDefault(contractId);
                var contractResourceRow = contractResources.GetValueOrDefault(contractId);
                // A contract that is deleted, or whose resources are all filtered out, yields
                // count 0 and NotConfigured.
                var contractResourceCount = contractResourceRow?.ResourceCount ?? 0;
                nodeSummaries[(Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Contract, contractId)] = new Gallerel.Libraries.Model.Config.C4ContractOperationalSummary
                {
                    MonitoringState = MonitoringStateOf(contractResourceRow),
                    ResourceCount = contractResourceCount,
                    RemoteActionAvailable = contractResourceCount > 0,
                    IntegrationsCount = integrationsCountForContract.GetValueOrDefault(contractId),
                    ServiceName = contractInfoRow?.ServiceName,
                    SystemName = contractInfoRow?.SystemName,
                    C4DiagramUsageCount = diagramUsageInContract.GetValueOrDefault(contractId),
                    CustomMetaDataCount = customMetaDataInContract.GetValueOrDefault(contractId),
                };
            }
        }

        // Domain counts
        if (domainIds.Count > 0)
        {
            // Reaches services through process lanes assigned to the domain. Joining on both
            // LaneId and BPMId ties each BPMServices row to that lane of that process, and a
            // service found in lanes of two processes of the same domain counts once.
            var servicesCountForDomain = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT bl.DomainId AS EntityId, COUNT(DISTINCT bs.ServiceId) AS CountValue
                  FROM dbo.BPMLanes bl
                  JOIN dbo.BPMServices bs ON bs.LaneId = bl.LaneId AND bs.BPMId = bl.BPMId
                  WHERE bl.DomainId IN @Ids
                  GROUP BY bl.DomainId",
                new { Ids = domainIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Extends the lane path to the integrations of those services; an integration shared
            // by several of the domain's services counts once.
            var integrationsCountForDomain = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT bl.DomainId AS EntityId, COUNT(DISTINCT si.IntegrationId) AS CountValue
                  FROM dbo.BPMLanes bl
                  JOIN dbo.BPMServices bs ON bs.LaneId = bl.LaneId AND bs.BPMId = bl.BPMId
                  JOIN dbo.ServicesInIntegrations si ON si.ServiceId = bs.ServiceId
                  WHERE bl.DomainId IN @Ids
                  GROUP BY bl.DomainId",
                new { Ids = domainIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            // Domains appear on diagrams as boundaries, not nodes, so usage comes from
            // C4DiagramBoundaries.
            var diagramUsageInDomain = (await connection.QueryAsync<EntityCountRow>(
                @"SELECT b.DomainId AS EntityId, COUNT(DISTINCT b.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramBoundaries b
                  WHERE b.DomainId IN @Ids
                  GROUP BY b.DomainId",
                new { Ids = domainIds })).ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var domainId in domainIds)
            {
                // Boundary summaries carry only these three counts and are keyed by domain id
                // alone.
                boundarySummaries[domainId] = new Gallerel.Libraries.Model.Config.C4DomainOperationalSummary
                {
                    IntegrationsCount = integrationsCountForDomain.GetValueOrDefault(domainId),
                    ServicesCount = servicesCountForDomain.GetValueOrDefault(domainId),
                    C4DiagramUsageCount = diagramUsageInDomain.GetValueOrDefault(domainId),
                };
            }
        }

        // Kinds whose blocks were skipped simply have no entries in the returned dictionaries.
        return new C4OperationalSummaryResult
        {
            NodeSummaries = nodeSummaries,
            BoundarySummaries = boundarySummaries
        };
    }

    /// <summary>
    /// The four strings are spliced into the SQL text in LoadResourceSummariesAsync and come only
    /// from these two fields. Services take direction from the entity row's Direction column.
    /// </summary>
    private static readonly ResourceSummarySource ServiceResources =
        new("Services", "ServiceId", "ResourcesInServices", "e.Direction");

    /// <summary>
    /// No direction column is read for contracts, so a constant -1 fills
    /// ResourceSummaryRow.Direction.
    /// </summary>
    private static readonly ResourceSummarySource ContractResources =
        new("Contracts", "ContractId", "ResourcesInContracts", "CAST(-1 AS INT)");

    /// <summary>
    /// Holds the entity table, its key column, the table linking it to resources, and the SQL
    /// expression selected as Direction.
    /// </summary>
    private sealed record ResourceSummarySource(
        string EntityTable,
        string KeyColumn,
        string LinkTable,
        string DirectionExpression);

    // Per-entity resource count + worst effective resource status, counting only non-deleted Resources.
    // allowedResourceIds = null -> no Resource restriction; non-null -> only link rows whose ResourceId is a member.
    private static async Task<Dictionary<int, ResourceSummaryRow>> LoadResourceSummariesAsync(IDbConnection connection, ResourceSummarySource source, List<int> entityIds, List<int> allowedResourceIds)
    {
        // Entity ids and allowed resource ids are passed as table-valued parameters rather than as
        // an expanded IN list.
        var parameters = new DynamicParameters();
        parameters.AddIdTableValuedParameter(entityIds, "entityIds");
        // A separate flag tells the SQL whether to filter. A null list means no restriction, while
        // an empty non-null list excludes every link row, so each entity reports 0 resources.
        parameters.Add("@hasAllowedResourceIds", allowedResourceIds != null);
        parameters.AddIdTableValuedParameter(allowedResourceIds, "allowedResourceIds");

        // OUTER APPLY over an ungrouped aggregate always yields one row, so every non-deleted
        // entity appears even with no resources; COUNT is then 0 and MAX is NULL, which becomes
        // -1. A resource for which the status function returns no row is dropped by CROSS APPLY
        // and not counted. For example, effective codes 1 and 3 give HighestStatusCode 3.
        var sql = $@"SELECT
                    e.{source.KeyColumn} AS EntityId,
                    ISNULL(res.ResourceCount, 0) AS ResourceCount,
                    ISNULL(res.HighestStatusCode, -1) AS HighestStatusCode,
                    {source.DirectionExpression} AS Direction
                  FROM dbo.{source.EntityTable} e
                  OUTER APPLY (
                    SELECT COUNT(DISTINCT r.ResourceId) AS ResourceCount, MAX(s.StatusCode) AS HighestStatusCode
                    FROM dbo.{source.LinkTable} link
                    INNER JOIN dbo.Resources r ON r.ResourceId = link.ResourceId AND r.IsDeleted = 0
                    CROSS APPLY dbo.cnfg_ufnResourceEffectiveStatusCode(r.StatusCode, r.ExpectedOkStatusCode,
                      r.ExpectedWarningStatusCode, r.ExpectedErrorStatusCode, r.ExpectedUnavailableStatusCode) s
                    WHERE link.{source.KeyColumn} = e.{source.KeyColumn}
                      AND (@hasAllowedResourceIds = 0 OR link.ResourceId IN (SELECT [Id] FROM @allowedResourceIds))
                  ) res
                  WHERE e.{source.KeyColumn} IN (SELECT [Id] FROM @entityIds) AND e.IsDeleted = 0";

        var rows = await connection.QueryAsync<ResourceSummaryRow>(sql, parameters);
        // Keyed by EntityId so the caller loops can look up each requested id.
        return rows.ToDictionary(r => r.EntityId);
    }

    // HighestStatusCode -> monitoring state; "NotConfigured" when no resources are linked.
    private static string MonitoringStateOf(ResourceSummaryRow row)
    {
        // With zero resources, HighestStatusCode holds only the -1 placeholder, so mapping is
        // skipped and NotConfigured is returned.
        if (row == null || row.ResourceCount <= 0)
        {
            return "NotConfigured";
        }

        // Contracts also go through the service summary's MapStatusCode, so both kinds share one
        // status-to-state scheme.
        return Gallerel.Libraries.Model.Config.C4ServiceOperationalSummary.MapStatusCode(row.HighestStatusCode);
    }

    /// <summary>
    /// Shared by every grouped count query: the id column is aliased EntityId and the count
    /// CountValue, so Dapper maps them by name.
    /// </summary>
    private sealed class EntityCountRow
    {
        public int EntityId { get; set; }
        public int CountValue { get; set; }
    }

    /// <summary>
    /// Receives the resource query's aliased columns; HighestStatusCode and Direction hold -1 when
    /// no real value exists.
    /// </summary>
    private sealed class ResourceSummaryRow
    {
        public int EntityId { get; set; }
        public int ResourceCount { get; set; }
        public int HighestStatusCode { get; set; }
        public int Direction { get; set; }
    }

    /// <summary>
    /// Names are null when the parent service or system is missing or deleted.
    /// </summary>
    private sealed class ContractParentRow
    {
        public int EntityId { get; set; }
        public string ServiceName { get; set; }
        public string SystemName { get; set; }
    }

}
