/*
 * Holds T-SQL text for read-only queries against BizTalk management tables. Nothing here runs a
 * query: callers bind the @-parameters and execute it. Queries without {0} run as written. Each
 * Template needs a comma-separated list of application nID values in place of {0} first, and that
 * list must hold at least one ID, because IN () is not valid T-SQL. These are the same nID values
 * that ResolveApplicationId and GetReferencedApplicationIds return. Paged lists sort, skip @Skip
 * rows and return up to @Take, so @Skip 40 with @Take 20 gives rows 41–60. Detail templates return
 * at most one row whose name equals @ArtifactName.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Runtime SQL templates for BizTalk application-scope reads.
///
/// Available parameters:
///   @Take            — page size
///   @Skip            — OFFSET
///   @Term            — name substring filter (nvcName)
///   @Name            — single-application name filter
///   @ApplicationName — single-application name filter
///   @ApplicationId   — internal application nID
///   @ArtifactName    — single-artifact name filter
///
/// The <c>{0}</c> token in the templates is substituted with a comma-separated
/// list of allow-listed application ID values before execution.
/// </summary>
public static class BizTalkSql
{
    #region Application queries

    // Lists all BizTalk applications with artifact counts.
    public const string ListApplications =
@"SELECT
    a.nvcName           AS [Name],
    a.nvcDescription    AS [Description],
    (SELECT COUNT(*) FROM bts_receiveport           rp  WHERE rp.nApplicationID  = a.nID)  AS ReceivePortCount,
    (SELECT COUNT(*) FROM adm_ReceiveLocation       rl
        INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID
        WHERE rp2.nApplicationID = a.nID)                                                  AS ReceiveLocationCount,
    (SELECT COUNT(*) FROM bts_sendport              sp  WHERE sp.nApplicationID  = a.nID)  AS SendPortCount,
    (SELECT COUNT(*) FROM bts_sendportgroup         spg WHERE spg.nApplicationID = a.nID)  AS SendPortGroupCount,
    (SELECT COUNT(*) FROM bts_orchestration         o
        INNER JOIN bts_assembly asm_o ON o.nAssemblyID = asm_o.nID
        WHERE asm_o.nApplicationID = a.nID)                                                AS OrchestrationCount,
    (SELECT COUNT(*) FROM bt_MapSpec                m
        INNER JOIN bts_assembly asm_m ON m.assemblyid = asm_m.nID
        WHERE asm_m.nApplicationID = a.nID)                                                AS MapCount,
    (SELECT COUNT(*) FROM bt_DocumentSpec           d
        INNER JOIN bts_assembly asm_d ON d.assemblyid = asm_d.nID
        WHERE asm_d.nApplicationID = a.nID AND d.is_property_schema = 0)                   AS SchemaCount,
    (SELECT COUNT(*) FROM bts_pipeline              p
        INNER JOIN bts_assembly asm_p ON p.nAssemblyID = asm_p.nID
        WHERE asm_p.nApplicationID = a.nID)                                                AS PipelineCount,
    (SELECT COUNT(*) FROM bts_assembly              asm WHERE asm.nApplicationID = a.nID)  AS AssemblyCount,
    (SELECT COUNT(*) FROM bts_application_reference r   WHERE r.nApplicationID   = a.nID)  AS ReferencedApplicationCount
FROM bts_application a
ORDER BY a.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Searches applications by name substring (@Term).
    public const string SearchApplications =
@"SELECT
    a.nvcName           AS [Name],
    a.nvcDescription    AS [Description],
    (SELECT COUNT(*) FROM bts_receiveport           rp  WHERE rp.nApplicationID  = a.nID)  AS ReceivePortCount,
    (SELECT COUNT(*) FROM adm_ReceiveLocation       rl
        INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID
        WHERE rp2.nApplicationID = a.nID)                                                  AS ReceiveLocationCount,
    (SELECT COUNT(*) FROM bts_sendport              sp  WHERE sp.nApplicationID  = a.nID)  AS SendPortCount,
    (SELECT COUNT(*) FROM bts_sendportgroup         spg WHERE spg.nApplicationID = a.nID)  AS SendPortGroupCount,
    (SELECT COUNT(*) FROM bts_orchestration         o
        INNER JOIN bts_assembly asm_o ON o.nAssemblyID = asm_o.nID
        WHERE asm_o.nApplicationID = a.nID)                                                AS OrchestrationCount,
    (SELECT COUNT(*) FROM bt_MapSpec                m
        INNER JOIN bts_assembly asm_m ON m.assemblyid = asm_m.nID
        WHERE asm_m.nApplicationID = a.nID)                                                AS MapCount,
    (SELECT COUNT(*) FROM bt_DocumentSpec           d
        INNER JOIN bts_assembly asm_d ON d.assemblyid = asm_d.nID
        WHERE asm_d.nApplicationID = a.nID AND d.is_property_schema = 0)                   AS SchemaCount,
    (SELECT COUNT(*) FROM bts_pipeline              p
        INNER JOIN bts_assembly asm_p ON p.nAssemblyID = asm_p.nID
        WHERE asm_p.nApplicationID = a.nID)                                                AS PipelineCount,
    (SELECT COUNT(*) FROM bts_assembly              asm WHERE asm.nApplicationID = a.nID)  AS AssemblyCount,
    (SELECT COUNT(*) FROM bts_application_reference r   WHERE r.nApplicationID   = a.nID)  AS ReferencedApplicationCount
FROM bts_application a
WHERE a.nvcName LIKE N'%' + @Term + N'%'
ORDER BY a.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Returns the full application overview for a single application name, with all artifact counts.
    public const string GetApplicationOverview =
@"SELECT
    a.nID                      AS ApplicationId,
    a.nvcName                  AS [Name],
    a.nvcDescription           AS [Description],
    a.isSystem                 AS IsSystem,
    a.isDefault                AS IsDefault,
    a.DateModified             AS DateModified,
    (SELECT COUNT(*) FROM bts_receiveport rp WHERE rp.nApplicationID = a.nID)                                                        AS ReceivePortCount,
    (SELECT COUNT(*) FROM adm_ReceiveLocation rl INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID WHERE rp2.nApplicationID = a.nID) AS ReceiveLocationCount,
    (SELECT COUNT(*) FROM bts_sendport sp WHERE sp.nApplicationID = a.nID)                                                           AS SendPortCount,
    (SELECT COUNT(*) FROM bts_sendportgroup spg WHERE spg.nApplicationID = a.nID)                                                    AS SendPortGroupCount,
    (SELECT COUNT(*) FROM bts_orchestration o INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID WHERE asm.nApplicationID = a.nID)   AS OrchestrationCount,
    (SELECT COUNT(*) FROM bt_MapSpec m INNER JOIN bts_assembly asm ON m.assemblyid = asm.nID WHERE asm.nApplicationID = a.nID)          AS MapCount,
    (SELECT COUNT(*) FROM bt_DocumentSpec d INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID WHERE asm.nApplicationID = a.nID AND d.is_property_schema = 0)     AS SchemaCount,
    (SELECT COUNT(*) FROM bts_pipeline p INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID WHERE asm.nApplicationID = a.nID)       AS PipelineCount,
    (SELECT COUNT(*) FROM bts_assembly asm WHERE asm.nApplicationID = a.nID)                                                         AS AssemblyCount,
    (SELECT COUNT(*) FROM bts_application_reference r WHERE r.nApplicationID = a.nID)                                                AS ReferencedApplicationCount
FROM bts_application a
WHERE a.nvcName = @Name;";

    // Returns orchestration counts grouped by status for an application.
    public const string GetOrchestrationStatusSummary =
@"SELECT
    o.nOrchestrationStatus AS [Status],
    COUNT(*)               AS [Count]
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
WHERE asm.nApplicationID = @ApplicationId
GROUP BY o.nOrchestrationStatus;";

    // Resolves the internal nID for an application by name.
    public const string ResolveApplicationId =
@"SELECT a.nID
FROM bts_application a
WHERE a.nvcName = @ApplicationName;";

    // Returns IDs of directly referenced applications for one application.
    public const string GetReferencedApplicationIds =
@"SELECT r.nReferencedApplicationID
FROM bts_application_reference r
WHERE r.nApplicationID = @ApplicationId;";

    // Returns names of directly referenced applications for one application.
    public const string GetReferencedApplicationNames =
@"SELECT a2.nvcName AS ReferencedApplicationName
FROM bts_application a1
INNER JOIN bts_application_reference r ON r.nApplicationID = a1.nID
INNER JOIN bts_application a2 ON a2.nID = r.nReferencedApplicationID
WHERE a1.nvcName = @ApplicationName
ORDER BY a2.nvcName;";

    #endregion

    #region Artifact list queries

    // Lists receive ports — use {0} placeholder for allow-listed comma-separated Id values
    public const string ListReceivePortsTemplate =
@"SELECT
    rp.nvcName           AS [Name],
    rp.nvcDescription    AS [Description],
    rp.bTwoWay           AS IsTwoWay,
    rp.nAuthentication   AS Authentication,
    (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
    a.nvcName            AS ApplicationName
FROM bts_receiveport rp
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({0})
ORDER BY rp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists receive locations — {0} placeholder
    public const string ListReceiveLocationsTemplate =
@"SELECT
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    NULL                        AS TransportType,
    CAST(rl.IsPrimary AS BIT)   AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    rl.ReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0})
ORDER BY rl.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists send ports — {0} placeholder
    public const string ListSendPortsTemplate =
@"SELECT
    sp.nvcName                      AS [Name],
    sp.nvcDescription               AS [Description],
    sp.nPortStatus                  AS StatusCode,
    sp.bDynamic                     AS IsDynamic,
    spt_p.nvcAddress                AS PrimaryTransportAddress,
    NULL                            AS PrimaryTransportType,
    spt_s.nvcAddress                AS SecondaryTransportAddress,
    NULL                            AS SecondaryTransportType,
    NULL                            AS SendPipeline,
    NULL                            AS ReceivePipeline,
    a.nvcName                       AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_sendport_transport spt_s ON spt_s.nSendPortID = sp.nID AND spt_s.bIsPrimary = 0
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists outbound maps on send ports (port-level only — pipeline-level maps not resolved here)
    public const string ListSendPortOutboundMapsTemplate =
@"SELECT
    sp.nvcName                      AS SendPortName,
    COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
    a.nvcName                       AS ApplicationName
FROM bts_sp_outbound_transform spt
INNER JOIN bts_sendport sp   ON sp.nID  = spt.nSendPortID
INNER JOIN bt_MapSpec m      ON m.nID   = spt.nMapSpecID
LEFT JOIN bt_DocumentSpec dsOut ON dsOut.docspec_name = m.outdoc_docspec_name
INNER JOIN bts_application a ON a.nID   = sp.nApplicationID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName, m.outdoc_docspec_name;";

    // Lists send port groups — {0} placeholder
    public const string ListSendPortGroupsTemplate =
@"SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    spg.nPortStatus      AS StatusCode,
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists orchestrations — {0} placeholder
    public const string ListOrchestrationsTemplate =
@"SELECT
    o.nvcName               AS [Name],
    o.nvcFullName           AS FullName,
    o.nOrchestrationStatus  AS StatusCode,
    NULL                    AS Host,
    asm.nvcName             AS AssemblyName,
    a.nvcName               AS ApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists maps — {0} placeholder
    // Resolves real schema type names from bt_DocumentSpec.msgtype; falls back to
    // docspec_name when the spec is not registered.
    public const string ListMapsTemplate =
@"SELECT
    ISNULL(m.indoc_docspec_name, N'(unknown)')           AS [Name],
    ISNULL(m.indoc_docspec_name, N'') + N' -> '
        + ISNULL(m.outdoc_docspec_name, N'')             AS FullName,
    COALESCE(NULLIF(dsIn.msgtype, N''), m.indoc_docspec_name)   AS SourceSchema,
    COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
    asm.nvcName                                          AS AssemblyName,
    a.nvcName                                            AS ApplicationName
FROM bt_MapSpec m
LEFT JOIN bt_DocumentSpec dsIn  ON dsIn.docspec_name  = m.indoc_docspec_name
LEFT JOIN bt_DocumentSpec dsOut ON dsOut.docspec_name = m.outdoc_docspec_name
INNER JOIN bts_assembly asm ON m.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY m.indoc_docspec_name, m.nID
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists schemas (excludes property schemas) — {0} placeholder
    public const string ListSchemasTemplate =
@"SELECT
    d.docspec_name  AS [Name],
    d.clr_typename  AS FullName,
    d.xsd_type      AS SchemaType,
    d.msgtype       AS MessageType,
    asm.nvcName     AS AssemblyName,
    a.nvcName       AS ApplicationName
FROM bt_DocumentSpec d
INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
  AND d.is_property_schema = 0
ORDER BY d.docspec_name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists pipelines — {0} placeholder
    public const string ListPipelinesTemplate =
@"SELECT
    p.Name               AS [Name],
    p.FullyQualifiedName AS FullName,
    p.Category           AS PipelineTypeCode,
    asm.nvcName          AS AssemblyName,
    a.nvcName            AS ApplicationName
FROM bts_pipeline p
INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY p.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    // Lists assemblies — {0} placeholder
    public const string ListAssembliesTemplate =
@"SELECT
    asm.nvcName           AS [Name],
    asm.nvcVersion        AS [Version],
    asm.nvcCulture        AS Culture,
    asm.nvcPublicKeyToken AS PublicKeyToken,
    asm.nvcFullName       AS DisplayName,
    a.nvcName             AS ApplicationName
FROM bts_assembly asm
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY asm.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

    #endregion

    #region Detail queries

    // Gets a single receive port by name (within allow-listed app scope) — {0} + @ArtifactName placeholders
    public const string GetReceivePortDetailTemplate =
@"SELECT TOP 1
    rp.nvcName           AS [Name],
    rp.nvcDescription    AS [Description],
    rp.bTwoWay           AS IsTwoWay,
    rp.nAuthentication   AS Authentication,
    (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
    a.nvcName            AS ApplicationName
FROM bts_receiveport rp
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({0}) AND rp.nvcName = @ArtifactName;";

    // Gets a single receive location by name — {0} + @ArtifactName placeholders
    public const string GetReceiveLocationDetailTemplate =
@"SELECT TOP 1
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    NULL                        AS TransportType,
    CAST(rl.IsPrimary AS BIT)   AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0}) AND rl.Name = @ArtifactName;";

    // Gets a single send port by name — {0} + @ArtifactName placeholders
    public const string GetSendPortDetailTemplate =
@"SELECT TOP 1
    sp.nvcName                  AS [Name],
    sp.nvcDescription           AS [Description],
    sp.nPortStatus              AS StatusCode,
    sp.bDynamic                 AS IsDynamic,
    spt_p.nvcAddress            AS PrimaryTransportAddress,
    NULL                        AS PrimaryTransportType,
    spt_s.nvcAddress            AS SecondaryTransportAddress,
    NULL                        AS SecondaryTransportType,
    NULL                        AS SendPipeline,
    NULL                        AS ReceivePipeline,
    a.nvcName                   AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_sendport_transport spt_s ON spt_s.nSendPortID = sp.nID AND spt_s.bIsPrimary = 0
WHERE sp.nApplicationID IN ({0}) AND sp.nvcName = @ArtifactName;";

    // Gets a single send port group by name — {0} + @ArtifactName placeholders
    public const string GetSendPortGroupDetailTemplate =
@"SELECT TOP 1
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    spg.nPortStatus      AS StatusCode,
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0}) AND spg.nvcName = @ArtifactName;";

    // Gets a single orchestration by name — {0} + @ArtifactName placeholders
    public const string GetOrchestrationDetailTemplate =
@"SELECT TOP 1
    o.nvcName               AS [Name],
    o.nvcFullName           AS FullName,
    o.nOrchestrationStatus  AS StatusCode,
    NULL                    AS Host,
    asm.nvcName             AS AssemblyName,
    a.nvcName               AS ApplicationName,
    NULL                    AS PortBindingsXml
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0}) AND o.nvcName = @ArtifactName;";

    // Gets a single map by name (its source schema) or full name (source -> target)
    public const string GetMapDetailTemplate =
@"SELECT TOP 1
    ISNULL(m.indoc_docspec_name, N'(unknown)')           AS [Name],
    ISNULL(m.indoc_docspec_name, N'') + N' -> '
        + ISNULL(m.outdoc_docspec_name, N'')             AS FullName,
    m.indoc_docspec_name                                 AS SourceSchema,
    m.outdoc_docspec_name                                AS TargetSchema,
    asm.nvcName                                          AS AssemblyName,
    a.nvcName                                            AS ApplicationName
FROM bt_MapSpec m
INNER JOIN bts_assembly asm ON m.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0}) AND @ArtifactName IN (m.indoc_docspec_name, ISNULL(m.indoc_docspec_name, N'') + N' -> ' + ISNULL(m.outdoc_docspec_name, N''))
ORDER BY m.nID;";

    public const string GetSchemaDetailTemplate =
@"SELECT TOP 1
    d.docspec_name  AS [Name],
    d.clr_typename  AS FullName,
    d.xsd_type      AS SchemaType,
    asm.nvcName     AS AssemblyName,
    a.nvcName       AS ApplicationName
FROM bt_DocumentSpec d
INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0}) AND d.docspec_name = @ArtifactName;";

    // Gets a single pipeline by name
    public const string GetPipelineDetailTemplate =
@"SELECT TOP 1
    p.Name               AS [Name],
    p.FullyQualifiedName AS FullName,
    p.Category           AS PipelineTypeCode,
    asm.nvcName          AS AssemblyName,
    a.nvcName            AS ApplicationName
FROM bts_pipeline p
INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0}) AND p.Name = @ArtifactName;";

    /// <summary>
    /// Looks up one assembly by nvcName alone, so version, culture and public key token play no
    /// part in the match. If the applications in {0} hold two versions of the same assembly, TOP 1
    /// without ORDER BY may return either one. DisplayName carries nvcFullName. A name not found in
    /// those applications yields an empty result rather than an error.
    /// </summary>
    public const string GetAssemblyDetailTemplate =
@"SELECT TOP 1
    asm.nvcName           AS [Name],
    asm.nvcVersion        AS [Version],
    asm.nvcCulture        AS Culture,
    asm.nvcPublicKeyToken AS PublicKeyToken,
    asm.nvcFullName       AS DisplayName,
    a.nvcName             AS ApplicationName
FROM bts_assembly asm
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({0}) AND asm.nvcName = @ArtifactName;";

    #endregion

    #region Binding queries

    // Returns orchestration port-to-port-binding rows for bindings output.
    // Physical bindings are resolved when at least one endpoint (send/receive/send port group) is bound.
    public const string GetOrchestrationBindingsTemplate =
@"SELECT
    o.nvcName                               AS [Name],
    o.nvcFullName                           AS FullName,
    o.nOrchestrationStatus                  AS StatusCode,
    op.nvcName                              AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
          OR opb.nSendPortGroupID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                     AS BindingType,
    sp.nvcName                              AS SendPortName,
    rp.nvcName                              AS ReceivePortName,
    spg.nvcName                             AS SendPortGroupName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_sendportgroup spg ON spg.nID = opb.nSendPortGroupID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;";

    // Returns orchestration bindings WITHOUT sendportgroup table join.
    public const string GetOrchestrationBindingsWithoutSendPortGroupTemplate =
@"SELECT
    o.nvcName                               AS [Name],
    o.nvcFullName                           AS FullName,
    o.nOrchestrationStatus                  AS StatusCode,
    op.nvcName                              AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                     AS BindingType,
    sp.nvcName                              AS SendPortName,
    rp.nvcName                              AS ReceivePortName,
    CAST(NULL AS NVARCHAR(256))             AS SendPortGroupName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;";

    // Returns receive port to receive location mappings
    public const string GetReceivePortMappingsTemplate =
@"SELECT
    rp.nvcName                  AS ReceivePortName,
    rp.bTwoWay                  AS IsTwoWay,
    rl.Name                     AS ReceiveLocationName,
    rl.InboundTransportURL      AS [Address],
    NULL                        AS TransportType,
    CAST(rl.IsPrimary AS BIT)   AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled
FROM bts_receiveport rp
LEFT JOIN adm_ReceiveLocation rl ON rl.ReceivePortId = rp.nID
WHERE rp.nApplicationID IN ({0})
ORDER BY rp.nvcName, rl.Name;";

    // Returns send ports with their primary and secondary transport addresses
    public const string GetSendPortBindingsTemplate =
@"SELECT
    sp.nvcName          AS [Name],
    sp.nPortStatus      AS StatusCode,
    sp.bDynamic         AS IsDynamic,
    spt_p.nvcAddress    AS PrimaryAddress,
    NULL                AS PrimaryTransportType,
    spt_s.nvcAddress    AS SecondaryAddress,
    NULL                AS SecondaryTransportType
FROM bts_sendport sp
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_sendport_transport spt_s ON spt_s.nSendPortID = sp.nID AND spt_s.bIsPrimary = 0
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName;";

    // Returns send port group to send port memberships
    public const string GetSendPortGroupMembershipsTemplate =
@"SELECT
    spg.nvcName     AS SendPortGroupName,
    spg.nPortStatus AS StatusCode,
    sp.nvcName      AS SendPortName
FROM bts_sendportgroup spg
INNER JOIN bts_spg_sendport spgs ON spgs.nSendPortGroupID = spg.nID
INNER JOIN bts_sendport sp ON spgs.nSendPortID = sp.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName, sp.nvcName;";

    #endregion
}
