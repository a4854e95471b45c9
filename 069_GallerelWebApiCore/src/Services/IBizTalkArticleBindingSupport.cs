using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Storage and monitor-grounding lookups used when binding BizTalk articles: service and
/// integration resolution, monitoring resource resolution, and message type and system lookups.
/// </summary>
public interface IBizTalkArticleBindingSupport
{
    /// <summary>
    /// The Service that owns this topology node.
    /// </summary>
    /// <param name="topologyNode">The topology node to resolve.</param>
    /// <param name="createIfMissing">False on the preview path — resolution only, nothing persisted.</param>
    /// <param name="correlationId">Outgoing correlation id.</param>
    /// <returns>The Service id, or null when none is resolved.</returns>
    Task<int?> ResolveServiceIdAsync(BizTalkTopologyNodeDto topologyNode, bool createIfMissing, Guid correlationId);

    /// <summary>
    /// The resource ids of this Service.
    /// </summary>
    /// <param name="serviceId">The Service id.</param>
    /// <returns>The matching resource ids.</returns>
    List<int> ResourceIdsOfService(int serviceId);

    /// <summary>
    /// Looks up a message type by name.
    /// </summary>
    int? FindMessageTypeId(string messageTypeName);

    /// <summary>
    /// Looks up a system by its application name.
    /// </summary>
    int? FindSystemId(string applicationName);

    /// <summary>
    /// Resolves a system's name from its id.
    /// </summary>
    /// <param name="systemId">The system id.</param>
    string SystemNameOf(int systemId);

    /// <summary>
    /// Grounds a BizTalk application name to a monitored System.
    /// </summary>
    /// <param name="systemName">BizTalk application name.</param>
    /// <param name="createIfMissing">False on the preview path — resolution only, nothing persisted.</param>
    /// <param name="correlationId">Outgoing correlation id.</param>
    /// <returns>The id of the bound System, or null.</returns>
    Task<int?> ResolveGroundingSystemIdAsync(string systemName, bool createIfMissing, Guid correlationId);

    /// <summary>
    /// The monitoring resource matching this topology node.
    /// </summary>
    /// <param name="topologyNode">The topology node to resolve.</param>
    (int ResourceId, string ResourceName)? ResolveMonitoringResource(BizTalkTopologyNodeDto topologyNode);

    /// <summary>
    /// Gets or creates the Integration with the given service ids linked.
    /// </summary>
    /// <param name="name">The intended Integration name.</param>
    /// <param name="description">Intended description persisted at creation.</param>
    /// <param name="serviceIds">Service ids to link.</param>
    /// <param name="relations">Intended (node-id, service-id) relations.</param>
    /// <param name="createIfMissing">False on the preview path — nothing is created.</param>
    /// <param name="correlationId">Outgoing correlation id.</param>
    /// <returns>The Integration id, or null.</returns>
    int? EnsureIntegration(
        string name,
        string description,
        IReadOnlyCollection<int> serviceIds,
        IReadOnlyCollection<(int SourceServiceId, int TargetServiceId)> relations,
        bool createIfMissing,
        Guid correlationId);

    /// <summary>
    /// Resolves the node ids of the given topology nodes within a diagram set.
    /// </summary>
    /// <param name="diagramSetId">The diagram-set id.</param>
    /// <param name="topologyNodes">The topology nodes to resolve.</param>
    /// <returns>The resolved ids.</returns>
    Task<List<int>> ResolveNodeIdsAsync(
        int diagramSetId,
        IReadOnlyCollection<BizTalkTopologyNodeDto> topologyNodes);

    /// <summary>
    /// The active endpoints of the given log agent source.
    /// </summary>
    /// <param name="logAgentSourceId">The log agent source.</param>
    IReadOnlyList<Gallerel.Libraries.Model.Config.EndPoint> ActiveEndPointsOfSource(int logAgentSourceId);
}
