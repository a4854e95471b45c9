/*
 * Reads BizTalk management metadata over SQL: per-application artifact counts, the numeric IDs of
 * an application and the applications it references, and those referenced applications' names. It
 * also queries sampled runtime message flows and turns them into topology edges and string
 * property bags. Methods that take a scope and name open their own connection from
 * `_configConnectionString`. `QueryRuntimeFlowSummariesAsync` uses a connection the caller has
 * already opened. Every SQL text goes through `QualifyManagementSql` or `QualifyRuntimeSql` with
 * the scope before it runs. Small helpers normalise paging, sanitise names into identifier
 * suffixes and make node IDs unique for callers that build topology.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Core;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.SecretManagement;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    /// <summary>
    /// Queries BizTalk management and tracking metadata using the configuration connection string.
    /// </summary>
    public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
    {
        /// <summary>
        /// Reads multiple application overview rows from a SqlCommand and returns a list of DTOs.
        /// Maps columns: Name, Description, and counts for ReceivePortCount, ReceiveLocationCount,
        /// SendPortCount, SendPortGroupCount, OrchestrationCount, MapCount, SchemaCount,
        /// PipelineCount, AssemblyCount, ReferencedApplicationCount.
        /// </summary>
        private static async Task<List<BizTalkDiscoveryApplicationDto>> ReadApplicationSummariesAsync(SqlCommand cmd, CancellationToken ct)
        {
            // Starts empty and grows by one DTO per row, so a query that matches nothing yields an
            // empty list rather than null.
            var results = new List<BizTalkDiscoveryApplicationDto>();

            // The caller owns the command and its connection. The command must already carry its
            // SQL and parameters, and its connection must be open. Only the reader is disposed
            // here.
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // Columns are looked up by name on every row, so the query must alias them exactly
                // as written here. Only Description may be NULL and becomes null. A NULL or
                // non-int value in any count column makes GetInt32 throw, and so does a NULL Name.
                results.Add(new BizTalkDiscoveryApplicationDto(
                    Name:                     reader.GetString(reader.GetOrdinal("Name")),
                    Description:              reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
                    ReceivePortCount:         reader.GetInt32(reader.GetOrdinal("ReceivePortCount")),
                    ReceiveLocationCount:     reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
                    SendPortCount:            reader.GetInt32(reader.GetOrdinal("SendPortCount")),
                    SendPortGroupCount:       reader.GetInt32(reader.GetOrdinal("SendPortGroupCount")),
                    OrchestrationCount:       reader.GetInt32(reader.GetOrdinal("OrchestrationCount")),
                    MapCount:                 reader.GetInt32(reader.GetOrdinal("MapCount")),
                    SchemaCount:              reader.GetInt32(reader.GetOrdinal("SchemaCount")),
                    PipelineCount:            reader.GetInt32(reader.GetOrdinal("PipelineCount")),
                    AssemblyCount:            reader.GetInt32(reader.GetOrdinal("AssemblyCount")),
                    ReferencedApplicationCount: reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount"))));
            }

            return results;
        }

        /// <summary>
        /// Runs a single-row overview query for a single application by name.
        /// Returns null when the application does not exist in BizTalkMgmtDb.
        /// </summary>
        private async Task<BizTalkDiscoveryApplicationDto?> GetApplicationOverviewAsync(BizTalkSqlScope sqlScope, string applicationName, CancellationToken ct)
        {
            // Each call opens a connection of its own, and the using declaration closes it when
            // the method returns or throws.
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);

            await using var cmd = connection.CreateCommand();

            // Query all BizTalk artifact types belonging to this application.
            cmd.CommandText = QualifyManagementSql(@"SELECT
    a.nID               AS ApplicationId,
    a.nvcName           AS [Name],
    a.nvcDescription    AS [Description],
    (SELECT COUNT(*) FROM bts_receiveport           rp  WHERE rp.nApplicationID  = a.nID)  AS ReceivePortCount,
    (SELECT COUNT(*) FROM adm_ReceiveLocation       rl
        INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID
        WHERE rp2.nApplicationID = a.nID)                                                              AS ReceiveLocationCount,
    (SELECT COUNT(*) FROM bts_sendport              sp  WHERE sp.nApplicationID  = a.nID)             AS SendPortCount,
    (SELECT COUNT(*) FROM bts_sendportgroup         spg WHERE spg.nApplicationID = a.nID)             AS SendPortGroupCount,
    (SELECT COUNT(*) FROM bts_orchestration         o
        INNER JOIN bts_assembly asm_o ON o.nAssemblyID = asm_o.nID
        WHERE asm_o.nApplicationID = a.nID)                                                            AS OrchestrationCount,
    (SELECT COUNT(*) FROM bt_MapSpec                m
        INNER JOIN bts_assembly asm_m ON m.assemblyid = asm_m.nID
        WHERE asm_m.nApplicationID = a.nID)                                                            AS MapCount,
    (SELECT COUNT(*) FROM bt_DocumentSpec           d
        INNER JOIN bts_assembly asm_d ON d.assemblyid = asm_d.nID
        WHERE asm_d.nApplicationID = a.nID)                                                            AS SchemaCount,
    (SELECT COUNT(*) FROM bts_pipeline              p
        INNER JOIN bts_assembly asm_p ON p.nAssemblyID = asm_p.nID
        WHERE asm_p.nApplicationID = a.nID)                                                            AS PipelineCount,
    (SELECT COUNT(*) FROM bts_assembly              asm WHERE asm.nApplicationID = a.nID)             AS AssemblyCount,
    (SELECT COUNT(*) FROM bts_application_reference r   WHERE r.nApplicationID = a.nID)               AS ReferencedApplicationCount
FROM bts_application a
WHERE a.nvcName = @Name;", sqlScope);

            // The name is sent as a typed NVARCHAR(256) parameter instead of being spliced into
            // the SQL text.
            cmd.Parameters.Add(new SqlParameter("@Name", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            // Only the first row is read. If no row matches, the method returns null, and any
            // further rows are never consumed.
            if (!await reader.ReadAsync(ct))
            {
                // Application not found
                return null;
            }

            // The column mapping here matches ReadApplicationSummariesAsync, so a change to the
            // column list must be made in both places.
            return new BizTalkDiscoveryApplicationDto(
                Name:                     reader.GetString(reader.GetOrdinal("Name")),
                Description:              reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
                ReceivePortCount:         reader.GetInt32(reader.GetOrdinal("ReceivePortCount")),
                ReceiveLocationCount:     reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
                SendPortCount:            reader.GetInt32(reader.GetOrdinal("SendPortCount")),
                SendPortGroupCount:       reader.GetInt32(reader.GetOrdinal("SendPortGroupCount")),
                OrchestrationCount:       reader.GetInt32(reader.GetOrdinal("OrchestrationCount")),
                MapCount:                 reader.GetInt32(reader.GetOrdinal("MapCount")),
                SchemaCount:              reader.GetInt32(reader.GetOrdinal("SchemaCount")),
                PipelineCount:            reader.GetInt32(reader.GetOrdinal("PipelineCount")),
                AssemblyCount:            reader.GetInt32(reader.GetOrdinal("AssemblyCount")),
                ReferencedApplicationCount: reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount")));
        }

        /// <summary>
        /// Creates the default BizTalk runtime evidence bounds used by the connector.
        /// </summary>
        private static BizTalkRuntimeEvidenceBounds ResolveDefaultRuntimeEvidenceBounds()
        {
            // Every input is null, and both the boolean result and the second out value are
            // discarded. The returned bounds are therefore whatever TryResolve writes to its out
            // parameter for that all-null call.
            BizTalkRuntimeEvidenceBoundsResolver.TryResolve(
                null,
                null,
                null,
                out var bounds,
                out _,
                null);

            return bounds;
        }

        private static async Task<List<BizTalkRuntimeFlowSummary>> QueryRuntimeFlowSummariesAsync(
            SqlConnection connection,
            BizTalkSqlScope sqlScope,
            string applicationName,
            BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds,
            CancellationToken ct)
        {
            // The connection is borrowed from the caller, who must have opened it and who keeps
            // ownership of it; only the command and reader are disposed here.
            await using var cmd = connection.CreateCommand();
            // The SQL is first generated with the management database path taken from the scope,
            // then qualified for the runtime side using the same scope.
            cmd.CommandText = QualifyRuntimeSql(DiscoverySql.BuildRuntimeFlowEvidence(sqlScope.MgmtDatabasePath), sqlScope);
            cmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });
            // Both window ends are converted to UTC DateTime values for DateTime2 parameters, so
            // the query compares against UTC timestamps whatever offset the bounds carried.
            cmd.Parameters.Add(new SqlParameter("@FromDateUtc", System.Data.SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.FromDate.UtcDateTime });
            cmd.Parameters.Add(new SqlParameter("@ToDateUtc", System.Data.SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.ToDate.UtcDateTime });
            // MaxEntries limits how many flow rows the SQL returns, which is why the sampled count
            // can stop at the configured cap.
            cmd.Parameters.Add(new SqlParameter("@FlowTake", System.Data.SqlDbType.Int) { Value = runtimeEvidenceBounds.MaxEntries });

            var results = new List<BizTalkRuntimeFlowSummary>();
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // A NULL MessageType becomes an empty string. The counts go through
                // Convert.ToInt32, so a bigint column such as a COUNT_BIG result is accepted. A
                // value above 2,147,483,647 throws OverflowException instead of wrapping.
                results.Add(new BizTalkRuntimeFlowSummary(
                    SourceName: reader.GetString(reader.GetOrdinal("SourceName")),
                    SourceKind: reader.GetString(reader.GetOrdinal("SourceKind")),
                    TargetName: reader.GetString(reader.GetOrdinal("TargetName")),
                    TargetKind: reader.GetString(reader.GetOrdinal("TargetKind")),
                    MessageType: GetNullableString(reader, "MessageType") ?? string.Empty,
                    InstanceCount: Convert.ToInt32(reader.GetValue(reader.GetOrdinal("InstanceCount")), CultureInfo.InvariantCulture),
                    ObservedCount: Convert.ToInt32(reader.GetValue(reader.GetOrdinal("ObservedCount")), CultureInfo.InvariantCulture),
                    FirstSeenUtc: ReadUtcDateTimeOffset(reader, "FirstSeenUtc"),
                    LastSeenUtc: ReadUtcDateTimeOffset(reader, "LastSeenUtc")));
            }

            return results;
        }

        /// <summary>
        /// Builds a concise reason string when runtime evidence exists.
        /// </summary>
        public static string? BuildDynamicRecommendationReason(BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
        {
            // With no activity, a reason already carried by the evidence wins. Only when it is
            // null is a generic "no activity in window" message built from the bounds.
            if (!runtimeEvidence.HasActivity)
            {
                return runtimeEvidence.SkipReason ?? BuildDynamicSkipReason(runtimeEvidence.Bounds);
            }

            // The noun is built from the fixed stem "entr" plus a suffix: a count of 1 gives "1
            // sampled entry" and a count of 3 gives "3 sampled entries". The capped variant
            // additionally says the configured cap was hit.
            return runtimeEvidence.HitEntryLimit
                ? string.Create(CultureInfo.InvariantCulture, $"Observed DTA runtime activity in window {runtimeEvidence.Bounds.ToWindowSummary()}. Sampled {runtimeEvidence.SampledEntryCount} entr{(runtimeEvidence.SampledEntryCount == 1 ? "y" : "ies")} and hit the configured cap.")
                : string.Create(CultureInfo.InvariantCulture, $"Observed DTA runtime activity in window {runtimeEvidence.Bounds.ToWindowSummary()} ({runtimeEvidence.SampledEntryCount} sampled entr{(runtimeEvidence.SampledEntryCount == 1 ? "y" : "ies")}).");
        }

        /// <summary>
        /// Builds a skip reason when no runtime activity was found.
        /// </summary>
        internal static string BuildDynamicSkipReason(BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds)
            => string.Create(CultureInfo.InvariantCulture, $"No DTA runtime activity was found in window {runtimeEvidenceBounds.ToWindowSummary()}.");

        /// <summary>
        /// Keys compare case-insensitively. Booleans come from bool.ToString, so they read "True"
        /// or "False". Dates use the round-trip "O" format, and a null SkipReason is stored as an
        /// empty string so every value is non-null.
        /// </summary>
        private static Dictionary<string, string> CreateRuntimeEvidenceProperties(BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["BizTalk.RuntimeEvidence.Available"] = runtimeEvidence.HasActivity.ToString(),
                ["BizTalk.RuntimeEvidence.Status"] = runtimeEvidence.Status,
                ["BizTalk.RuntimeEvidence.FromDateUtc"] = runtimeEvidence.Bounds.FromDate.ToString("O", CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeEvidence.ToDateUtc"] = runtimeEvidence.Bounds.ToDate.ToString("O", CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeEvidence.MaxEntries"] = runtimeEvidence.Bounds.MaxEntries.ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeEvidence.SampledEntryCount"] = runtimeEvidence.SampledEntryCount.ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeEvidence.HitEntryLimit"] = runtimeEvidence.HitEntryLimit.ToString(),
                ["BizTalk.RuntimeEvidence.SkipReason"] = runtimeEvidence.SkipReason ?? string.Empty
            };
        }

        private static void StampRuntimeEvidence(
            string applicationName,
            List<BizTalkTopologyNodeDto> nodes,
            List<BizTalkTopologyEdgeDto> edges,
            BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
        {
            // Edges are appended to the caller's list in place. When there is no activity or no
            // flow rows, the list is left untouched.
            if (!runtimeEvidence.HasActivity)
            {
                return;
            }

            if (runtimeEvidence.RuntimeFlows.Count == 0)
            {
                return;
            }

            foreach (var flow in runtimeEvidence.RuntimeFlows)
            {
                // Both ends are matched against nodes that already exist. A flow is dropped
                // without an edge whenever either end cannot be resolved to a node ID.
                var sourceId = ResolveNodeId(nodes, flow.SourceKind, flow.SourceName, applicationName);
                var targetId = ResolveNodeId(nodes, flow.TargetKind, flow.TargetName, applicationName);
                if (sourceId is null || targetId is null)
                {
                    continue;
                }

                // The edge takes its technology from the target node, found by a case-insensitive
                // ID match. It stays null if no node with that ID is present.
                var technology = nodes.FirstOrDefault(node => string.Equals(node.Id, targetId, StringComparison.OrdinalIgnoreCase))?.Technology;

                // One edge is added per resolved flow with no de-duplication, so two flows between
                // the same pair of nodes produce two runtime-flow edges.
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = sourceId,
                    TargetId = targetId,
                    EdgeType = "runtime-flow",
                    Label = "Observed runtime activity",
                    Technology = technology,
                    Properties = CreateRuntimeFlowProperties(runtimeEvidence, flow, technology)
                });
            }
        }

        private static Dictionary<string, string> CreateRuntimeFlowProperties(
            BizTalkRuntimeEvidenceQueryResult runtimeEvidence,
            BizTalkRuntimeFlowSummary flow,
            string? technology)
        {
            // A LastSeen earlier than FirstSeen gives a negative span, which the DurationSeconds
            // entry clamps to 0. The cast to long truncates, so 90.7 seconds is written as "90".
            var duration = flow.LastSeenUtc - flow.FirstSeenUtc;
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["BizTalk.RuntimeFlow.Action"] = "Observed runtime activity",
                ["BizTalk.RuntimeFlow.Segment"] = "DTA message route",
                ["BizTalk.RuntimeFlow.Technology"] = technology ?? string.Empty,
                ["BizTalk.RuntimeFlow.InstanceCount"] = flow.InstanceCount.ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.ObservedCount"] = flow.ObservedCount.ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.MessageType"] = flow.MessageType,
                ["BizTalk.RuntimeFlow.MessageTypeDisplay"] = flow.MessageType,
                ["BizTalk.RuntimeFlow.MessageTypeCount"] = flow.InstanceCount.ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.FirstSeenUtc"] = flow.FirstSeenUtc.ToString("O", CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.LastSeenUtc"] = flow.LastSeenUtc.ToString("O", CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.DurationSeconds"] = Math.Max(0L, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture),
                ["BizTalk.RuntimeFlow.DurationSummary"] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration),
                ["BizTalk.RuntimeFlow.SkipReason"] = runtimeEvidence.HitEntryLimit ? "Runtime evidence was truncated at the configured sample cap." : string.Empty,
            };
        }

        /// <summary>
        /// Enforces the default cap of 50 and max cap of 200 on take, and ensures skip is non-negative.
        /// </summary>
        private static (int take, int skip) NormalizePaging(int take, int skip)
        {
            // For example, take 0 becomes 50, take 500 becomes 200, and skip -3 becomes 0. A take
            // of 120 with skip 40 passes through unchanged.
            if (take <= 0) take = 50;
            if (take > 200) take = 200;
            if (skip < 0) skip = 0;
            return (take, skip);
        }

        /// <summary>
        /// Replaces non-alphanumeric characters with '_', producing a safe identifier suffix.
        /// </summary>
        internal static string Sanitize(string name)
        {
            // The output always has the same length as the input. "My.App-1" becomes "My_App_1",
            // while Unicode letters such as "é" are kept because char.IsLetterOrDigit accepts
            // them. A null name throws when Length is read.
            var sb = new char[name.Length];
            for (var i = 0; i < name.Length; i++)
                sb[i] = char.IsLetterOrDigit(name[i]) ? name[i] : '_';
            return new string(sb);
        }

        /// <summary>
        /// Ensures that candidateId is unique in the nodes list by appending _2, _3, etc. if needed.
        /// </summary>
        private static string CreateUniqueNodeId(List<BizTalkTopologyNodeDto> nodes, string candidateId)
        {
            // Matching ignores case. With existing IDs "rp_A" and "rp_a_2", the candidate "RP_A"
            // collides twice and comes back as "RP_A_3". Nothing is added to the list, so the
            // caller must add the node before asking for another ID.
            if (!nodes.Any(node => string.Equals(node.Id, candidateId, StringComparison.OrdinalIgnoreCase)))
            {
                return candidateId;
            }

            var suffix = 2;
            while (nodes.Any(node => string.Equals(node.Id, $"{candidateId}_{suffix}", StringComparison.OrdinalIgnoreCase)))
            {
                suffix++;
            }

            return $"{candidateId}_{suffix}";
        }

        /// <summary>
        /// Retrieves the primary application's nID and, optionally, the IDs of its referenced applications.
        /// Returns an empty list when the application is not found.
        /// </summary>
        private async Task<List<int>> ResolveApplicationIdsAsync(
            BizTalkSqlScope sqlScope,
            string applicationName,
            bool includeReferenced,
            CancellationToken ct)
        {
            // A single connection serves both commands in turn, and it is closed when the method
            // exits.
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);

            await using var cmd = connection.CreateCommand();
            cmd.CommandText = QualifyManagementSql(
                "SELECT a.nID\r\nFROM bts_application a\r\nWHERE a.nvcName = @ApplicationName;",
                sqlScope);
            cmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

            // ExecuteScalarAsync returns the first column of the first row. No row and a NULL
            // value are both treated as "not found", which gives an empty list, so callers cannot
            // tell that apart from other failures by the result alone.
            var scalar = await cmd.ExecuteScalarAsync(ct);
            if (scalar is null or DBNull)
            {
                return new List<int>();
            }

            // The primary application's ID is always the first element. Referenced IDs follow in
            // the order the reader returns them.
            var appId = Convert.ToInt32(scalar);
            var ids = new List<int> { appId };

            if (includeReferenced)
            {
                // This second command runs only after the scalar call has finished reading, so the
                // shared connection has no open reader when it executes.
                await using var refCmd = connection.CreateCommand();
                refCmd.CommandText = QualifyManagementSql(
                    "SELECT r.nReferencedApplicationID\r\nFROM bts_application_reference r\r\nWHERE r.nApplicationID = @ApplicationId;",
                    sqlScope);
                refCmd.Parameters.Add(new SqlParameter("@ApplicationId", System.Data.SqlDbType.Int) { Value = appId });

                await using var reader = await refCmd.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    ids.Add(reader.GetInt32(0));
                }
            }

            return ids;
        }

        /// <summary>
        /// Adds one parameter per application ID and returns a comma-separated list of the
        /// parameter placeholder names (e.g. "@appId0, @appId1").
        /// </summary>
        private static string BuildInClause(SqlCommand cmd, List<int> applicationIds)
        {
            // Parameter names come from the position in the list, and the parameters are added to
            // the given command as Int values. The returned text is meant to be placed inside an
            // IN (...) clause of that same command.
            var paramNames = new string[applicationIds.Count];
            for (int i = 0; i < applicationIds.Count; i++)
            {
                var paramName = $"@appId{i}";
                paramNames[i] = paramName;
                cmd.Parameters.Add(new SqlParameter(paramName, System.Data.SqlDbType.Int) { Value = applicationIds[i] });
            }
            return string.Join(", ", paramNames);
        }

        /// <summary>
        /// Returns the names of applications that the named application depends on (via bts_application_reference).
        /// Returns an empty list when the application is not found or has no dependencies.
        /// </summary>
        private async Task<List<string>> GetReferencedApplicationNamesAsync(BizTalkSqlScope sqlScope, string applicationName, CancellationToken ct)
        {
            // Opens a separate connection just for this lookup and closes it on return.
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);

            await using var cmd = connection.CreateCommand();
            // The self-join resolves each reference row to the referenced application's name.
            // ORDER BY gives a stable alphabetical list. An unknown application name and an
            // application with no references both yield no rows.
            cmd.CommandText = QualifyManagementSql(@"SELECT a2.nvcName AS ReferencedApplicationName
FROM bts_application a1
INNER JOIN bts_application_reference r ON r.nApplicationID = a1.nID
INNER JOIN bts_application a2 ON a2.nID = r.nReferencedApplicationID
WHERE a1.nvcName = @ApplicationName
ORDER BY a2.nvcName;", sqlScope);

            cmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

            var names = new List<string>();
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // Reads column 0 by position, so the SELECT must keep the name as its first
                // column. A NULL name would make GetString throw.
                names.Add(reader.GetString(0));
            }

            return names;
        }
    }
}
