/*
 * Builds pieces of a BizTalk topology graph and the DTA runtime evidence for one application.
 * SchemaNodeFilter tests a schema node against a name and a preferred application name.
 * OrchestrationBindingReader runs a management query limited to a set of application ids and turns
 * each row into binding edges between nodes that were already collected. The runtime evidence
 * method first counts sampled activity and only then loads flow summaries over the same open
 * connection. A SqlException there becomes an "Unavailable" result instead of propagating.
 */
#nullable enable
namespace Gallerel.WebAPICore.Services;

using System.Data;
using System.Globalization;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Gallerel.WebApiCore.ApiControllers.Dtos;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    private sealed partial class SchemaNodeFilter
    {
        /// <summary>
        /// True when any of DocSpecName, Name, MessageType, FullName or the node label equals
        /// schemaName, ignoring case; the chain stops at the first match.
        /// </summary>
        internal bool MatchesSchema(BizTalkTopologyNodeDto schema)
        {
            return string.Equals(schema.Properties?.GetValueOrDefault("DocSpecName"), schemaName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(schema.Properties?.GetValueOrDefault("Name"), schemaName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(schema.Properties?.GetValueOrDefault("MessageType"), schemaName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(schema.Properties?.GetValueOrDefault("FullName"), schemaName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(schema.Label, schemaName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the ApplicationName property is consulted, compared without regard to case.
        /// </summary>
        internal bool MatchesPreferredApplication(BizTalkTopologyNodeDto schema)
        {
            return string.Equals(schema.Properties?.GetValueOrDefault("ApplicationName"), preferredApplicationName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Its public fields act as inputs and must all be assigned before ReadBindingsAsync runs: it
    /// reads nodes, appends to the shared edges list, and uses the caller's already open
    /// connection.
    /// </summary>
    private sealed class OrchestrationBindingReader
    {
        public List<int> applicationIds;
        public BizTalkSqlScope sqlScope;
        public CancellationToken ct;
        public List<BizTalkTopologyNodeDto> nodes;
        public List<BizTalkTopologyEdgeDto> edges;
        public SqlConnection connection;

        /// <summary>
        /// The sql argument is a format string whose placeholder receives the IN clause. That
        /// clause is built on this same command, so its parameters belong to the command that
        /// executes it.
        /// </summary>
        internal async Task ReadBindingsAsync(string sql)
        {
            await using var cmd = connection.CreateCommand();

            var sqlClause = BuildInClause(cmd, applicationIds);
            cmd.CommandText = QualifyManagementSql(string.Format(sql, sqlClause), sqlScope);

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var orchestrationName = reader.GetString(reader.GetOrdinal("Name"));
                var orchestrationApplicationName = GetNullableString(reader, "OrchestrationApplicationName");
                // When the orchestration has no node in the graph, the row is skipped entirely, so
                // none of its port edges are added.
                var orchestrationNodeId = ResolveNodeId(nodes, "Orchestration", orchestrationName, orchestrationApplicationName);
                if (orchestrationNodeId == null)
                {
                    continue;
                }

                var portName = GetNullableString(reader, "PortName");
                var bindingType = GetNullableString(reader, "BindingType");

                var receivePortName = GetNullableString(reader, "ReceivePortName");
                // Receive ports point into the orchestration, while send ports and send port
                // groups point out of it. One row can yield up to three edges, and all of them
                // share the row's port name as label and its binding type as technology.
                if (!string.IsNullOrWhiteSpace(receivePortName))
                {
                    var receivePortNodeId = ResolveNodeId(nodes, "ReceivePort", receivePortName, GetNullableString(reader, "ReceivePortApplicationName"));
                    if (receivePortNodeId != null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = receivePortNodeId,
                            TargetId = orchestrationNodeId,
                            EdgeType = "orchestration-binding",
                            Label = portName,
                            Technology = bindingType
                        });
                    }
                }

                var sendPortName = GetNullableString(reader, "SendPortName");
                if (!string.IsNullOrWhiteSpace(sendPortName))
                {
                    // A port name with no matching node is silently dropped, but the row's other
                    // edges are still added.
                    var sendPortNodeId = ResolveNodeId(nodes, "SendPort", sendPortName, GetNullableString(reader, "SendPortApplicationName"));
                    if (sendPortNodeId != null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = orchestrationNodeId,
                            TargetId = sendPortNodeId,
                            EdgeType = "orchestration-binding",
                            Label = portName,
                            Technology = bindingType
                        });
                    }
                }

                var sendPortGroupName = GetNullableString(reader, "SendPortGroupName");
                if (!string.IsNullOrWhiteSpace(sendPortGroupName))
                {
                    var sendPortGroupNodeId = ResolveNodeId(nodes, "SendPortGroup", sendPortGroupName, GetNullableString(reader, "SendPortGroupApplicationName"));
                    if (sendPortGroupNodeId != null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = orchestrationNodeId,
                            TargetId = sendPortGroupNodeId,
                            EdgeType = "orchestration-binding",
                            Label = portName,
                            Technology = bindingType
                        });
                    }
                }
            }
        }
    }

    // -------------------------------------------------------
    // Private: Runtime evidence helpers (DTA)
    // -------------------------------------------------------

    private async Task<BizTalkRuntimeEvidenceQueryResult> GetRuntimeEvidenceWorkerPrivate(
        BizTalkSqlScope sqlScope,
        string applicationName,
        BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds,
        CancellationToken ct)
    {
        try
        {
            // This connection uses the configured connection string, and it is reused for the flow
            // summary query before being disposed.
            await using var connection = new SqlConnection(this._configConnectionString);
            await connection.OpenAsync(ct);

            await using var cmd = connection.CreateCommand();
            cmd.CommandText = QualifyRuntimeSql(DiscoverySql.BuildSampleRuntimeEvidence(sqlScope.MgmtDatabasePath), sqlScope);
            cmd.Parameters.Add(new SqlParameter("@ApplicationName", SqlDbType.NVarChar, 256) { Value = applicationName });
            cmd.Parameters.Add(new SqlParameter("@FromDateUtc", SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.FromDate.UtcDateTime });
            cmd.Parameters.Add(new SqlParameter("@ToDateUtc", SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.ToDate.UtcDateTime });
            // The sample size is MaxEntries + 1 so that the returned count can exceed the limit
            // and reveal truncation. With MaxEntries 50, a count of 51 gives hasMore true, 50
            // flows and "Truncated"; a count of 30 gives 30 flows and "Available".
            cmd.Parameters.Add(new SqlParameter("@SampleTake", SqlDbType.Int) { Value = runtimeEvidenceBounds.MaxEntries + 1 });

            var countValue = await cmd.ExecuteScalarAsync(ct);

            var hasMore = countValue != null
                && countValue is not DBNull
                && Convert.ToInt32(countValue, CultureInfo.InvariantCulture) > runtimeEvidenceBounds.MaxEntries;

            // A null or DBNull scalar counts as zero samples.
            var sampleCount = countValue == null || countValue is DBNull
                ? 0
                : Convert.ToInt32(countValue, CultureInfo.InvariantCulture);

            var maxFlows = Math.Min(sampleCount, runtimeEvidenceBounds.MaxEntries);
            // The second query runs only when at least one sample exists.
            var sampledFlows = maxFlows == 0
                ? new List<BizTalkRuntimeFlowSummary>()
                : await QueryRuntimeFlowSummariesAsync(connection, sqlScope, applicationName, runtimeEvidenceBounds, ct);

            // With no samples, the result reports "NoEvidence" together with a skip reason derived
            // from the bounds. Otherwise the flow count is capped at MaxEntries.
            return maxFlows == 0
                ? new BizTalkRuntimeEvidenceQueryResult(runtimeEvidenceBounds, false, 0, false, "NoEvidence", BuildDynamicSkipReason(runtimeEvidenceBounds))
                : new BizTalkRuntimeEvidenceQueryResult(runtimeEvidenceBounds, true, maxFlows, hasMore, hasMore ? "Truncated" : "Available", null)
                {
                    RuntimeFlows = sampledFlows
                };
        }
        catch (SqlException ex)
        {
            // Only SqlException is handled here; any other exception, including cancellation,
            // reaches the caller.
            this._logger.LogWarning(ex, "Failed to query DTA for activity of '{ApplicationName}'.", applicationName);
            return new BizTalkRuntimeEvidenceQueryResult(runtimeEvidenceBounds, false, 0, false, "Unavailable", string.Create(CultureInfo.InvariantCulture, $"DTA runtime evidence could not be queried for window {runtimeEvidenceBounds.ToWindowSummary()}."));
        }
    }
}
