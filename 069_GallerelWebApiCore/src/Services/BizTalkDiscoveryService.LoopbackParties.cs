/*
 * Builds a topology view of integration server applications and supplies the SQL that feeds it.
 * MarkLoopbackParties walks the FILE and MSMQ external endpoint nodes and, when a send port writes
 * to the same file location or queue that a receive location reads, adds a loopback edge between
 * them and may flag the endpoint. It changes the node and edge lists it is given. The address
 * helpers normalize queue paths and classify address strings, and BuildExternalPartyDescription
 * turns an endpoint's property bag into one readable line. The nested DiscoverySql class holds the
 * query text for environments, application paging, search and overview counts, and runtime
 * tracking checks.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core.BizTalk;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System.Text.RegularExpressions;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Discovers BizTalk Server artifact inventories directly from BizTalkMgmtDb and BizTalkDTADb.
/// </summary>
public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Changes both arguments in place: it may set the loopback flag in a party's Properties and
    /// appends LoopbackEdgeType edges to edges. The node Ids must be unique without regard to case,
    /// because ToDictionary throws on a duplicate key.
    /// </summary>
    public static void MarkLoopbackParties(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        // This lookup lets each edge endpoint be checked by NodeType without a linear scan, and it
        // lets the pair loop below index nodes directly.
        var nodeById = nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        // ToList takes a snapshot of the party nodes, so the loop walks a fixed set even though it
        // edits nodes and edges.
        foreach (var party in nodes.Where(node => string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            // A missing Properties bag or a missing TransportType becomes an empty string, which
            // then fails both transport checks and skips the node.
            var transportType = party.Properties?.GetValueOrDefault("TransportType") ?? string.Empty;
            // Only file and queue transports can be compared by address here; any other transport
            // keeps its plain external-party meaning.
            if (!transportType.Equals("FILE", StringComparison.OrdinalIgnoreCase)
                && !transportType.Equals("MSMQ", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Producers are the sources of egress-to or egress-fallback-to edges that point at
            // this party, kept only when the source is a known SendPort node. ToList fixes the
            // result before edges.Add runs further down.
            var sendPortIds = edges
                .Where(edge => string.Equals(edge.TargetId, party.Id, StringComparison.OrdinalIgnoreCase)
                    && (string.Equals(edge.EdgeType, "egress-to", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(edge.EdgeType, "egress-fallback-to", StringComparison.OrdinalIgnoreCase)))
                .Select(edge => edge.SourceId)
                .Where(id => nodeById.TryGetValue(id, out var node) && string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Consumers go the other way: ingress-from edges start at the party and end at a
            // ReceiveLocation node.
            var receiveLocationIds = edges
                .Where(edge => string.Equals(edge.SourceId, party.Id, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(edge.EdgeType, "ingress-from", StringComparison.OrdinalIgnoreCase))
                .Select(edge => edge.TargetId)
                .Where(id => nodeById.TryGetValue(id, out var node) && string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // A loop needs at least one writer and one reader on the same party, so a one-sided
            // endpoint is skipped.
            if (sendPortIds.Count == 0 || receiveLocationIds.Count == 0)
            {
                continue;
            }

            // The transport picks the address rule for every pair: queues compare normalized queue
            // names, and files use the resolver's file-traffic check.
            var isQueueParty = transportType.Equals("MSMQ", StringComparison.OrdinalIgnoreCase);
            var loopbackPairs = new List<(string SendPortId, string ReceiveLocationId)>();
            foreach (var sendPortId in sendPortIds)
            {
                foreach (var receiveLocationId in receiveLocationIds)
                {
                    // Every producer is tested against every consumer, so 3 send ports and 2
                    // receive locations give 6 checks. The indexers cannot throw because both id
                    // lists passed TryGetValue.
                    if (isQueueParty
                        ? SameQueue(nodeById[sendPortId], nodeById[receiveLocationId])
                        : SameFileTraffic(nodeById[sendPortId], nodeById[receiveLocationId]))
                    {
                        loopbackPairs.Add((sendPortId, receiveLocationId));
                    }
                }
            }

            // A FILE or MSMQ party whose addresses never match is left unchanged and gets no
            // loopback edges.
            if (loopbackPairs.Count == 0)
            {
                continue;
            }

            // Preserve the generic ExternalParty behavior unless every involved producer and every involved
            // consumer participates in the same BizTalk loopback. Partial overlap remains a real external partner.
            var involvedSendPorts = loopbackPairs.Select(pair => pair.SendPortId).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // For example, with send ports A and B, receive location R, and only (A, R) matching,
            // B is not in involvedSendPorts, so the party is not flagged.
            var involvedReceiveLocations = loopbackPairs.Select(pair => pair.ReceiveLocationId).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The flag needs full coverage on both sides. It is stored as bool.TrueString, which
            // IsLoopbackParty checks for.
            if (sendPortIds.All(involvedSendPorts.Contains) && receiveLocationIds.All(involvedReceiveLocations.Contains))
            {
                // The bag is created only when it is missing; it uses a case-insensitive comparer
                // to match how its keys are read elsewhere in this class.
                party.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                party.Properties[ExternalPartyIsLoopbackPropertyKey] = bool.TrueString;
            }

            // Loopback edges are added for every matching pair even when the party stays
            // unflagged, so a partial overlap still shows the direct send-to-receive link.
            foreach (var (sendPortId, receiveLocationId) in loopbackPairs)
            {
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = sendPortId,
                    TargetId = receiveLocationId,
                    EdgeType = LoopbackEdgeType,
                    Label = "Loopback via " + party.Label,
                    Technology = transportType
                });
            }
        }
    }

    /// <summary>
    /// The send port's PrimaryAddress is compared with the receive location's Address; either one
    /// may be null when the property is absent.
    /// </summary>
    private static bool SameFileTraffic(BizTalkTopologyNodeDto sendPort, BizTalkTopologyNodeDto receiveLocation)
        => BizTalkExternalPartyResolver.FileTrafficCanLoopBack(
            sendPort.Properties?.GetValueOrDefault("PrimaryAddress"),
            receiveLocation.Properties?.GetValueOrDefault("Address"));

    /// <summary>
    /// Both sides go through the same normalization so that different queue address spellings can
    /// compare equal.
    /// </summary>
    private static bool SameQueue(BizTalkTopologyNodeDto sendPort, BizTalkTopologyNodeDto receiveLocation)
    {
        var egressAddress = NormalizeQueueAddress(sendPort.Properties?.GetValueOrDefault("PrimaryAddress"));
        var ingressAddress = NormalizeQueueAddress(receiveLocation.Properties?.GetValueOrDefault("Address"));
        // The length check stops two empty or missing addresses from counting as the same queue.
        return egressAddress.Length > 0
            && egressAddress.Equals(ingressAddress, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Worked trace: "FORMATNAME:DIRECT=OS:host\private$\q" loses its FORMATNAME: prefix, then
    /// everything up to the colon after DIRECT=, which leaves "host\private$\q".
    /// </summary>
    private static string NormalizeQueueAddress(string? address)
    {
        // Null becomes empty, and the surrounding whitespace is removed before the prefix checks
        // so that leading spaces cannot hide a prefix.
        var normalized = address?.Trim() ?? string.Empty;
        if (normalized.StartsWith("FORMATNAME:", StringComparison.OrdinalIgnoreCase))
        {
            normalized = normalized["FORMATNAME:".Length..];
        }

        // The colon search starts after "DIRECT=" and drops the protocol token that comes before
        // the first colon. If there is no colon, the string is kept whole.
        if (normalized.StartsWith("DIRECT=", StringComparison.OrdinalIgnoreCase))
        {
            var separator = normalized.IndexOf(':', "DIRECT=".Length);
            normalized = separator >= 0 ? normalized[(separator + 1)..] : normalized;
        }

        // Forward slashes become backslashes and trailing backslashes are cut, so
        // "host/private$/q/" and "host\private$\q" compare as equal.
        return normalized.Replace('/', '\\').TrimEnd('\\');
    }

    /// <summary>
    /// This is false when Properties is null, when the key is absent, or when the value is anything
    /// other than "True" in some letter case.
    /// </summary>
    public static bool IsLoopbackParty(BizTalkTopologyNodeDto node)
        => string.Equals(node.Properties?.GetValueOrDefault(ExternalPartyIsLoopbackPropertyKey), bool.TrueString, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Example: Direction Outbound, TransportType FILE, members "SP1\nSP2" and Address C:\out give
    /// "[Generated by BizTalk C4 discovery] Outbound external party | Transport FILE | Ports SP1,
    /// SP2 | Address C:\out".
    /// </summary>
    private static string BuildExternalPartyDescription(IReadOnlyDictionary<string, string> properties)
    {
        var parts = new List<string>();
        // The direction segment is always present, using "Unknown" when no Direction is stored, so
        // the description is never empty.
        parts.Add((properties.GetValueOrDefault("Direction") ?? "Unknown") + " external party");

        var transportType = properties.GetValueOrDefault("TransportType");
        if (!string.IsNullOrWhiteSpace(transportType) && !transportType.Equals("UNKNOWN", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("Transport " + transportType);
        }

        // Member port names are stored as one newline-joined value; empty entries are dropped, so
        // an empty or missing value adds no Ports segment.
        var members = (properties.GetValueOrDefault(ExternalPartyMembersPropertyKey) ?? string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (members.Length > 0)
        {
            parts.Add("Ports " + string.Join(", ", members));
        }

        var address = properties.GetValueOrDefault("Address");
        if (!string.IsNullOrWhiteSpace(address))
        {
            parts.Add("Address " + address);
        }

        // The aggregation note appears only when IsAggregated holds a case-insensitive "True".
        if (string.Equals(properties.GetValueOrDefault("IsAggregated"), bool.TrueString, StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("Aggregated endpoint");
        }

        // The generated marker goes before the joined segments, so this text can be told apart
        // from text written by people.
        var description = $"[Generated by BizTalk C4 discovery] {string.Join(" | ", parts)}";
        // An owner comment is trimmed and placed on its own first line, above the generated
        // description.
        var ownerComment = properties.GetValueOrDefault("OwnerComment");
        return string.IsNullOrWhiteSpace(ownerComment)
            ? description
            : $"Comment from BizTalk Receive Location: {ownerComment.Trim()}\n{description}";
    }

    private static string ResolveAddressFamily(string? address)
    {
        if (string.IsNullOrWhiteSpace(address)) return "Unknown";
        var value = address.Trim();
        if (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("sftp://", StringComparison.OrdinalIgnoreCase))
        {
            return "Uri";
        }

        // A UNC path, a file URI, or any value containing a backslash, such as "C:\in\*.xml",
        // counts as a file location.
        if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase) ||
            value.Contains('\\'))
        {
            return "File";
        }

        return "Unknown";
    }

    /// <summary>
    /// Names of the configuration database tables this service reads, all of which are used by the
    /// application queries in DiscoverySql.
    /// </summary>
    private static readonly string[] MgmtTableNames =
    [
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
    /// Names of the tracking database tables and views used for runtime activity; the DTA checks
    /// below join dta_MessageInOutEvents to dta_PortName.
    /// </summary>
    private static readonly string[] DtaTableNames =
    [
        "dta_MessageInOutEvents",
        "dta_PortName",
        "dtav_MessageFacts",
        "dtav_ServiceFacts"
    ];

    /// <summary>
    /// Matches each run of characters that are not ASCII letters or digits, so removing the matches
    /// leaves a key such as "WCFSQL" from "WCF-SQL".
    /// </summary>
    private static readonly Regex AdapterCanonicalKeySanitizer =
        new("[^A-Za-z0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Maps alphanumeric adapter keys to display technology names; lookups ignore case. Several
    /// keys share one value, for example FILEDROP and FILE both map to FILE, and FORMATNAME and
    /// MSMQ both map to MSMQ.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> AdapterTechnologyCanonicalMap =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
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

    public static partial class DiscoverySql
    {
        // ── Environment resolution ────────────────────────────────────────────────

        public const string ActiveEnvironments = """
            SELECT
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
              AND las.IsActive = 1 AND las.IsDeleted = 0;
            """;

        // ── Application list ──────────────────────────────────────────────────────

        public const string ListApplications = """
            SELECT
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
            OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
            """;

        public const string SearchApplications = """
            SELECT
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
            OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
            """;

        /// <summary>
        /// This query has no paging and matches the name exactly, so it returns one row, or none
        /// when no application has that name. Receive locations are counted through their receive
        /// port, and orchestrations, maps, schemas and pipelines through the application that owns
        /// their assembly.
        /// </summary>
        public const string GetApplicationOverview = """
            SELECT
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
            WHERE a.nvcName = @Name;
            """;

        // ── Runtime context gate ──────────────────────────────────────────────────

        public const string HasDtaActivity = """
            SELECT TOP 1 1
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
            );
            """;

        public static string BuildSampleRuntimeEvidence(string mgmtDatabasePath)
        {
            // A blank path leaves the configuration tables unqualified, so they resolve in the
            // current database. A path like "[MgmtDb]" produces "[MgmtDb].dbo.bts_sendport".
            var prefix = string.IsNullOrWhiteSpace(mgmtDatabasePath)
                ? string.Empty
                : mgmtDatabasePath + ".dbo.";

            // This is an interpolated raw string, so {prefix} is replaced here, unlike the
            // {MgmtDatabaseName} token in HasDtaActivity, which is a plain constant. Ordering by
            // timestamp and then event id fixes which rows TOP keeps when timestamps tie.
            return $"""
                SELECT COUNT_BIG(1)
                FROM (
                    SELECT TOP (@SampleTake) mio.nEventId
                    FROM dta_MessageInOutEvents mio
                    INNER JOIN dta_PortName pn ON pn.nPortId = mio.nPortId
                    WHERE pn.strPortName COLLATE DATABASE_DEFAULT IN (
                        SELECT sp.nvcName COLLATE DATABASE_DEFAULT
                        FROM {prefix}bts_sendport sp
                        JOIN {prefix}bts_application a ON sp.nApplicationID = a.nID
                        WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
                        UNION ALL
                        SELECT rp.nvcName COLLATE DATABASE_DEFAULT
                        FROM {prefix}bts_receiveport rp
                        JOIN {prefix}bts_application a ON rp.nApplicationID = a.nID
                        WHERE a.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
                    )
                    AND mio.dtTimestamp >= @FromDateUtc
                    AND mio.dtTimestamp <= @ToDateUtc
                    ORDER BY mio.dtTimestamp DESC,
                             mio.nEventId DESC
                ) sample;
                """;
        }
    }
}
