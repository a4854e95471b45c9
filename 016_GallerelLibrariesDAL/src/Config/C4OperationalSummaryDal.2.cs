/*
 * Builds per-entity operational summaries for C4 diagram nodes and boundaries by running grouped
 * count queries against the repository tables and merging the results by id. LoadAsync handles
 * systems, services, contracts and domains in separate blocks, each skipped when its id list is
 * empty, and each query is awaited before the next because all of them share one connection. Every
 * block turns its query rows into id-keyed dictionaries, then loops over the requested ids so each
 * one gets a summary, with zero for any count that returned no row. Systems, services and
 * contracts fill one node dictionary keyed by entity type and id; domains fill a separate boundary
 * dictionary keyed by domain id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Data access class for the operational summaries; connection creation and the current-user
/// context come from the DataAccess base.
/// </summary>
public class C4OperationalSummaryDal : DataAccess
{
    /// <summary>
    /// Passes the connection string and user straight to the base class, which owns connection
    /// creation.
    /// </summary>
    public C4OperationalSummaryDal(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// systemIds, serviceIds and domainIds must be non-null because their Count is read;
    /// contractIds may be null. allowedResourceIds only narrows the service resource counts, and
    /// useContracts only controls whether system contract counts are queried. Duplicate ids in any
    /// list are harmless: the loops overwrite the same key.
    /// </summary>
    public virtual async Task<C4OperationalSummaryResult> LoadAsync(List<int> systemIds, List<int> serviceIds, List<int> domainIds, bool useContracts = false, List<int>? contractIds = null, List<int> allowedResourceIds = null)
    {
        // Keyed by type and id together because system, service and contract ids can share numeric
        // values.
        var nodeSummaries = new Dictionary<(C4NodeEntityType EntityType, int EntityId), C4OperationalSummaryBase>();
        var boundarySummaries = new Dictionary<int, C4OperationalSummaryBase>();
        // Normalising null to an empty list lets the checks below read Count without a null test.
        contractIds ??= new List<int>();

        // When all four lists are empty no connection is opened and two empty dictionaries are
        // returned.
        if (systemIds.Count == 0 && serviceIds.Count == 0 && domainIds.Count == 0 && contractIds.Count == 0)
        {
            return new C4OperationalSummaryResult { NodeSummaries = nodeSummaries, BoundarySummaries = boundarySummaries };
        }

        using var connection = CreateConnection();

        // --- System summaries ---
        if (systemIds.Count > 0)
        {
            var svcCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT SystemId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.Services
                  WHERE SystemId IN @Ids AND IsDeleted = 0
                  GROUP BY SystemId", new { Ids = systemIds });
            // GROUP BY yields one row per system, so ToDictionary cannot meet a duplicate key;
            // systems with no live services have no row and later read as 0.
            var svcCounts = svcCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // DISTINCT keeps an integration reached through two services of the same system from
            // being counted twice; deleted services are excluded in the join.
            var intCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT s.SystemId AS EntityId, COUNT(DISTINCT si.IntegrationId) AS CountValue
                  FROM dbo.ServicesInIntegrations si
                  JOIN dbo.Services s ON s.ServiceId = si.ServiceId AND s.IsDeleted = 0
                  WHERE s.SystemId IN @Ids
                  GROUP BY s.SystemId", new { Ids = systemIds });
            var intCounts = intCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // Left empty when useContracts is false, so every system then reports ContractsCount
            // 0.
            var contractCounts = new Dictionary<int, int>();
            if (useContracts)
            {
                var systemContractCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT SystemId AS EntityId, COUNT(*) AS CountValue
                      FROM dbo.Contracts
                      WHERE SystemId IN @Ids AND IsDeleted = 0
                      GROUP BY SystemId", new { Ids = systemIds });
                contractCounts = systemContractCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);
            }

            // Counts distinct diagrams rather than nodes, so a system placed twice on one diagram
            // counts once; the type code filter keeps ids of other entity kinds from matching.
            var c4UsageResult = await connection.QueryAsync<EntityCountRow>(@"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 1 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId", new { Ids = systemIds });
            var c4Usage = c4UsageResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var metaCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT cfs.SystemId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInSystems cfs
                  WHERE cfs.SystemId IN @Ids
                  GROUP BY cfs.SystemId", new { Ids = systemIds });
            var metaCounts = metaCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // Every requested id gets a summary, including ids with no rows anywhere, which come
            // out as all zeros.
            foreach (var systemId in systemIds)
            {
                nodeSummaries[(C4NodeEntityType.System, systemId)] = new C4SystemOperationalSummary
                {
                    ServicesCount = svcCounts.GetValueOrDefault(systemId),
                    IntegrationsCount = intCounts.GetValueOrDefault(systemId),
                    ContractsCount = contractCounts.GetValueOrDefault(systemId),
                    C4DiagramUsageCount = c4Usage.GetValueOrDefault(systemId),
                    CustomMetaDataCount = metaCounts.GetValueOrDefault(systemId),
                    RemoteActionAvailable = false,
                };
            }
        }

        // --- Service summaries ---
        if (serviceIds.Count > 0)
        {
            // The service resource query uses table-valued parameters instead of Dapper's list
            // expansion used elsewhere.
            var svcParams = new DynamicParameters();
            svcParams.AddIdTableValuedParameter(serviceIds, "serviceIds");

            // @hasAllowedResourceIds is passed as 0/1 so the SQL can short-circuit the resource filter.
            svcParams.Add("@hasAllowedResourceIds", allowedResourceIds != null);
            // If allowedResourceIds is an empty list rather than null, the flag is 1 and the IN
            // test matches nothing, so every service then reports zero resources.
            svcParams.AddIdTableValuedParameter(allowedResourceIds, "allowedResourceIds");

            // LEFT JOINs keep each live service in the result even with no resources. Deleted
            // resources leave r null, so COUNT skips them and the CASE turns their missing status
            // into -1. Example: two live resources with StatusCode 2 and NULL give ResourceCount 2
            // and HighestStatusCode 2.
            var resourceSummariesResult = await connection.QueryAsync<ResourceSummaryRow>(@"SELECT
                    svc.ServiceId AS EntityId,
                    COUNT(DISTINCT r.ResourceId) AS ResourceCount,
                    MAX(CASE WHEN r.StatusCode IS NOT NULL THEN r.StatusCode ELSE -1 END) AS HighestStatusCode,
                    svc.Direction
                  FROM dbo.Services svc
                  LEFT JOIN dbo.ResourcesInServices ris ON ris.ServiceId = svc.ServiceId
                    AND (@hasAllowedResourceIds = 0 OR ris.ResourceId IN (SELECT [Id] FROM @allowedResourceIds))
                  LEFT JOIN dbo.Resources r ON r.ResourceId = ris.ResourceId AND r.IsDeleted = 0
                  WHERE svc.ServiceId IN (SELECT [Id] FROM @serviceIds) AND svc.IsDeleted = 0
                  GROUP BY svc.ServiceId, svc.Direction", svcParams);
            // Keyed on service id only; Direction is in the GROUP BY just so it can be selected,
            // and a service has one Direction.
            var resourceSummaries = resourceSummariesResult.ToDictionary(r => r.EntityId);

            // Counts distinct transport contract ids, not contract rows, for each service.
            var svcContractsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT ServiceId AS EntityId, COUNT(DISTINCT TransportContractId) AS CountValue
                  FROM dbo.Contracts
                  WHERE ServiceId IN @Ids AND IsDeleted = 0
                  GROUP BY ServiceId", new { Ids = serviceIds });
            var svcContracts = svcContractsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var svcBpmCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT ServiceId AS EntityId, COUNT(DISTINCT BPMId) AS CountValue
                  FROM dbo.BPMServices
                  WHERE ServiceId IN @Ids
                  GROUP BY ServiceId", new { Ids = serviceIds });
            var svcBpmCounts = svcBpmCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var svcIntCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT ServiceId AS EntityId, COUNT(DISTINCT IntegrationId) AS CountValue
                  FROM dbo.ServicesInIntegrations
                  WHERE ServiceId IN @Ids
                  GROUP BY ServiceId", new { Ids = serviceIds });
            var svcIntCounts = svcIntCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var svcC4UsageResult = await connection.QueryAsync<EntityCountRow>(@"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 2 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId", new { Ids = serviceIds });
            var svcC4Usage = svcC4UsageResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var svcMetaCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT cfs.ServiceId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInServices cfs
                  WHERE cfs.ServiceId IN @Ids
                  GROUP BY cfs.ServiceId", new { Ids = serviceIds });
            var svcMetaCounts = svcMetaCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var serviceId in serviceIds)
            {
                // A missing row means the service id was not found or is deleted, since a live
                // service always yields a row from the query above.
                var resourceSummary = resourceSummaries.GetValueOrDefault(serviceId);
                var resourceCount = resourceSummary?.ResourceCount ?? 0;
                // MapStatusCode is only consulted when at least one counted resource exists;
                // otherwise the state is fixed to "NotConfigured". HighestStatusCode can still be
                // -1 here when every counted resource has a null status.
                var monitoringState = resourceCount > 0
                    ? C4ServiceOperationalSummary.MapStatusCode(resourceSummary!.HighestStatusCode)
                    : "NotConfigured";

                // RemoteActionAvailable is tied to having at least one counted resource, and
                // Direction falls back to -1 when the service row is missing.
                nodeSummaries[(C4NodeEntityType.Service, serviceId)] = new C4ServiceOperationalSummary
                {
                    MonitoringState = monitoringState,
                    ResourceCount = resourceCount,
                    RemoteActionAvailable = resourceCount > 0,
                    TransportContractsCount = svcContracts.GetValueOrDefault(serviceId),
                    BpmsCount = svcBpmCounts.GetValueOrDefault(serviceId),
                    IntegrationsCount = svcIntCounts.GetValueOrDefault(serviceId),
                    C4DiagramUsageCount = svcC4Usage.GetValueOrDefault(serviceId),
                    CustomMetaDataCount = svcMetaCounts.GetValueOrDefault(serviceId),
                    Direction = resourceSummary?.Direction ?? -1,
                };
            }
        }

        // --- Contract summaries ---
        if (contractIds.Count > 0)
        {
            // Counts distinct integrations linked to each contract through the link table.
            var contractIntCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT ContractId AS EntityId, COUNT(DISTINCT IntegrationId) AS CountValue
                  FROM dbo.ContractsInIntegrations
                  WHERE ContractId IN @Ids
                  GROUP BY ContractId", new { Ids = contractIds });
            var contractIntCounts = contractIntCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // One row per live contract; a parent service or system that is deleted or absent
            // comes back as a null name rather than dropping the contract.
            var contractParentsResult = await connection.QueryAsync<ContractParentRow>(@"SELECT c.ContractId AS EntityId,
                         svc.Name AS ServiceName,
                         sys.Name AS SystemName
                  FROM dbo.Contracts c
                  LEFT JOIN dbo.Services svc ON svc.ServiceId = c.ServiceId AND svc.IsDeleted = 0
                  LEFT JOIN dbo.Systems sys ON sys.SystemId = c.SystemId AND sys.IsDeleted = 0
                  WHERE c.ContractId IN @Ids AND c.IsDeleted = 0", new { Ids = contractIds });
            // Contract ids not found or deleted have no row, so their parent lookup below returns
            // null.
            var contractParents = contractParentsResult.ToDictionary(r => r.EntityId);

            var contractC4UsageResult = await connection.QueryAsync<EntityCountRow>(@"SELECT n.RepositoryEntityId AS EntityId, COUNT(DISTINCT n.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramNodes n
                  WHERE n.RepositoryEntityType = 4 AND n.RepositoryEntityId IN @Ids
                  GROUP BY n.RepositoryEntityId", new { Ids = contractIds });
            var contractC4Usage = contractC4UsageResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            var contractMetaCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT cfc.ContractId AS EntityId, COUNT(*) AS CountValue
                  FROM dbo.CustomFieldsInContracts cfc
                  WHERE cfc.ContractId IN @Ids
                  GROUP BY cfc.ContractId", new { Ids = contractIds });
            var contractMetaCounts = contractMetaCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var contractId in contractIds)
            {
                var parent = contractParents.GetValueOrDefault(contractId);
                // ServiceName and SystemName stay null when the contract has no live row or no
                // live parent.
                nodeSummaries[(C4NodeEntityType.Contract, contractId)] = new C4ContractOperationalSummary
                {
                    ServiceName = parent?.ServiceName,
                    SystemName = parent?.SystemName,
                    IntegrationsCount = contractIntCounts.GetValueOrDefault(contractId),
                    C4DiagramUsageCount = contractC4Usage.GetValueOrDefault(contractId),
                    CustomMetaDataCount = contractMetaCounts.GetValueOrDefault(contractId),
                };
            }
        }

        // --- Domain summaries ---
        if (domainIds.Count > 0)
        {
            // Counts distinct services placed in lanes assigned to the domain; the join needs both
            // lane and BPM ids to match, so a service in a same-numbered lane of another BPM is
            // not counted.
            var domIntCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT bl.DomainId AS EntityId, COUNT(DISTINCT bs.ServiceId) AS CountValue
                  FROM dbo.BPMLanes bl
                  JOIN dbo.BPMServices bs ON bs.LaneId = bl.LaneId AND bs.BPMId = bl.BPMId
                  WHERE bl.DomainId IN @Ids
                  GROUP BY bl.DomainId", new { Ids = domainIds });
            var domServiceCounts = domIntCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // Extends the same lane join to integrations, counting each integration once per
            // domain even when several of its services sit in the domain's lanes.
            var domainIntCountsResult = await connection.QueryAsync<EntityCountRow>(@"SELECT bl.DomainId AS EntityId, COUNT(DISTINCT si.IntegrationId) AS CountValue
                  FROM dbo.BPMLanes bl
                  JOIN dbo.BPMServices bs ON bs.LaneId = bl.LaneId AND bs.BPMId = bl.BPMId
                  JOIN dbo.ServicesInIntegrations si ON si.ServiceId = bs.ServiceId
                  WHERE bl.DomainId IN @Ids
                  GROUP BY bl.DomainId", new { Ids = domainIds });
            var domIntCounts = domainIntCountsResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            // Domain diagram usage comes from boundaries rather than nodes, counting distinct
            // diagrams that draw the domain.
            var domC4UsageResult = await connection.QueryAsync<EntityCountRow>(@"SELECT b.DomainId AS EntityId, COUNT(DISTINCT b.C4DiagramId) AS CountValue
                  FROM dbo.C4DiagramBoundaries b
                  WHERE b.DomainId IN @Ids
                  GROUP BY b.DomainId", new { Ids = domainIds });
            var domC4Usage = domC4UsageResult.ToDictionary(r => r.EntityId, r => r.CountValue);

            foreach (var domainId in domainIds)
            {
                // Domains go into the boundary dictionary keyed only by domain id, separate from
                // the node summaries.
                boundarySummaries[domainId] = new C4DomainOperationalSummary
                {
                    IntegrationsCount = domIntCounts.GetValueOrDefault(domainId),
                    ServicesCount = domServiceCounts.GetValueOrDefault(domainId),
                    C4DiagramUsageCount = domC4Usage.GetValueOrDefault(domainId),
                };
            }
        }

        return new C4OperationalSummaryResult
        {
            NodeSummaries = nodeSummaries,
            BoundarySummaries = boundarySummaries,
        };
    }

    /// <summary>
    /// Shape for every grouped count query: the aliases EntityId and CountValue in the SQL must
    /// match these property names for Dapper to map them.
    /// </summary>
    private sealed class EntityCountRow
    {
        public int EntityId { get; set; }
        public int CountValue { get; set; }
    }

    /// <summary>
    /// Row for the service resource query; HighestStatusCode holds -1 when no counted resource has
    /// a status.
    /// </summary>
    private sealed class ResourceSummaryRow
    {
        public int EntityId { get; set; }
        public int ResourceCount { get; set; }
        public int HighestStatusCode { get; set; }
        public int Direction { get; set; }
    }

    /// <summary>
    /// Row for the contract parent query; both names can be null because the parents come from LEFT
    /// JOINs.
    /// </summary>
    private sealed class ContractParentRow
    {
        public int EntityId { get; set; }
        public string ServiceName { get; set; }
        public string SystemName { get; set; }
    }
}
