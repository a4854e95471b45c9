// Runs the topology loaders of BizTalkDiscoveryService.TopologyLoaders.cs/.BindingReader.cs with the lists, scope and connection of the calling discovery step.
#nullable enable

using Microsoft.Data.SqlClient;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService
{
    private sealed partial class ReceivePortTopologyLoader
    {
        /// <summary>
        /// Filled through an object initializer by the wrappers below. null! only satisfies the
        /// nullable checks; nothing here enforces that the fields are assigned.
        /// </summary>
        public List<int> applicationIds = null!;
        public BizTalkSqlScope sqlScope = null!;
        public CancellationToken ct;
        /// <summary>
        /// These are the calling step's own list objects, not copies, so whatever the loader
        /// changes in them is visible to the discovery step.
        /// </summary>
        public List<BizTalkTopologyNodeDto> nodes = null!;
        public List<BizTalkTopologyEdgeDto> edges = null!;
        public string appNodeId = null!;
        /// <summary>
        /// Borrowed from the caller: nothing here opens, closes or disposes it.
        /// </summary>
        public SqlConnection connection = null!;
    }

    private sealed partial class SchemaNodeFilter
    {
        /// <summary>
        /// Both may stay null; nothing here requires either field to be set.
        /// </summary>
        public string? schemaName;
        public string? preferredApplicationName;
    }

    /// <summary>
    /// Each call builds a fresh loader, so loaders share no state between calls. The loader's task
    /// is returned without being awaited here, so its exceptions and cancellation reach the caller
    /// when it awaits.
    /// </summary>
    private static Task ReceiveLocationDiscovery_ProcessRowsAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, SqlConnection connection, string sql, CancellationToken ct)
        => new ReceiveLocationTopologyLoader { nodes = nodes, edges = edges, appNodeId = appNodeId, sqlScope = sqlScope, applicationIds = applicationIds, connection = connection, ct = ct }.LoadReceiveLocationsAsync(sql);

    /// <summary>
    /// Follows the same pattern for send ports: one new loader per call, run with the given SQL.
    /// </summary>
    private static Task SendPortDiscovery_ProcessRowsAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, SqlConnection connection, string sql, CancellationToken ct)
        => new SendPortTopologyLoader { nodes = nodes, edges = edges, appNodeId = appNodeId, sqlScope = sqlScope, applicationIds = applicationIds, connection = connection, ct = ct }.LoadSendPortsAsync(sql);

    /// <summary>
    /// Follows the same pattern for send port groups, again with a loader built fresh for each
    /// call.
    /// </summary>
    private static Task SendPortGroupDiscovery_ProcessRowsAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, SqlConnection connection, string sql, CancellationToken ct)
        => new SendPortGroupTopologyLoader { nodes = nodes, edges = edges, appNodeId = appNodeId, sqlScope = sqlScope, applicationIds = applicationIds, connection = connection, ct = ct }.LoadSendPortGroupsAsync(sql);

    /// <summary>
    /// Takes the connection first, unlike the three methods above, and passes no appNodeId to the
    /// reader.
    /// </summary>
    private static Task AddOrchestrationBindingEdgesFromQueryAsync(SqlConnection connection, List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, BizTalkSqlScope sqlScope, List<int> applicationIds, string sql, CancellationToken ct)
        => new OrchestrationBindingReader { connection = connection, nodes = nodes, edges = edges, sqlScope = sqlScope, applicationIds = applicationIds, ct = ct }.ReadBindingsAsync(sql);
}
