/*
 * Holds the SQL text for reading a BizTalk management database: resolving an application's id by
 * name, following its references to other applications, and listing its receive ports, receive
 * locations, send ports, send port groups, orchestrations, maps, schemas, pipelines and their
 * bindings. Every template constant carries a {0} composite-format placeholder that the caller
 * must replace with the comma-separated contents of an IN list of application ids before
 * execution; left unreplaced, the SQL is invalid. Because the templates contain no other braces,
 * formatting them cannot trip over literal braces, and any brace added later would need doubling.
 * Most list templates page with @Skip and @Take; the map binding, group membership and
 * orchestration binding templates return every row. Paired variants keep the same column aliases
 * and order, returning NULL where the richer variant joins adm_Adapter, reads a filter or port
 * type column, or joins send port groups.
 */
using System.Data;
using Dapper;
using Microsoft.Extensions.Options;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;

namespace Gallerel.WebAPICore.Services
{
    /// <summary>
    /// Provisional BizTalk discovery service for retrieving server topology,
    /// application inventory, and individual BizTalk artifact metadata.
    /// </summary>
    public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
    {
        /// <summary>
        /// Canonical BizTalk topology SQL queries shared by dependency graph and individual artifact discovery.
        /// </summary>
        public static class TopologySql
        {
            /// <summary>
            /// Exact match on the application name, so an unknown name yields no rows rather than
            /// an error; case sensitivity follows the database collation.
            /// </summary>
            public const string ResolveApplicationId =
                @"SELECT a.nID
FROM bts_application a
WHERE a.nvcName = @ApplicationName;";

            /// <summary>
            /// Returns only the direct references of one application id; building a transitive
            /// graph means repeating the query with each returned id and guarding against cycles or
            /// repeats.
            /// </summary>
            public const string GetReferencedApplicationIds =
                @"SELECT r.nReferencedApplicationID
FROM bts_application_reference r
WHERE r.nApplicationID = @ApplicationId;";

            /// <summary>
            /// Same direct references as the id query, but resolved from and to names through two
            /// joins on bts_application, sorted by referenced name; an unknown application name
            /// gives an empty result.
            /// </summary>
            public const string GetReferencedApplicationNames =
                @"SELECT a2.nvcName AS ReferencedApplicationName
FROM bts_application a1
INNER JOIN bts_application_reference r ON r.nApplicationID = a1.nID
INNER JOIN bts_application a2 ON a2.nID = r.nReferencedApplicationID
WHERE a1.nvcName = @ApplicationName
ORDER BY a2.nvcName;";

            public const string ListReceivePortsTemplate =
                @"SELECT
    rp.nvcName           AS [Name],
    rp.nvcDescription    AS [Description],
    rp.bTwoWay           AS IsTwoWay,
    (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
    a.nvcName            AS ApplicationName
FROM bts_receiveport rp
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({0})
ORDER BY rp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Identical to the receive port template except for the added nvcPTName column exposed
            /// as ReceivePortType.
            /// </summary>
            public const string ListReceivePortsWithTypeTemplate =
                @"SELECT
    rp.nvcName           AS [Name],
    rp.nvcDescription    AS [Description],
    rp.bTwoWay           AS IsTwoWay,
    rp.nvcPTName         AS ReceivePortType,
    (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
    a.nvcName            AS ApplicationName
FROM bts_receiveport rp
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({0})
ORDER BY rp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// TransportType is a constant NULL in this variant. IsEnabled inverts the Disabled
            /// flag: Disabled = 0 gives 1, while any other value, including NULL (which falls to
            /// ELSE), gives 0. Pipelines are LEFT JOINed, so a location whose pipeline id matches
            /// no bts_pipeline row keeps its row with a NULL pipeline name.
            /// </summary>
            public const string ListReceiveLocationsTemplate =
                @"SELECT
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    NULL                        AS TransportType,
    rl.[Comment]                AS ReceiveLocationComment,
    rl.IsPrimary                AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    rl.ReceivePipelineData      AS ReceivePipelineData,
    rl.SendPipelineData         AS SendPipelineData,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0})
ORDER BY rl.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Matches the previous receive location template column for column, but fills
            /// TransportType from adm_Adapter through rl.AdapterId; an unmatched adapter id leaves
            /// it NULL without dropping the row.
            /// </summary>
            public const string ListReceiveLocationsWithAdapterTemplate =
                @"SELECT
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    ad.Name                     AS TransportType,
    rl.[Comment]                AS ReceiveLocationComment,
    rl.IsPrimary                AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    rl.ReceivePipelineData      AS ReceivePipelineData,
    rl.SendPipelineData         AS SendPipelineData,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN adm_Adapter ad ON ad.Id = rl.AdapterId
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0})
ORDER BY rl.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// The primary transport condition sits in the LEFT JOIN's ON clause rather than WHERE,
            /// so a send port with no primary transport row is still listed with a NULL
            /// PrimaryTransportAddress; each matching primary row would produce its own result row.
            /// PrimaryTransportType is a constant NULL here.
            /// </summary>
            public const string ListSendPortsTemplate =
                @"SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    NULL                           AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Adds the adapter name of the primary transport, looked up by spt_p.nTransportTypeID;
            /// when there is no primary transport both address and type are NULL.
            /// </summary>
            public const string ListSendPortsWithAdapterTemplate =
                @"SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    ad_p.Name                      AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN adm_Adapter ad_p ON ad_p.Id = spt_p.nTransportTypeID
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Same as the base send port template plus nvcFilter as FilterExpression, placed as
            /// the fourth column; PrimaryTransportType stays NULL.
            /// </summary>
            public const string ListSendPortsWithFilterTemplate =
                @"SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    sp.nvcFilter                   AS FilterExpression,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    NULL                           AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Combines the filter column and the adm_Adapter join, giving the full send port
            /// shape.
            /// </summary>
            public const string ListSendPortsWithFilterAndAdapterTemplate =
                @"SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    sp.nvcFilter                   AS FilterExpression,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    ad_p.Name                      AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN adm_Adapter ad_p ON ad_p.Id = spt_p.nTransportTypeID
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// SendPortCount counts membership rows in bts_spg_sendport for each group, so an empty
            /// group appears with 0.
            /// </summary>
            public const string ListSendPortGroupsTemplate =
                @"SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Same as the send port group template with the group's nvcFilter added as
            /// FilterExpression.
            /// </summary>
            public const string ListSendPortGroupsWithFilterTemplate =
                @"SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    spg.nvcFilter        AS FilterExpression,
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Orchestrations belong to an application only through their assembly, so the filter
            /// is on asm.nApplicationID; Host is always NULL in this result.
            /// </summary>
            public const string ListOrchestrationsTemplate =
                @"SELECT
    o.nvcName               AS [Name],
    o.nvcFullName           AS FullName,
    NULL                    AS Host,
    a.nvcName               AS ApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Name keeps only the text after the last dot of each document spec name: for
            /// 'A.B.Order', REVERSE gives 'redrO.B.A', the appended '.' makes CHARINDEX return 6
            /// (never 0), and RIGHT with 5 yields 'Order'; a name without dots is kept whole. A
            /// missing side shows as '?', and both missing gives '(unknown map)'. FullName instead
            /// uses empty text for a missing side. Schemas take the msgtype of one bt_DocumentSpec
            /// row chosen by TOP 1 without ORDER BY, falling back to the spec name when msgtype is
            /// NULL or empty.
            /// </summary>
            public const string ListMapsTemplate =
                @"SELECT
    CASE
        WHEN m.indoc_docspec_name IS NULL AND m.outdoc_docspec_name IS NULL THEN N'(unknown map)'
        ELSE RIGHT(ISNULL(m.indoc_docspec_name, N'?'), CHARINDEX(N'.', REVERSE(ISNULL(m.indoc_docspec_name, N'?')) + N'.') - 1)
             + N' → ' +
             RIGHT(ISNULL(m.outdoc_docspec_name, N'?'), CHARINDEX(N'.', REVERSE(ISNULL(m.outdoc_docspec_name, N'?')) + N'.') - 1)
    END AS [Name],
    CONVERT(NVARCHAR(50), m.id) AS MapId,
    ISNULL(m.indoc_docspec_name, N'') + N' -> ' + ISNULL(m.outdoc_docspec_name, N'') AS FullName,
    COALESCE(NULLIF(dsIn.msgtype, N''), m.indoc_docspec_name) AS SourceSchema,
    COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
    a.nvcName AS ApplicationName
FROM bt_MapSpec m
INNER JOIN bts_assembly asm ON m.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
OUTER APPLY (SELECT TOP 1 dsi.msgtype FROM bt_DocumentSpec dsi WHERE dsi.docspec_name = m.indoc_docspec_name) dsIn
OUTER APPLY (SELECT TOP 1 dso.msgtype FROM bt_DocumentSpec dso WHERE dso.docspec_name = m.outdoc_docspec_name) dsOut
WHERE asm.nApplicationID IN ({0})
ORDER BY m.indoc_docspec_name, m.outdoc_docspec_name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Yields one row per transform attached to a receive port, with the GUID as text in
            /// the same NVARCHAR(50) form as the map listing's MapId; ports without maps produce no
            /// rows, and there is no paging.
            /// </summary>
            public const string ListReceivePortMapBindingsTemplate =
                @"SELECT
    rp.nvcName                                  AS ReceivePortName,
    CONVERT(NVARCHAR(50), rpt.uidTransformGUID) AS MapId,
    a.nvcName                                   AS ApplicationName
FROM bts_receiveport_transform rpt
INNER JOIN bts_receiveport rp ON rp.nID = rpt.nReceivePortID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({0})
ORDER BY rp.nvcName;";

            /// <summary>
            /// Send port counterpart of the receive port map bindings, with the same MapId text
            /// form and no paging.
            /// </summary>
            public const string ListSendPortMapBindingsTemplate =
                @"SELECT
    sp.nvcName                                  AS SendPortName,
    CONVERT(NVARCHAR(50), spt.uidTransformGUID) AS MapId,
    a.nvcName                                   AS ApplicationName
FROM bts_sendport_transform spt
INNER JOIN bts_sendport sp ON sp.nID = spt.nSendPortID
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName;";

            /// <summary>
            /// Schemas are tied to an application through their assembly; the columns come straight
            /// from bt_DocumentSpec with no fallback for NULL values.
            /// </summary>
            public const string ListSchemasTemplate =
                @"SELECT
    d.docspec_name  AS [Name],
    d.clr_typename  AS FullName,
    d.xsd_type      AS SchemaType,
    d.msgtype       AS MessageType,
    a.nvcName       AS ApplicationName
FROM bt_DocumentSpec d
INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY d.docspec_name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// PipelineTypeCode is the raw Category value from bts_pipeline, returned unchanged for
            /// the caller to interpret.
            /// </summary>
            public const string ListPipelinesTemplate =
                @"SELECT
    p.Name               AS [Name],
    p.FullyQualifiedName AS FullName,
    p.Category           AS PipelineTypeCode,
    a.nvcName            AS ApplicationName
FROM bts_pipeline p
INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY p.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            /// <summary>
            /// Filters on the group's application only, so member send ports from other
            /// applications are included and their own application name is returned separately.
            /// Groups without members do not appear because every join is INNER.
            /// </summary>
            public const string GetSendPortGroupMembershipsTemplate =
                @"SELECT
    spg.nvcName      AS SendPortGroupName,
    sp.nvcName       AS SendPortName,
    aGroup.nvcName   AS SendPortGroupApplicationName,
    aPort.nvcName    AS SendPortApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application aGroup ON spg.nApplicationID = aGroup.nID
INNER JOIN bts_spg_sendport spgs ON spgs.nSendPortGroupID = spg.nID
INNER JOIN bts_sendport sp ON spgs.nSendPortID = sp.nID
INNER JOIN bts_application aPort ON sp.nApplicationID = aPort.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName, sp.nvcName;";

            /// <summary>
            /// Each orchestration port yields at least one row, and a port with several binding
            /// rows yields several. A port without a binding row, or whose binding row has all
            /// three target ids NULL, is reported as Logical with NULL targets; orchestrations with
            /// no ports are absent because of the INNER join to bts_orchestration_port. Each bound
            /// target carries its own application name, which may differ from the orchestration's.
            /// </summary>
            public const string GetOrchestrationBindingsTemplate =
                @"SELECT
    o.nvcName                              AS [Name],
    op.nvcName                             AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
          OR opb.nSendPortGroupID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                    AS BindingType,
    sp.nvcName                             AS SendPortName,
    rp.nvcName                             AS ReceivePortName,
    spg.nvcName                            AS SendPortGroupName,
    aOrch.nvcName                          AS OrchestrationApplicationName,
    aSend.nvcName                          AS SendPortApplicationName,
    aReceive.nvcName                       AS ReceivePortApplicationName,
    aSendGroup.nvcName                     AS SendPortGroupApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application aOrch ON asm.nApplicationID = aOrch.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_application aReceive ON rp.nApplicationID = aReceive.nID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_application aSend ON sp.nApplicationID = aSend.nID
LEFT JOIN bts_sendportgroup spg ON spg.nID = opb.nSendPortGroupID
LEFT JOIN bts_application aSendGroup ON spg.nApplicationID = aSendGroup.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;";

            /// <summary>
            /// Same columns, names and order as the full binding template, but it never touches
            /// bts_sendportgroup: the group columns are NULL cast to NVARCHAR(256), so the result
            /// shape matches the full query. A binding whose only target is a send port group is
            /// reported here as Logical.
            /// </summary>
            public const string GetOrchestrationBindingsWithoutSendPortGroupTemplate =
                @"SELECT
    o.nvcName                              AS [Name],
    op.nvcName                             AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                    AS BindingType,
    sp.nvcName                             AS SendPortName,
    rp.nvcName                             AS ReceivePortName,
    CAST(NULL AS NVARCHAR(256))           AS SendPortGroupName,
    aOrch.nvcName                          AS OrchestrationApplicationName,
    aSend.nvcName                          AS SendPortApplicationName,
    aReceive.nvcName                       AS ReceivePortApplicationName,
    CAST(NULL AS NVARCHAR(256))           AS SendPortGroupApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application aOrch ON asm.nApplicationID = aOrch.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_application aReceive ON rp.nApplicationID = aReceive.nID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_application aSend ON sp.nApplicationID = aSend.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;";
        }
    }
}
