/*
 * Supplies the SQL text and helpers for discovering BizTalk environments, applications and runtime
 * port flows, plus topology-node building for external endpoints. ActiveEnvironments reads the log
 * store for active, non-deleted BizTalk log agents and the server and database names of each one's
 * management and DTA stores. The application queries page or search the management database with
 * per-application artifact counts, and the DTA queries probe for message events at the
 * application's ports. The two builder methods splice an optional management-database prefix into
 * DTA-side SQL so ports can be resolved across databases. EnsureExternalEndpointNode mutates a
 * caller-owned node list, reusing a node when its endpoint key already exists.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Contracts.LogRestApi.Dtos;
using Gallerel.Contracts.LogRestApi.Models;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Services.Queries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.WebAPICore.Services {
    /// <summary>
    /// BizTalk Server discovery service.
    /// Queries the BizTalk Management (MgmtDb) and DTA databases.
    /// </summary>
    public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService {
        // ---------------------------------------------------------------
        // SQL queries.
        // ---------------------------------------------------------------
        public static class DiscoverySql {
            /// <summary>Returns all active BizTalk environments (active, non-deleted BizTalk LogAgents).</summary>
            public const string ActiveEnvironments = @"SELECT
    las.LogAgentValueId,
    las.LogAgentSourceId,
    las.Name            AS LogAgentName,
    las.Name            AS EnvironmentDisplayName,
    bla.MgmtServerName,
    bla.MgmtDatabaseName,
    bla.DTAServerName,
    bla.DTADatabaseName
FROM BizTalkLogAgents bla
INNER JOIN LogAgentSources las ON bla.LogAgentSourceId = las.LogAgentSourceId
WHERE bla.IsActive = 1 AND bla.IsDeleted = 0
  AND las.IsActive = 1 AND las.IsDeleted = 0;";

            /// <summary>Lists BizTalk applications with their artifact counts, one page at a time.</summary>
            public const string ListApplications = @"SELECT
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
ORDER BY a.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>Searches BizTalk applications by name term.</summary>
            public const string SearchApplications = @"SELECT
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
WHERE a.nvcName LIKE N'%' + @Term + N'%'
ORDER BY a.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>Get single application overview for inventory snapshots.</summary>
            public const string GetApplicationOverview = @"SELECT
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
WHERE a.nvcName = @Name;";

            /// <summary>Returns a row if the application has DTA message-in/message-out events.</summary>
            public const string HasDtaActivity = @"SELECT TOP 1 1
FROM dta_MessageInOutEvents mio
INNER JOIN dta_PortName pn ON pn.nPortId = mio.nPortId
WHERE pn.strPortName COLLATE DATABASE_DEFAULT IN (
    SELECT sp.nvcName COLLATE DATABASE_DEFAULT
    FROM [{MgmtDatabaseName}].dbo.bts_sendport sp
    JOIN [{MgmtDatabaseName}].dbo.bts_application a ON sp.nApplicationID = a.nID
    WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
    UNION ALL
    SELECT rp.nvcName COLLATE DATABASE_DEFAULT
    FROM [{MgmtDatabaseName}].dbo.bts_receiveport rp
    JOIN [{MgmtDatabaseName}].dbo.bts_application a ON rp.nApplicationID = a.nID
    WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
);";

            /// <summary>
            /// Counts actual observed DTA MessageIn/MessageOut events for a bounded receive/send-port sample across
            /// the selected time window.
            /// </summary>
            public static string BuildSampleRuntimeEvidence(string mgmtDatabasePath) {
                // A blank path leaves table names unqualified, so they resolve in the connection's
                // current database; otherwise "[MgmtDb]" yields "[MgmtDb].dbo.bts_sendport". The
                // path is spliced in as text rather than passed as a parameter, so it must already
                // be a valid SQL database reference.
                string mgmtPrefix = string.IsNullOrWhiteSpace(mgmtDatabasePath) ? string.Empty : mgmtDatabasePath + ".dbo.";
                // The inner TOP takes the newest events first, so the count is capped at
                // @SampleTake: with @SampleTake = 500 and 1200 matching events, the result is 500.
                // Both time bounds are inclusive, and @ApplicationName, @FromDateUtc, @ToDateUtc
                // and @SampleTake must all be bound.
                return $@"SELECT COUNT_BIG(1)
FROM (
    SELECT TOP (@SampleTake) mio.nEventId
    FROM dta_MessageInOutEvents mio
    INNER JOIN dta_PortName pn ON pn.nPortId = mio.nPortId
    WHERE pn.strPortName COLLATE DATABASE_DEFAULT IN (
        SELECT sp.nvcName COLLATE DATABASE_DEFAULT
        FROM {mgmtPrefix}bts_sendport sp
        JOIN {mgmtPrefix}bts_application a ON sp.nApplicationID = a.nID
        WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
        UNION ALL
        SELECT rp.nvcName COLLATE DATABASE_DEFAULT
        FROM {mgmtPrefix}bts_receiveport rp
        JOIN {mgmtPrefix}bts_application a ON rp.nApplicationID = a.nID
        WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
    )
    AND mio.dtTimestamp >= @FromDateUtc
    AND mio.dtTimestamp <= @ToDateUtc
    ORDER BY mio.dtTimestamp DESC,
             mio.nEventId DESC
) sample;";
            }

            /// <summary>
            /// Returns direct receive-port -> send-port runtime flows for an application across a bounded window.
            /// Pairing requires both endpoints (1) to be registered to the same BizTalk application and
            /// (2) to observe the same message instance.
            /// </summary>
            public static string BuildRuntimeFlowEvidence(string mgmtDatabasePath) {
                // Uses the same prefix rule as BuildSampleRuntimeEvidence: blank means the current
                // database, otherwise "<path>.dbo." is put before each management table.
                string mgmtPrefix = string.IsNullOrWhiteSpace(mgmtDatabasePath) ? string.Empty : mgmtDatabasePath + ".dbo.";
                // AppPorts labels each of the application's port names as SendPort or ReceivePort.
                // SampleEvents keeps the newest @FlowTake events at those ports within the window.
                // FlowPairs joins a Receive event to a Send event for the same message instance at
                // a different port. The final step joins back every sampled event of either side's
                // service instance and groups per source, target and message type. Pairs are found
                // only inside the sample, so a receive that falls outside the TOP cut is not
                // matched. MessageType prefers the target's schema, then the source's, then an
                // empty string.
                return $@"WITH AppPorts AS (
    SELECT sp.nvcName COLLATE DATABASE_DEFAULT AS PortName,
        N'SendPort' AS PortKind
    FROM {mgmtPrefix}bts_sendport sp
    JOIN {mgmtPrefix}bts_application app ON sp.nApplicationID = app.nID
    WHERE app.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
    UNION ALL
    SELECT rp.nvcName COLLATE DATABASE_DEFAULT AS PortName,
        N'ReceivePort' AS PortKind
    FROM {mgmtPrefix}bts_receiveport rp
    JOIN {mgmtPrefix}bts_application app ON rp.nApplicationID = app.nID
    WHERE app.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
), SampleEvents AS (
    SELECT TOP (@FlowTake)
        mf.[Event/EventID] AS EventId,
        mf.[Event/Timestamp] AS EventTimestamp,
        mf.[Event/Port] AS PortName,
        ap.PortKind,
        mf.[Event/Direction] AS Direction,
        mf.[MessageInstance/SchemaName] AS SchemaName,
        mf.[ServiceInstance/InstanceID] AS ServiceInstanceId,
        mf.[MessageInstance/InstanceID] AS MessageInstanceId
    FROM dtav_MessageFacts mf
    JOIN AppPorts ap ON ap.PortName = mf.[Event/Port] COLLATE DATABASE_DEFAULT
    WHERE mf.[Event/Timestamp] >= @FromDateUtc
   AND mf.[Event/Timestamp] <= @ToDateUtc
    ORDER BY mf.[Event/Timestamp] DESC,
       mf.[Event/EventID] DESC
), FlowPairs AS (
    SELECT sourceEvent.PortName AS SourceName,
        sourceEvent.PortKind AS SourceKind,
        targetEvent.PortName AS TargetName,
        targetEvent.PortKind AS TargetKind,
        COALESCE(NULLIF(targetEvent.SchemaName, N''), NULLIF(sourceEvent.SchemaName, N''), N'') AS MessageType,
        sourceEvent.MessageInstanceId,
        sourceEvent.ServiceInstanceId AS SourceServiceInstanceId,
        targetEvent.ServiceInstanceId AS TargetServiceInstanceId
    FROM SampleEvents sourceEvent
    JOIN SampleEvents targetEvent
   ON sourceEvent.MessageInstanceId = targetEvent.MessageInstanceId
  AND sourceEvent.PortName <> targetEvent.PortName
  AND sourceEvent.Direction = N'Receive'
  AND targetEvent.Direction = N'Send'
)
SELECT flow.SourceName,
    flow.SourceKind,
    flow.TargetName,
    flow.TargetKind,
    flow.MessageType,
    COUNT(DISTINCT flow.MessageInstanceId) AS InstanceCount,
    COUNT(DISTINCT observed.EventId) AS ObservedCount,
    MIN(observed.EventTimestamp) AS FirstSeenUtc,
    MAX(observed.EventTimestamp) AS LastSeenUtc
FROM FlowPairs flow
JOIN SampleEvents observed
  ON observed.ServiceInstanceId IN (flow.SourceServiceInstanceId, flow.TargetServiceInstanceId)
GROUP BY flow.SourceName,
      flow.SourceKind,
      flow.TargetName,
      flow.TargetKind,
      flow.MessageType
ORDER BY MIN(observed.EventTimestamp),
      flow.SourceName,
      flow.TargetName,
      flow.MessageType;";
            }

        }

        /// <summary>
        /// Management-database table names kept beside DtaTableNames. The list also covers adapter,
        /// transport, transform, group-membership and orchestration-binding tables that the queries
        /// in this class do not read.
        /// </summary>
        private static readonly string[] MgmtTableNames = [
            "adm_ReceiveLocation",
            "adm_Adapter",
            "bts_application",
            "bts_application_reference",
            "bts_receiveport",
            "bts_sendport",
            "bts_sendport_transport",
            "bts_sendportgroup",
            "bts_spg_sendport",
            "bts_orchestration",
            "bts_orchestration_port",
            "bts_orchestration_port_binding",
            "bts_assembly",
            "bt_MapSpec",
            "bt_DocumentSpec",
            "bts_pipeline",
            "bts_receiveport_transform",
            "bts_sendport_transform"
        ];

        /// <summary>
        /// DTA-side table names, including both views the flow and sample queries read and a
        /// service-facts view they do not.
        /// </summary>
        private static readonly string[] DtaTableNames = [
            "dta_MessageInOutEvents",
            "dta_PortName",
            "dtav_MessageFacts",
            "dtav_ServiceFacts"
        ];

        /// <summary>
        /// Matches each run of characters outside A-Z, a-z and 0-9. With an empty replacement,
        /// "WCF-BasicHttp" becomes "WCFBasicHttp", which matches the WCFBASICHTTP key of
        /// AdapterTechnologyCanonicalMap under its ignore-case comparer.
        /// </summary>
        private static readonly Regex AdapterCanonicalKeySanitizer = new("[^A-Za-z0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Maps collapsed, punctuation-free adapter names to display names. Lookups ignore case.
        /// Some keys are aliases that share a value, such as FILEDROP to FILE and FORMATNAME to
        /// MSMQ.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> AdapterTechnologyCanonicalMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                ["HTTP"] = "HTTP",
                ["SOAP"] = "SOAP",
                ["FILE"] = "FILE",
                ["FILEDROP"] = "FILE",
                ["WINDOWSSHAREPOINTSERVICES"] = "Windows SharePoint Services",
                ["SMTP"] = "SMTP",
                ["WCFSQL"] = "WCF-SQL",
                ["FTP"] = "FTP",
                ["POP3"] = "POP3",
                ["MSMQ"] = "MSMQ",
                ["FORMATNAME"] = "MSMQ",
                ["MQSERIES"] = "MQSeries",
                ["EVENTHUB"] = "EventHub",
                ["OFFICE365OUTLOOKCALENDAR"] = "Office365 Outlook Calendar",
                ["OFFICE365OUTLOOKEMAIL"] = "Office365 Outlook Email",
                ["OFFICE365OUTLOOKCONTACT"] = "Office365 Outlook Contact",
                ["AZUREBLOBSTORAGE"] = "AzureBlobStorage",
                ["LOGICAPP"] = "LogicApp",
                ["WCFBASICHTTP"] = "WCF-BasicHttp",
                ["WCFCUSTOM"] = "WCF-Custom",
                ["WCFCUSTOMISOLATED"] = "WCF-CustomIsolated",
                ["WCFNETMSMQ"] = "WCF-NetMsmq",
                ["WCFNETNAMEDPIPE"] = "WCF-NetNamedPipe",
                ["WCFNETTCP"] = "WCF-NetTcp",
                ["WCFWSHTTP"] = "WCF-WSHttp",
                ["WCFWEBHTTP"] = "WCF-WebHttp",
                ["SBMESSAGING"] = "SB-Messaging",
                ["WCFBASICHTTPRELAY"] = "WCF-BasicHttpRelay",
                ["WCFNETTCPRELAY"] = "WCF-NetTcpRelay",
                ["SFTP"] = "SFTP",
                ["WCFSAP"] = "WCF-SAP",
                ["WCFORACLEDB"] = "WCF-OracleDB",
                ["SCHEDULE"] = "Schedule",
                ["SHAREPOINTONLINE"] = "SharePoint Online",
                ["FTPS"] = "FTPS"
            };

        /// <summary>
        /// Finds or creates the ExternalEndpoint node for a direction, transport and address triple
        /// and returns its id. An existing match is only enriched with the owner comment; its
        /// label, technology, address family and aggregation flag are left as first created, so
        /// fallbackLabel and isAggregated matter only on creation. The search is a linear scan of
        /// the list, and any node added here is seen by later calls on the same list.
        /// </summary>
        private static string EnsureExternalEndpointNode(
            List<BizTalkTopologyNodeDto> nodes,
            string direction,
            string applicationName,
            string transportType,
            string address,
            string? fallbackLabel,
            string? ownerComment,
            bool isAggregated) {
            // Blank direction or transport becomes "Unknown". The transport is upper-cased so that
            // "file" and "FILE" produce one key.
            string normalizedDirection = string.IsNullOrWhiteSpace(direction) ? "Unknown" : direction.Trim();
            string normalizedTransportType = string.IsNullOrWhiteSpace(transportType) ? "Unknown" : transportType.Trim().ToUpperInvariant();
            // A blank address becomes empty, so every address-less endpoint with the same
            // direction and transport shares one node.
            string normalizedAddress = string.IsNullOrWhiteSpace(address) ? string.Empty : address.Trim();
            // For example, "Receive", "file" and " C:\In " give the key "Receive|FILE|C:\In".
            string endpointKey = $"{normalizedDirection}|{normalizedTransportType}|{normalizedAddress}";

            // Keys compare ignoring case. A node whose Properties is null yields a null key and
            // never matches.
            BizTalkTopologyNodeDto? existing = nodes.FirstOrDefault(node =>
                string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(node.Properties?.GetValueOrDefault("EndpointKey"), endpointKey, StringComparison.OrdinalIgnoreCase));

            // Only the comment merge below runs for a match; a null or blank ownerComment returns
            // the existing id untouched.
            if (existing is not null) {
                if (!string.IsNullOrWhiteSpace(ownerComment)) {
                    // Nodes built elsewhere may have no property bag, so one is created with the
                    // same ignore-case comparer used on creation.
                    existing.Properties ??= new(StringComparer.OrdinalIgnoreCase);

                    // The first non-blank comment wins; later comments are not stored in the
                    // property.
                    if (!existing.Properties.TryGetValue("OwnerComment", out string? existingComment) || string.IsNullOrWhiteSpace(existingComment)) {
                        existing.Properties["OwnerComment"] = ownerComment.Trim();
                    }

                    // An empty description is replaced with a default marked text so that the
                    // marker check below has something to test.
                    string generatedDescription = string.IsNullOrWhiteSpace(existing.Description)
                        ? "[Generated by BizTalk C4 discovery] External endpoint"
                        : existing.Description!;

                    // Adds the marker only when missing, so an already generated description is
                    // not marked twice.
                    if (!generatedDescription.StartsWith("[Generated by BizTalk C4 discovery]", StringComparison.OrdinalIgnoreCase)) {
                        generatedDescription = $"[Generated by BizTalk C4 discovery] {generatedDescription}";
                    }

                    // Each call with a comment puts another comment line in front, so repeated
                    // calls for one endpoint stack one line per call.
                    existing.Description = $"Comment from BizTalk Receive Location: {ownerComment.Trim()}\n{generatedDescription}";
                }

                // The id of the existing node is returned so callers can link edges to it instead
                // of creating a duplicate.
                return existing.Id;
            }

            // The family is used only in the node id and as a property, not in the endpoint key.
            string addressFamily = ResolveAddressFamily(normalizedAddress);
            // The order is a trimmed fallbackLabel, then "{app} external endpoint" when the
            // transport is Unknown, then "{app} {TRANSPORT}", e.g. "Orders FILE".
            string label = !string.IsNullOrWhiteSpace(fallbackLabel)
                ? fallbackLabel.Trim()
                : normalizedTransportType.Equals("Unknown", StringComparison.OrdinalIgnoreCase)
                    ? $"{applicationName} external endpoint"
                    : $"{applicationName} {normalizedTransportType}";

            // Parts are joined with " | ", e.g. "Receive external endpoint | Transport FILE |
            // Address C:\In".
            List<string> descriptionParts = [$"{normalizedDirection} external endpoint"];

            if (!normalizedTransportType.Equals("Unknown", StringComparison.OrdinalIgnoreCase)) {
                descriptionParts.Add($"Transport {normalizedTransportType}");
            }

            // The untrimmed fallbackLabel is used for the owner text here, while the label uses
            // the trimmed form.
            if (!string.IsNullOrWhiteSpace(fallbackLabel)) {
                descriptionParts.Add($"Owner {fallbackLabel}");
            }

            if (!string.IsNullOrWhiteSpace(normalizedAddress)) {
                descriptionParts.Add($"Address {normalizedAddress}");
            }

            // The aggregation flag is recorded in the text here and as "True" or "False" in the
            // properties.
            if (isAggregated) {
                descriptionParts.Add("Aggregated endpoint");
            }

            // The same marker prefix is tested by the existing-node branch above, keeping both
            // paths in one format.
            string description = $"[Generated by BizTalk C4 discovery] {string.Join(" | ", descriptionParts)}";

            // The comment line goes ahead of the marker, in the same form as the merge path writes
            // it.
            if (!string.IsNullOrWhiteSpace(ownerComment)) {
                description = $"Comment from BizTalk Receive Location: {ownerComment.Trim()}\n{description}";
            }

            // The base is built from direction, transport and family, such as
            // "ext_receive_..._...". Two file endpoints with different paths share this base, so
            // CreateUniqueNodeId supplies the distinct id. Deduplication compares EndpointKey, not
            // the id.
            string nodeId = CreateUniqueNodeId(nodes, $"ext_{normalizedDirection.ToLowerInvariant()}_{Sanitize(normalizedTransportType)}_{Sanitize(addressFamily)}");
            // The new node is appended to the caller's list, so a later call with the same key
            // finds it in the scan above.
            nodes.Add(new BizTalkTopologyNodeDto {
                Id = nodeId,
                NodeType = "ExternalEndpoint",
                Label = label,
                Technology = normalizedTransportType,
                Description = description,
                Properties = new(StringComparer.OrdinalIgnoreCase) {
                    ["Direction"] = normalizedDirection,
                    ["TransportType"] = normalizedTransportType,
                    ["Address"] = normalizedAddress,
                    ["AddressFamily"] = addressFamily,
                    ["IsAggregated"] = isAggregated.ToString(),
                    ["EndpointKey"] = endpointKey,
                    ["OwnerComment"] = ownerComment?.Trim() ?? string.Empty
                }
            });

            // The returned id is the one stored on the node just added.
            return nodeId;
        }

        private static string ResolveAddressFamily(string address) {
            // Blank input returns early, so the prefix checks below always see a non-empty string.
            if (string.IsNullOrWhiteSpace(address)) {
                return "Unknown";
            }

            // Trimmed again because the method does not depend on the caller having trimmed the
            // address.
            string normalized = address.Trim();

            // The URL schemes are tested before the backslash rule, so an http address that
            // contains a backslash still counts as Uri.
            if (normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase)) {
                return "Uri";
            }

            if (normalized.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
                normalized.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase) ||
                normalized.Contains('\\')) {
                return "File";
            }

            // Everything else falls through here, including relative names, queue format names and
            // URL schemes not listed above.
            return "Unknown";
        }
    }
}
