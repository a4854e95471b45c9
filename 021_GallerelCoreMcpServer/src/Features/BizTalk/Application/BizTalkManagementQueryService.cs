/*
 * Answers read-only discovery questions about BizTalk applications by querying one environment's
 * management database through SqlClient and mapping the rows into DTOs. Each public method opens
 * its own connection through OpenConnectionAsync, which sets READ COMMITTED on that connection
 * before returning it. Methods scoped to an application first turn the application name into a
 * list of numeric IDs with ResolveApplicationIdsAsync, optionally adding the applications it
 * references directly. BuildParameterizedInQuery then expands that list into an IN clause. Status
 * codes become labels through shared mapping helpers, and the artifact detail and status lookups
 * share one SQL template chosen by artifact type.
 */
using Microsoft.Data.SqlClient;
using System.Xml.Linq;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Provides read-only BizTalk management-database discovery queries for one environment.
/// Targets SQL Server 2016 (compat level 130).
/// </summary>
public sealed class BizTalkManagementQueryService : IBizTalkManagementQueryService
{
    /// <summary>
    /// Builds the connection string for a given environment record. It is used once per public call
    /// through OpenConnectionAsync, so each call works on its own SqlConnection object instead of
    /// sharing one across calls.
    /// </summary>
    private readonly IBizTalkConnectionFactory _connectionFactory;
    /// <summary>
    /// Receives only debug-level messages: connection opens and the two fallback paths where a
    /// query against an absent table or column is tolerated rather than failing the caller.
    /// </summary>
    private readonly ILogger<BizTalkManagementQueryService> _logger;

    /// <summary>
    /// Holds both dependencies for the lifetime of the service. No per-call state is kept in
    /// fields, so concurrent calls each work on their own connection.
    /// </summary>
    public BizTalkManagementQueryService(
        IBizTalkConnectionFactory connectionFactory,
        ILogger<BizTalkManagementQueryService> logger)
    {
        _connectionFactory = connectionFactory;
        _logger = logger;
    }

    /// <summary>
    /// Lists BizTalk applications with artifact counts.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkApplicationSummaryDto>> ListApplicationsAsync(
        BizTalkEnvironmentRecord environment,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        // The connection is disposed when the method returns, after ReadApplicationSummariesAsync
        // has consumed and closed its reader.
        await using var connection = await OpenConnectionAsync(environment, ct);

        await using var cmd = connection.CreateCommand();
        // Each count column is a correlated subquery evaluated once per application row.
        // Orchestrations, maps, schemas and pipelines are counted through bts_assembly because
        // they belong to an assembly rather than to the application directly. Receive locations
        // are counted through their receive port, and SchemaCount leaves out property schemas. The
        // aliases must match the names MapApplicationSummary reads, or GetOrdinal throws.
        cmd.CommandText =
            """
            SELECT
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
            OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
            """;
        // OFFSET/FETCH relies on the ORDER BY above for stable pages. SQL Server rejects a
        // negative offset and a fetch count below one, so skip must be at least 0 and take at
        // least 1. Example: skip 20 and take 10 return the 21st to 30th applications by name.
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = skip });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = take });

        // Row reading is shared with SearchApplicationsAsync, so both queries must keep the same
        // column list and aliases.
        return await ReadApplicationSummariesAsync(cmd, ct);
    }

    /// <summary>
    /// Searches for BizTalk applications by name pattern.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkApplicationSummaryDto>> SearchApplicationsAsync(
        BizTalkEnvironmentRecord environment,
        string term,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        // Connection lifetime and result shape are the same as in ListApplicationsAsync; only the
        // WHERE clause and the extra @Term parameter differ.
        await using var connection = await OpenConnectionAsync(environment, ct);

        await using var cmd = connection.CreateCommand();
        // The wildcards are concatenated inside SQL, so the term stays a parameter value and never
        // becomes SQL text. Characters such as % and _ inside the term keep their LIKE meaning.
        // Example: the term Order matches OrderProcessing and PurchaseOrder. Whether case is
        // ignored depends on the column collation.
        cmd.CommandText =
            """
            SELECT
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
            OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
            """;
        // Typed as NVARCHAR so it concatenates with the N'%' literals as a Unicode string.
        cmd.Parameters.Add(new SqlParameter("@Term", System.Data.SqlDbType.NVarChar, 256) { Value = term });
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = skip });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = take });

        return await ReadApplicationSummariesAsync(cmd, ct);
    }

    /// <summary>
    /// Gets detailed overview of a specific BizTalk application.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<BizTalkApplicationOverviewDto?> GetApplicationOverviewAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        // The application is found by exact name here. Its ID is then kept for a second query that
        // runs on the same connection.
        await using var connection = await OpenConnectionAsync(environment, ct);

        await using var cmd = connection.CreateCommand();
        // Returns the application row with the same artifact counts as the list queries. It adds
        // nID, the system and default flags and DateModified, which the summary queries leave out.
        // Only the first row read is used.
        cmd.CommandText =
            """
            SELECT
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
            WHERE a.nvcName = @Name;
            """;
        cmd.Parameters.Add(new SqlParameter("@Name", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

        int appId;
        BizTalkApplicationOverviewDto overview;
        // The reader sits in its own block so that it is closed before orchCmd executes. Unless
        // the connection string enables MARS, SqlClient allows only one open reader per
        // connection.
        await using (var reader = await cmd.ExecuteReaderAsync(ct))
        {
            // An unknown application yields null rather than an empty DTO, so callers can tell
            // "not found" apart from "no artifacts".
            if (!await reader.ReadAsync(ct))
            {
                return null;
            }

            // The numeric ID is kept because the status breakdown below filters by application ID,
            // not by name.
            appId = reader.GetInt32(reader.GetOrdinal("ApplicationId"));
            // An empty placeholder dictionary is passed here. The real breakdown is only known
            // after this reader closes, and the with-expression at the end replaces the
            // placeholder.
            overview = MapApplicationOverview(reader, new Dictionary<string, int>());
        }

        // Query orchestration status summary breakdown
        await using var orchCmd = connection.CreateCommand();
        // Groups this application's orchestrations by raw status code, one row per code with its
        // count. Example: rows (3, 4) and (1, 2) mean four orchestrations with code 3 and two with
        // code 1.
        orchCmd.CommandText =
            """
            SELECT
                o.nOrchestrationStatus AS [Status],
                COUNT(*)               AS [Count]
            FROM bts_orchestration o
            INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
            WHERE asm.nApplicationID = @ApplicationId
            GROUP BY o.nOrchestrationStatus;
            """;
        orchCmd.Parameters.Add(new SqlParameter("@ApplicationId", System.Data.SqlDbType.Int) { Value = appId });

        var statusSummary = new Dictionary<string, int>();
        await using (var orchReader = await orchCmd.ExecuteReaderAsync(ct))
        {
            while (await orchReader.ReadAsync(ct))
            {
                var statusCode = orchReader.GetInt32(orchReader.GetOrdinal("Status"));
                var count = orchReader.GetInt32(orchReader.GetOrdinal("Count"));
                // Each known code maps to its own label, and unknown codes keep their number in
                // the label, so the indexer never merges two groups. Example: rows (3, 4) and (1,
                // 2) give { Started: 4, Unenlisted: 2 }.
                statusSummary[MapOrchestrationStatus(statusCode)] = count;
            }
        }

        // The with-expression builds a copy of the record that carries the populated summary; the
        // placeholder dictionary is dropped.
        return overview with { OrchestrationStatusSummary = statusSummary };
    }

    /// <summary>
    /// Lists receive ports for an application with optional organic scope inclusion.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkReceivePortDto>> ListReceivePortsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        // Resolving IDs first lets a single IN-list query cover the application and, when
        // requested, the applications it references directly.
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        // An unknown application name resolves to no IDs. Returning early also avoids producing an
        // empty IN () clause, which SQL Server rejects as a syntax error.
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // The template's {0} becomes the @AppId parameter list. Passing take and skip makes
        // BuildParameterizedInQuery add @Skip and @Take, which the OFFSET clause requires.
        // ApplicationName separates ports of referenced applications from those of the requested
        // one. Paging counts ports across all resolved applications together, ordered by port
        // name.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkReceivePortDto>();
        // The reader, command and connection are disposed when the method returns, in reverse
        // order of declaration.
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Description is the only column read through GetNullableString here. The other
            // columns are read directly, so they must be non-NULL for their typed getters to
            // succeed.
            results.Add(new BizTalkReceivePortDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                Description: GetNullableString(reader, "Description"),
                IsTwoWay: reader.GetBoolean(reader.GetOrdinal("IsTwoWay")),
                Authentication: reader.GetInt32(reader.GetOrdinal("Authentication")),
                ReceiveLocationCount: reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Lists receive locations for an application, enriched with transport type, pipeline, and enabled/primary state.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkReceiveLocationDto>> ListReceiveLocationsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // IsPrimary is cast to BIT so reader.GetBoolean can read it. IsEnabled inverts the
        // Disabled flag: Disabled 0 gives 1, and any other value gives 0. Both pipeline joins are
        // LEFT JOINs, so a location whose pipeline ID has no match still appears, with a null
        // pipeline name.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkReceiveLocationDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // ReceivePipelineData is passed through as the stored string; nothing in this method
            // parses it.
            results.Add(new BizTalkReceiveLocationDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                ReceivePortName: reader.GetString(reader.GetOrdinal("ReceivePortName")),
                Address: reader.GetString(reader.GetOrdinal("Address")),
                TransportType: GetNullableString(reader, "TransportType"),
                IsPrimary: reader.GetBoolean(reader.GetOrdinal("IsPrimary")),
                IsEnabled: reader.GetBoolean(reader.GetOrdinal("IsEnabled")),
                ReceivePipeline: GetNullableString(reader, "ReceivePipeline"),
                SendPipeline: GetNullableString(reader, "SendPipeline"),
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName")),
                ReceivePipelineData: GetNullableString(reader, "ReceivePipelineData")));
        }

        return results;
    }

    /// <summary>
    /// Lists send ports for an application with primary/secondary transport addresses and dynamic flag.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkSendPortDto>> ListSendPortsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // The primary and secondary transports are joined separately from bts_sendport_transport,
        // using bIsPrimary 1 and 0. A port without a secondary transport row keeps a null
        // SecondaryTransportAddress. The same join pattern is used by the send port detail
        // template and by the bindings explanation.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkSendPortDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // StatusCode goes through MapSendPortStatus: 1 gives Bound, 2 gives Stopped, 3 gives
            // Started, and any other code gives "Unknown (n)".
            results.Add(new BizTalkSendPortDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                Description: GetNullableString(reader, "Description"),
                Status: MapSendPortStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                IsDynamic: reader.GetBoolean(reader.GetOrdinal("IsDynamic")),
                PrimaryTransportAddress: GetNullableString(reader, "PrimaryTransportAddress"),
                PrimaryTransportType: GetNullableString(reader, "PrimaryTransportType"),
                SecondaryTransportAddress: GetNullableString(reader, "SecondaryTransportAddress"),
                SecondaryTransportType: GetNullableString(reader, "SecondaryTransportType"),
                SendPipeline: GetNullableString(reader, "SendPipeline"),
                ReceivePipeline: GetNullableString(reader, "ReceivePipeline"),
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Returns outbound map → target MessageType rows for send ports in an application.
    /// </summary>
    public async Task<List<BizTalkSendPortMapDto>> ListSendPortOutboundMapsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Each row pairs a send port with one of its outbound maps. TargetSchema prefers the
        // message type of the target schema; NULLIF turns an empty message type into NULL, so
        // COALESCE then falls back to the map's output document name. No take or skip is passed,
        // so no paging parameters are added and every row is returned.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
                    sp.nvcName                      AS SendPortName,
                    COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
                    a.nvcName                       AS ApplicationName
                FROM bts_sp_outbound_transform spt
                INNER JOIN bts_sendport sp   ON sp.nID  = spt.nSendPortID
                INNER JOIN bt_MapSpec m      ON m.nID   = spt.nMapSpecID
                LEFT JOIN bt_DocumentSpec dsOut ON dsOut.docspec_name = m.outdoc_docspec_name
                INNER JOIN bts_application a ON a.nID   = sp.nApplicationID
                WHERE sp.nApplicationID IN ({0})
                ORDER BY sp.nvcName, m.outdoc_docspec_name;
                """,
            appIds: appIds);

        var results = new List<BizTalkSendPortMapDto>();
        // Only command execution and reading are guarded. Failures while opening the connection or
        // resolving application IDs still propagate to the caller.
        try
        {
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                results.Add(new BizTalkSendPortMapDto(
                    SendPortName: reader.GetString(reader.GetOrdinal("SendPortName")),
                    TargetSchema: GetNullableString(reader, "TargetSchema"),
                    ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
            }
        }
        catch (SqlException ex) when (ex.Number is 208 or 207)
        {
            // SQL Server error 208 is an invalid object name and 207 an invalid column name. In
            // either case the method logs at debug level and returns the rows collected so far,
            // usually none. A database without these tables therefore yields an empty list instead
            // of an exception.
            _logger.LogDebug(
                "ListSendPortOutboundMapsAsync: table or column not found in BizTalk management database (SQL error {SqlErrorNumber}). Send port outbound MessageType edges will be skipped.",
                ex.Number);
        }

        return results;
    }

    /// <summary>
    /// Lists send port groups for an application with member counts.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkSendPortGroupDto>> ListSendPortGroupsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // SendPortCount counts membership rows in bts_spg_sendport for each group. A group with no
        // members still appears, with a count of 0, because the count is a subquery rather than a
        // join.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkSendPortGroupDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Group status uses MapSendPortGroupStatus, where code 2 means Enlisted. In the send
            // port mapping, code 2 means Stopped.
            results.Add(new BizTalkSendPortGroupDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                Description: GetNullableString(reader, "Description"),
                Status: MapSendPortGroupStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                SendPortCount: reader.GetInt32(reader.GetOrdinal("SendPortCount")),
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Lists orchestrations for an application with lifecycle status and host.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkOrchestrationDto>> ListOrchestrationsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Orchestrations reach their application only through bts_assembly, so the IN filter
        // applies to asm.nApplicationID.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkOrchestrationDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // AssemblyName falls back to "Unknown" when the column is NULL. Because bts_assembly
            // is inner-joined, this happens only when the assembly row's own name is NULL.
            results.Add(new BizTalkOrchestrationDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                Status: MapOrchestrationStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                Host: GetNullableString(reader, "Host"),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown",
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Lists BizTalk maps for an application via assembly FK.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkMapDto>> ListMapsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Name is the input schema name, or "(unknown)" when it is NULL. FullName is "input ->
        // output", with a NULL side written as an empty string. Example: indoc PO and outdoc
        // Invoice give Name PO and FullName "PO -> Invoice". Source and target prefer the
        // non-empty msgtype of the matching bt_DocumentSpec row, then the docspec name. Ordering
        // by m.nID keeps pages stable when maps share an input.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkMapDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(new BizTalkMapDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                SourceSchema: GetNullableString(reader, "SourceSchema"),
                TargetSchema: GetNullableString(reader, "TargetSchema"),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown",
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Lists BizTalk schemas for an application via assembly FK.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkSchemaDto>> ListSchemasAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Property schemas are excluded, as in the SchemaCount column of the application queries,
        // so both cover the same set of schemas.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkSchemaDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // FullName and SchemaType are read with GetString, so they must be non-NULL.
            // MessageType may be NULL.
            results.Add(new BizTalkSchemaDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                SchemaType: reader.GetString(reader.GetOrdinal("SchemaType")),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown",
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName")),
                MessageType: GetNullableString(reader, "MessageType")));
        }

        return results;
    }

    /// <summary>
    /// Lists BizTalk pipelines for an application via assembly FK.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkPipelineDto>> ListPipelinesAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Category is returned as PipelineTypeCode and mapped to Receive or Send below.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkPipelineDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Convert.ToInt32 on the boxed value accepts any integral column type, whereas
            // GetInt32 accepts only an int column. Code 1 maps to Receive, 2 to Send, and any
            // other code to "Unknown (n)".
            results.Add(new BizTalkPipelineDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                PipelineType: MapPipelineType(Convert.ToInt32(reader.GetValue(reader.GetOrdinal("PipelineTypeCode")))),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown",
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Lists assemblies for an application with version, culture, and public key token.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<BizTalkAssemblyDto>> ListAssembliesAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return [];
        }

        await using var cmd = connection.CreateCommand();
        // Version, culture, public key token and full name are optional in the result and are read
        // through GetNullableString. Only Name and ApplicationName must be present.
        BuildParameterizedInQuery(
            cmd,
            sqlTemplate: """
                SELECT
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
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """,
            appIds: appIds,
            take: take,
            skip: skip);

        var results = new List<BizTalkAssemblyDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(new BizTalkAssemblyDto(
                Name: reader.GetString(reader.GetOrdinal("Name")),
                Version: GetNullableString(reader, "Version"),
                Culture: GetNullableString(reader, "Culture"),
                PublicKeyToken: GetNullableString(reader, "PublicKeyToken"),
                DisplayName: GetNullableString(reader, "DisplayName"),
                ApplicationName: reader.GetString(reader.GetOrdinal("ApplicationName"))));
        }

        return results;
    }

    /// <summary>
    /// Gets full detail for a specific artifact by type and name.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<BizTalkArtifactDetailDto?> GetArtifactDetailAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        string artifactType,
        string artifactName,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        // Detail lookups pass false, so only artifacts that belong to the named application itself
        // are found, never those of referenced applications.
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, false, ct);
        if (appIds.Count == 0)
        {
            return null;
        }

        // Build artifact-specific SQL based on artifact type
        var sql = GetDetailSqlTemplate(artifactType);
        // An unrecognised artifact type yields null rather than an exception. This keeps the
        // throwing default branch of MapArtifactDetail unreachable, as long as both switches list
        // the same type strings.
        if (sql is null)
        {
            return null;
        }

        await using var cmd = connection.CreateCommand();
        // No take or skip is passed, so no paging parameters are added; the template's TOP 1
        // limits the result to one row.
        BuildParameterizedInQuery(cmd, sql, appIds);
        // @ArtifactName is added after BuildParameterizedInQuery because that helper adds only the
        // application ID and paging parameters.
        cmd.Parameters.Add(new SqlParameter("@ArtifactName", System.Data.SqlDbType.NVarChar, 512) { Value = artifactName });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // A missing artifact returns null, the same as an unknown application or type, so callers
        // receive one "not found" signal for all three cases.
        if (!await reader.ReadAsync(ct))
        {
            return null;
        }

        // MapArtifactDetail reads only the columns of the matching template, so it must receive
        // the same type string that chose the SQL.
        var result = MapArtifactDetail(reader, artifactType);

        // For orchestrations, populate PortBindings from the management DB port binding tables
        if (string.Equals(artifactType, "orchestration", StringComparison.OrdinalIgnoreCase))
        {
            // The orchestration template returns PortBindingsXml as NULL, so MapArtifactDetail
            // produced an empty binding list. The bindings are taken from
            // GetBindingsExplanationAsync instead. That call opens its own connection while this
            // method's connection and reader are still open, and it runs every binding query for
            // the application.
            var bindingsExplanation = await GetBindingsExplanationAsync(environment, applicationName,
                includeReferencedApplications: false, ct);
            // The orchestration is matched by name, ignoring case. An orchestration with no port
            // rows is absent from the explanation, and the null-conditional chain then leaves
            // portBindings null.
            var portBindings = bindingsExplanation?
                .OrchestrationBindings
                .FirstOrDefault(b => b.OrchestrationName.Equals(artifactName, StringComparison.OrdinalIgnoreCase))
                ?.PortBindings;
            // ?? [] guarantees a non-null list even when the explanation or the orchestration
            // entry is missing.
            return result with { PortBindings = portBindings ?? [] };
        }

        return result;
    }

    /// <summary>
    /// Gets lifecycle status for a specific artifact (stopped/started/enlisted/bound).
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<BizTalkArtifactStatusDto?> GetArtifactStatusAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        string artifactType,
        string artifactName,
        CancellationToken ct = default)
    {
        // Application resolution and template selection mirror GetArtifactDetailAsync, including
        // returning null for an unknown application, an unknown type or a missing artifact.
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, false, ct);
        if (appIds.Count == 0)
        {
            return null;
        }

        var sql = GetDetailSqlTemplate(artifactType);
        if (sql is null)
        {
            return null;
        }

        await using var cmd = connection.CreateCommand();
        BuildParameterizedInQuery(cmd, sql, appIds);
        cmd.Parameters.Add(new SqlParameter("@ArtifactName", System.Data.SqlDbType.NVarChar, 512) { Value = artifactName });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        if (!await reader.ReadAsync(ct))
        {
            return null;
        }

        // Only the configuration state is derived from the row; the other three constructor
        // arguments are the fixed string "unknown".
        var configState = DeriveArtifactConfigState(reader, artifactType);
        return new BizTalkArtifactStatusDto(configState, "unknown", "unknown", "unknown");
    }

    /// <summary>
    /// Gets binding relationships and explanation for an application.
    /// Targets SQL Server 2016 (compat level 130).
    /// Queries bts_orchestration joined with bts_receiveport, bts_sendport, and bts_sendportgroup
    /// with a NULL fallback for SendPortGroupName if the column is not present (SQL Server 2016 compat level 130).
    /// </summary>
    public async Task<BizTalkBindingsExplanationDto?> GetBindingsExplanationAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        await using var connection = await OpenConnectionAsync(environment, ct);
        var appIds = await ResolveApplicationIdsAsync(connection, applicationName, includeReferencedApplications, ct);
        if (appIds.Count == 0)
        {
            return null;
        }

        // Query orchestration bindings via bts_orchestration_port join bts_orchestration_port_binding
        var orchBindings = new Dictionary<string, OrchestrationBindingDto>(StringComparer.OrdinalIgnoreCase);

        // A local function lets the primary and fallback queries share the same row handling and
        // fill the same captured dictionary. Rows arrive one per orchestration port: the first row
        // of an orchestration creates its entry, and each row adds that port's binding.
        async Task ExecuteOrchestrationBindingsQuery(string template)
        {
            await using var orchCmd = connection.CreateCommand();
            BuildParameterizedInQuery(orchCmd, template, appIds);
            await using var orchReader = await orchCmd.ExecuteReaderAsync(ct);
            while (await orchReader.ReadAsync(ct))
            {
                var orchName = orchReader.GetString(orchReader.GetOrdinal("Name"));
                // Entries are keyed by orchestration short name, ignoring case. Rows whose names
                // differ only in case, or that share a name across assemblies, land in one entry
                // that keeps the first row's FullName and status.
                if (!orchBindings.TryGetValue(orchName, out var orchDto))
                {
                    orchDto = new OrchestrationBindingDto(
                        OrchestrationName: orchName,
                        FullName: orchReader.GetString(orchReader.GetOrdinal("FullName")),
                        Status: MapOrchestrationStatus(orchReader.GetInt32(orchReader.GetOrdinal("StatusCode"))),
                        PortBindings: []);
                    orchBindings[orchName] = orchDto;
                }

                var portName = GetNullableString(orchReader, "PortName");
                // The port name comes from an inner join on bts_orchestration_port, so a blank
                // name is the only reason to skip a row. Orchestrations without any port rows
                // never reach this loop.
                if (!string.IsNullOrWhiteSpace(portName))
                {
                    orchDto.PortBindings.Add(new OrchestrationPortBindingDto(
                        PortName: portName,
                        BindingType: GetNullableString(orchReader, "BindingType") ?? "Unknown",
                        SendPortName: GetNullableString(orchReader, "SendPortName"),
                        ReceivePortName: GetNullableString(orchReader, "ReceivePortName"),
                        SendPortGroupName: GetNullableString(orchReader, "SendPortGroupName")));
                }
            }
        }

        // The primary query marks a port Physical when any of the receive port, send port or send
        // port group IDs is set, and Logical otherwise. The ORDER BY keeps each orchestration's
        // ports together.
        try
        {
            // Primary path: bts_orchestration_port_binding with nSendPortGroupID;
            // fall back to NULL if the column is absent.
            await ExecuteOrchestrationBindingsQuery(
                """
                SELECT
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
                ORDER BY o.nvcName, op.nvcName;
                """);
        }
        catch (SqlException ex) when (
            ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase) &&
            ex.Message.Contains("nSendPortGroupID", StringComparison.OrdinalIgnoreCase))
        {
            // The exception filter matches on message text, so only an invalid-column error that
            // names nSendPortGroupID reaches this block; any other SQL error propagates. The retry
            // drops the group join and returns a NULL group name cast to NVARCHAR(256), so the
            // column stays a string.
            _logger.LogDebug("Orchestration bindings query failed on nSendPortGroupID for '{Application}'; retrying without the send-port-group join.", applicationName);
            // Clear discards any entries the failed attempt added, so the retry starts from an
            // empty dictionary.
            orchBindings.Clear();
            // In this variant, Physical depends only on the receive and send port IDs.
            await ExecuteOrchestrationBindingsQuery(
                """
                SELECT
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
                ORDER BY o.nvcName, op.nvcName;
                """);
        }

        // Query receive port-to-location mapping
        var rpMappings = new Dictionary<string, ReceivePortLocationMappingDto>();
        await using (var rpCmd = connection.CreateCommand())
        {
            // The LEFT JOIN keeps ports that have no locations. Such a port produces one row with
            // NULL location columns and ends up with an empty ReceiveLocations list. Ordering by
            // port name, then location name, keeps each port's locations together.
            BuildParameterizedInQuery(
                rpCmd,
                sqlTemplate: """
                    SELECT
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
                    ORDER BY rp.nvcName, rl.Name;
                    """,
                appIds: appIds);
            await using var rpReader = await rpCmd.ExecuteReaderAsync(ct);
            while (await rpReader.ReadAsync(ct))
            {
                var rpName = rpReader.GetString(rpReader.GetOrdinal("ReceivePortName"));
                // This dictionary uses the default case-sensitive comparer, unlike orchBindings.
                // IsTwoWay is read from the port's first row only.
                if (!rpMappings.TryGetValue(rpName, out var rpDto))
                {
                    rpDto = new ReceivePortLocationMappingDto(rpName, rpReader.GetBoolean(rpReader.GetOrdinal("IsTwoWay")), []);
                    rpMappings[rpName] = rpDto;
                }

                var locName = GetNullableString(rpReader, "ReceiveLocationName");
                // A NULL location name marks the placeholder row from the LEFT JOIN, so no
                // location is added for it.
                if (locName is not null)
                {
                    rpDto.ReceiveLocations.Add(new ReceiveLocationSummaryDto(
                        Name: locName,
                        Address: rpReader.GetString(rpReader.GetOrdinal("Address")),
                        TransportType: GetNullableString(rpReader, "TransportType"),
                        IsPrimary: rpReader.GetBoolean(rpReader.GetOrdinal("IsPrimary")),
                        IsEnabled: rpReader.GetBoolean(rpReader.GetOrdinal("IsEnabled"))));
                }
            }
        }

        // Query send port transport bindings
        var spBindings = new List<SendPortTransportBindingDto>();
        await using (var spCmd = connection.CreateCommand())
        {
            // Each send port produces one binding, built from the same primary and secondary
            // transport joins as ListSendPortsAsync. There is no paging, so every send port of the
            // resolved applications is returned.
            BuildParameterizedInQuery(
                spCmd,
                sqlTemplate: """
                    SELECT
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
                    ORDER BY sp.nvcName;
                    """,
                appIds: appIds);
            await using var spReader = await spCmd.ExecuteReaderAsync(ct);
            while (await spReader.ReadAsync(ct))
            {
                spBindings.Add(new SendPortTransportBindingDto(
                    SendPortName: spReader.GetString(spReader.GetOrdinal("Name")),
                    Status: MapSendPortStatus(spReader.GetInt32(spReader.GetOrdinal("StatusCode"))),
                    IsDynamic: spReader.GetBoolean(spReader.GetOrdinal("IsDynamic")),
                    PrimaryAddress: GetNullableString(spReader, "PrimaryAddress"),
                    PrimaryTransportType: GetNullableString(spReader, "PrimaryTransportType"),
                    SecondaryAddress: GetNullableString(spReader, "SecondaryAddress"),
                    SecondaryTransportType: GetNullableString(spReader, "SecondaryTransportType")));
            }
        }

        // Query send port group membership
        var spgMemberships = new Dictionary<string, SendPortGroupMembershipDto>();
        await using (var spgCmd = connection.CreateCommand())
        {
            // Because of the inner joins, a group with no member send ports produces no rows and
            // is absent from the memberships, whereas ListSendPortGroupsAsync reports it with a
            // zero count. Only the group is filtered by application ID; a member send port may
            // belong to any application.
            BuildParameterizedInQuery(
                spgCmd,
                sqlTemplate: """
                    SELECT
                        spg.nvcName     AS SendPortGroupName,
                        spg.nPortStatus AS StatusCode,
                        sp.nvcName      AS SendPortName
                    FROM bts_sendportgroup spg
                    INNER JOIN bts_spg_sendport spgs ON spgs.nSendPortGroupID = spg.nID
                    INNER JOIN bts_sendport sp ON spgs.nSendPortID = sp.nID
                    WHERE spg.nApplicationID IN ({0})
                    ORDER BY spg.nvcName, sp.nvcName;
                    """,
                appIds: appIds);
            await using var spgReader = await spgCmd.ExecuteReaderAsync(ct);
            while (await spgReader.ReadAsync(ct))
            {
                var grpName = spgReader.GetString(spgReader.GetOrdinal("SendPortGroupName"));
                if (!spgMemberships.TryGetValue(grpName, out var grpDto))
                {
                    grpDto = new SendPortGroupMembershipDto(
                        SendPortGroupName: grpName,
                        Status: MapSendPortGroupStatus(spgReader.GetInt32(spgReader.GetOrdinal("StatusCode"))),
                        SendPortNames: []);
                    spgMemberships[grpName] = grpDto;
                }

                // Each row adds one member name. A group's status is read from its first row only.
                grpDto.SendPortNames.Add(spgReader.GetString(spgReader.GetOrdinal("SendPortName")));
            }
        }

        // ApplicationName echoes the requested name, even when referenced applications contributed
        // rows to the lists.
        return new BizTalkBindingsExplanationDto(
            ApplicationName: applicationName,
            OrchestrationBindings: orchBindings.Values.ToList(),
            ReceivePortMappings: rpMappings.Values.ToList(),
            SendPortBindings: spBindings,
            SendPortGroupMemberships: spgMemberships.Values.ToList());
    }

    /// <summary>
    /// Creates and opens a connection for the environment, then sets READ COMMITTED on the session
    /// before returning it, so later commands on it run at that level. The caller owns the returned
    /// connection and must dispose it.
    /// </summary>
    private async Task<SqlConnection> OpenConnectionAsync(
        BizTalkEnvironmentRecord environment,
        CancellationToken ct)
    {
        // The factory decides server, database and credentials; this method only opens what it is
        // given.
        var connectionString = _connectionFactory.CreateConnectionString(environment);
        var connection = new SqlConnection(connectionString);
        try
        {
            await connection.OpenAsync(ct);
            await using var isolationCmd = connection.CreateCommand();
            isolationCmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;";
            await isolationCmd.ExecuteNonQueryAsync(ct);
            // Only the server and database names are logged, not the connection string.
            _logger.LogDebug("Opened MGMT connection to {Server}/{Database}", environment.MgmtServerName, environment.MgmtDatabaseName);
            return connection;
        }
        catch
        {
            // On any failure, including cancellation, the connection is disposed before
            // rethrowing, since the caller never receives it and could not dispose it. The bare
            // throw keeps the original stack trace.
            await connection.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    /// Executes the command and maps each row through MapApplicationSummary; no rows give an empty
    /// list. It is static because it needs no instance state.
    /// </summary>
    internal static async Task<List<BizTalkApplicationSummaryDto>> ReadApplicationSummariesAsync(
        SqlCommand cmd, CancellationToken ct)
    {
        var results = new List<BizTalkApplicationSummaryDto>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(MapApplicationSummary(reader));
        }

        return results;
    }

    /// <summary>
    /// Reads columns by alias, so the query must supply every alias named here. Description is the
    /// only column allowed to be NULL.
    /// </summary>
    internal static BizTalkApplicationSummaryDto MapApplicationSummary(SqlDataReader reader)
    {
        return new BizTalkApplicationSummaryDto(
            Name: reader.GetString(reader.GetOrdinal("Name")),
            Description: reader.IsDBNull(reader.GetOrdinal("Description"))
                ? null
                : reader.GetString(reader.GetOrdinal("Description")),
            ReceivePortCount: reader.GetInt32(reader.GetOrdinal("ReceivePortCount")),
            ReceiveLocationCount: reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
            SendPortCount: reader.GetInt32(reader.GetOrdinal("SendPortCount")),
            SendPortGroupCount: reader.GetInt32(reader.GetOrdinal("SendPortGroupCount")),
            OrchestrationCount: reader.GetInt32(reader.GetOrdinal("OrchestrationCount")),
            MapCount: reader.GetInt32(reader.GetOrdinal("MapCount")),
            SchemaCount: reader.GetInt32(reader.GetOrdinal("SchemaCount")),
            PipelineCount: reader.GetInt32(reader.GetOrdinal("PipelineCount")),
            AssemblyCount: reader.GetInt32(reader.GetOrdinal("AssemblyCount")),
            ReferencedApplicationCount: reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount")));
    }

    /// <summary>
    /// Reads the overview row by alias. Description and DateModified may be NULL, while IsSystem
    /// and IsDefault go through GetBoolean and so must be bit columns.
    /// </summary>
    private static BizTalkApplicationOverviewDto MapApplicationOverview(
        SqlDataReader reader,
        Dictionary<string, int> statusSummary)
    {
        var name = reader.GetString(reader.GetOrdinal("Name"));
        var description = reader.IsDBNull(reader.GetOrdinal("Description"))
            ? null
            : reader.GetString(reader.GetOrdinal("Description"));
        var isSystem = reader.GetBoolean(reader.GetOrdinal("IsSystem"));
        var isDefault = reader.GetBoolean(reader.GetOrdinal("IsDefault"));
        var dateModified = reader.IsDBNull(reader.GetOrdinal("DateModified"))
            ? (DateTime?)null
            : reader.GetDateTime(reader.GetOrdinal("DateModified"));

        var receivePortCount = reader.GetInt32(reader.GetOrdinal("ReceivePortCount"));
        var receiveLocationCount = reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount"));
        var sendPortCount = reader.GetInt32(reader.GetOrdinal("SendPortCount"));
        var sendPortGroupCount = reader.GetInt32(reader.GetOrdinal("SendPortGroupCount"));
        var orchestrationCount = reader.GetInt32(reader.GetOrdinal("OrchestrationCount"));
        var mapCount = reader.GetInt32(reader.GetOrdinal("MapCount"));
        var schemaCount = reader.GetInt32(reader.GetOrdinal("SchemaCount"));
        var pipelineCount = reader.GetInt32(reader.GetOrdinal("PipelineCount"));
        var assemblyCount = reader.GetInt32(reader.GetOrdinal("AssemblyCount"));
        var referencedApplicationCount = reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount"));

        // statusSummary is stored exactly as given; GetApplicationOverviewAsync replaces it
        // afterwards with the real breakdown.
        return new BizTalkApplicationOverviewDto(
            Name: name,
            Description: description,
            IsSystem: isSystem,
            IsDefault: isDefault,
            DateModified: dateModified,
            ReceivePortCount: receivePortCount,
            ReceiveLocationCount: receiveLocationCount,
            SendPortCount: sendPortCount,
            SendPortGroupCount: sendPortGroupCount,
            OrchestrationCount: orchestrationCount,
            MapCount: mapCount,
            SchemaCount: schemaCount,
            PipelineCount: pipelineCount,
            AssemblyCount: assemblyCount,
            ReferencedApplicationCount: referencedApplicationCount,
            OrchestrationStatusSummary: statusSummary);
    }

    /// <summary>Maps orchestration lifecycle status code to string.</summary>
    public static string MapOrchestrationStatus(int statusCode) => statusCode switch
    {
        1 => "Unenlisted",
        2 => "Enlisted",
        3 => "Started",
        _ => $"Unknown ({statusCode})"
    };

    /// <summary>Maps send port status code to string.</summary>
    internal static string MapSendPortStatus(int statusCode) => statusCode switch
    {
        1 => "Bound",
        2 => "Stopped",
        3 => "Started",
        _ => $"Unknown ({statusCode})"
    };

    /// <summary>Maps send port group status code to string.</summary>
    internal static string MapSendPortGroupStatus(int statusCode) => statusCode switch
    {
        1 => "Bound",
        2 => "Enlisted",
        3 => "Started",
        _ => $"Unknown ({statusCode})"
    };

    /// <summary>Maps pipeline category code to result string.</summary>
    internal static string MapPipelineType(int typeCode) => typeCode switch
    {
        1 => "Receive",
        2 => "Send",
        _ => $"Unknown ({typeCode})"
    };

    /// <summary>
    /// Returns the ID of the application with this exact name. When includeReferencedApplications
    /// is true, the IDs of the applications it references directly follow it; references of those
    /// applications are not followed. An unknown name returns an empty list, which every caller
    /// treats as not found.
    /// </summary>
    private static async Task<List<int>> ResolveApplicationIdsAsync(
        SqlConnection connection,
        string applicationName,
        bool includeReferencedApplications,
        CancellationToken ct)
    {
        await using var resolveCmd = connection.CreateCommand();
        resolveCmd.CommandText =
            """
            SELECT a.nID
            FROM bts_application a
            WHERE a.nvcName = @ApplicationName;
            """;
        resolveCmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

        // ExecuteScalarAsync returns the first column of the first row, or null when there are no
        // rows. DBNull would mean a NULL ID, and both cases return empty.
        var appIdObj = await resolveCmd.ExecuteScalarAsync(ct);
        if (appIdObj is null or DBNull)
        {
            return [];
        }

        // Convert.ToInt32 accepts the boxed value whatever integral type the column has.
        var appId = Convert.ToInt32(appIdObj);
        // The requested application is always the first ID in the list.
        var appIds = new List<int> { appId };

        if (includeReferencedApplications)
        {
            await using var refCmd = connection.CreateCommand();
            refCmd.CommandText =
                """
                SELECT r.nReferencedApplicationID
                FROM bts_application_reference r
                WHERE r.nApplicationID = @ApplicationId;
                """;
            refCmd.Parameters.Add(new SqlParameter("@ApplicationId", System.Data.SqlDbType.Int) { Value = appId });

            // Each reference row adds its referenced ID, read by ordinal 0, the only selected
            // column. A duplicate ID would repeat harmlessly inside the IN list.
            await using var refReader = await refCmd.ExecuteReaderAsync(ct);
            while (await refReader.ReadAsync(ct))
            {
                appIds.Add(refReader.GetInt32(0));
            }
        }

        return appIds;
    }

    private static void BuildParameterizedInQuery(
        SqlCommand cmd,
        string sqlTemplate,
        List<int> appIds,
        int? take = null,
        int? skip = null)
    {
        var paramNames = new string[appIds.Count];
        for (var i = 0; i < appIds.Count; i++)
        {
            var paramName = $"@AppId{i}";
            paramNames[i] = paramName;
            cmd.Parameters.Add(new SqlParameter(paramName, System.Data.SqlDbType.Int) { Value = appIds[i] });
        }

        cmd.CommandText = string.Format(sqlTemplate, string.Join(", ", paramNames));

        // Paging parameters are added only when take has a value, and a missing skip becomes 0. A
        // template containing OFFSET/FETCH must therefore be called with take, or SQL Server
        // reports an undeclared variable.
        if (take.HasValue)
        {
            cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = skip ?? 0 });
            cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = take.Value });
        }
    }

    /// <summary>
    /// Returns null for a DBNull column and the string otherwise. The column must be a string type
    /// for GetString to succeed.
    /// </summary>
    internal static string? GetNullableString(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    }

    /// <summary>
    /// Returns the SQL query template for fetching a single artifact's detail.
    /// </summary>
    private static string? GetDetailSqlTemplate(string artifactType) => artifactType.ToLowerInvariant() switch
    {
        "receive port" or "receiveport" => """
            SELECT TOP 1
                rp.nvcName           AS [Name],
                rp.nvcDescription    AS [Description],
                rp.bTwoWay           AS IsTwoWay,
                rp.nAuthentication   AS Authentication,
                (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
                a.nvcName            AS ApplicationName
            FROM bts_receiveport rp
            INNER JOIN bts_application a ON rp.nApplicationID = a.nID
            WHERE rp.nApplicationID IN ({0}) AND rp.nvcName = @ArtifactName;
            """,
        "receive location" or "receivelocation" => """
            SELECT TOP 1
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
            WHERE rp.nApplicationID IN ({0}) AND rl.Name = @ArtifactName;
            """,
        "send port" or "sendport" => """
            SELECT TOP 1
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
            WHERE sp.nApplicationID IN ({0}) AND sp.nvcName = @ArtifactName;
            """,
        "send port group" or "sendportgroup" => """
            SELECT TOP 1
                spg.nvcName          AS [Name],
                spg.nvcDescription   AS [Description],
                spg.nPortStatus      AS StatusCode,
                (SELECT COUNT(*) FROM bts_spg_sendport spgs
                 WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
                a.nvcName            AS ApplicationName
            FROM bts_sendportgroup spg
            INNER JOIN bts_application a ON spg.nApplicationID = a.nID
            WHERE spg.nApplicationID IN ({0}) AND spg.nvcName = @ArtifactName;
            """,
        "orchestration" => """
            SELECT TOP 1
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
            WHERE asm.nApplicationID IN ({0}) AND o.nvcName = @ArtifactName;
            """,
        "map" => """
            SELECT TOP 1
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
            ORDER BY m.nID;
            """,
        "schema" => """
            SELECT TOP 1
                d.docspec_name  AS [Name],
                d.clr_typename  AS FullName,
                d.xsd_type      AS SchemaType,
                asm.nvcName     AS AssemblyName,
                a.nvcName       AS ApplicationName
            FROM bt_DocumentSpec d
            INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID
            INNER JOIN bts_application a ON asm.nApplicationID = a.nID
            WHERE asm.nApplicationID IN ({0}) AND d.docspec_name = @ArtifactName;
            """,
        "pipeline" => """
            SELECT TOP 1
                p.Name               AS [Name],
                p.FullyQualifiedName AS FullName,
                p.Category           AS PipelineTypeCode,
                asm.nvcName          AS AssemblyName,
                a.nvcName            AS ApplicationName
            FROM bts_pipeline p
            INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
            INNER JOIN bts_application a ON asm.nApplicationID = a.nID
            WHERE asm.nApplicationID IN ({0}) AND p.Name = @ArtifactName;
            """,
        "assembly" => """
            SELECT TOP 1
                asm.nvcName           AS [Name],
                asm.nvcVersion        AS [Version],
                asm.nvcCulture        AS Culture,
                asm.nvcPublicKeyToken AS PublicKeyToken,
                asm.nvcFullName       AS DisplayName,
                a.nvcName             AS ApplicationName
            FROM bts_assembly asm
            INNER JOIN bts_application a ON asm.nApplicationID = a.nID
            WHERE asm.nApplicationID IN ({0}) AND asm.nvcName = @ArtifactName;
            """,
        _ => null
    };

    /// <summary>
    /// Builds the detail DTO from the row selected by the template of the same type. Each branch
    /// reads only the columns its template returns, so adding a column or a type in
    /// GetDetailSqlTemplate needs a matching change here. The type is compared lowercased, so "Send
    /// Port" and "sendport" reach the same branch. Every type reads Name and ApplicationName.
    /// </summary>
    private static BizTalkArtifactDetailDto MapArtifactDetail(SqlDataReader reader, string artifactType)
    {
        var type = artifactType.ToLowerInvariant();
        var name = reader.GetString(reader.GetOrdinal("Name"));
        var appName = reader.GetString(reader.GetOrdinal("ApplicationName"));

        return type switch
        {
            "receive port" or "receiveport" => new(
                ArtifactType: "ReceivePort",
                Name: name,
                ApplicationName: appName,
                Description: GetNullableString(reader, "Description"),
                IsTwoWay: reader.GetBoolean(reader.GetOrdinal("IsTwoWay")),
                Authentication: reader.GetInt32(reader.GetOrdinal("Authentication")),
                ReceiveLocationCount: reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount"))),

            "receive location" or "receivelocation" => new(
                ArtifactType: "ReceiveLocation",
                Name: name,
                ApplicationName: appName,
                ReceivePortName: reader.GetString(reader.GetOrdinal("ReceivePortName")),
                Address: reader.GetString(reader.GetOrdinal("Address")),
                TransportType: GetNullableString(reader, "TransportType"),
                IsPrimary: reader.GetBoolean(reader.GetOrdinal("IsPrimary")),
                IsEnabled: reader.GetBoolean(reader.GetOrdinal("IsEnabled")),
                ReceivePipeline: GetNullableString(reader, "ReceivePipeline"),
                SendPipeline: GetNullableString(reader, "SendPipeline")),

            "send port" or "sendport" => new(
                ArtifactType: "SendPort",
                Name: name,
                ApplicationName: appName,
                Description: GetNullableString(reader, "Description"),
                Status: MapSendPortStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                IsDynamic: reader.GetBoolean(reader.GetOrdinal("IsDynamic")),
                PrimaryTransportAddress: GetNullableString(reader, "PrimaryTransportAddress"),
                PrimaryTransportType: GetNullableString(reader, "PrimaryTransportType"),
                SecondaryTransportAddress: GetNullableString(reader, "SecondaryTransportAddress"),
                SecondaryTransportType: GetNullableString(reader, "SecondaryTransportType"),
                SendPipeline: GetNullableString(reader, "SendPipeline"),
                ReceivePipeline: GetNullableString(reader, "ReceivePipeline")),

            "send port group" or "sendportgroup" => new(
                ArtifactType: "SendPortGroup",
                Name: name,
                ApplicationName: appName,
                Description: GetNullableString(reader, "Description"),
                Status: MapSendPortGroupStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                SendPortCount: reader.GetInt32(reader.GetOrdinal("SendPortCount"))),

            "orchestration" => new(
                ArtifactType: "Orchestration",
                Name: name,
                ApplicationName: appName,
                Status: MapOrchestrationStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))),
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                Host: GetNullableString(reader, "Host"),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown",
                PortBindings: ParsePortBindingsXml(GetNullableString(reader, "PortBindingsXml"))),

            "map" => new(
                ArtifactType: "Map",
                Name: name,
                ApplicationName: appName,
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                SourceSchema: GetNullableString(reader, "SourceSchema"),
                TargetSchema: GetNullableString(reader, "TargetSchema"),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown"),

            "schema" => new(
                ArtifactType: "Schema",
                Name: name,
                ApplicationName: appName,
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                SchemaType: reader.GetString(reader.GetOrdinal("SchemaType")),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown"),

            "pipeline" => new(
                ArtifactType: "Pipeline",
                Name: name,
                ApplicationName: appName,
                FullName: reader.GetString(reader.GetOrdinal("FullName")),
                PipelineType: MapPipelineType(Convert.ToInt32(reader.GetValue(reader.GetOrdinal("PipelineTypeCode")))),
                AssemblyName: GetNullableString(reader, "AssemblyName") ?? "Unknown"),

            "assembly" => new(
                ArtifactType: "Assembly",
                Name: name,
                ApplicationName: appName,
                Version: GetNullableString(reader, "Version"),
                Culture: GetNullableString(reader, "Culture"),
                PublicKeyToken: GetNullableString(reader, "PublicKeyToken"),
                DisplayName: GetNullableString(reader, "DisplayName")),

            _ => throw new ArgumentException($"Unsupported artifact type: {artifactType}", nameof(artifactType))
        };
    }

    /// <summary>
    /// Turns the row's stored state into a lowercase word. Orchestrations, send ports and send port
    /// groups use their status mappers, lowercased; for example, send port code 2 gives "stopped".
    /// Receive locations give "enabled" or "disabled" from IsEnabled. Every other supported type,
    /// such as receive port, map, schema, pipeline or assembly, gives "active".
    /// </summary>
    private static string DeriveArtifactConfigState(SqlDataReader reader, string artifactType)
    {
        var type = artifactType.ToLowerInvariant();
        return type switch
        {
            "orchestration" => MapOrchestrationStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))).ToLowerInvariant(),
            "send port" or "sendport" => MapSendPortStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))).ToLowerInvariant(),
            "send port group" or "sendportgroup" => MapSendPortGroupStatus(reader.GetInt32(reader.GetOrdinal("StatusCode"))).ToLowerInvariant(),
            "receive location" or "receivelocation" => reader.GetBoolean(reader.GetOrdinal("IsEnabled")) ? "enabled" : "disabled",
            _ => "active"
        };
    }

    /// <summary>
    /// Parses the PortBindings XML from BizTalk management DB into structured DTOs.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    internal static List<OrchestrationPortBindingDto> ParsePortBindingsXml(string? xml)
    {
        // Null, empty or whitespace input returns an empty list. This is the case for the
        // orchestration detail template, whose PortBindingsXml column is NULL.
        if (string.IsNullOrWhiteSpace(xml))
        {
            return [];
        }

        try
        {
            // Descendants("Port") matches Port elements at any depth, but only those with no
            // namespace; a document whose elements carry a namespace yields no ports.
            var doc = XDocument.Parse(xml);
            var ports = doc.Descendants("Port");
            var results = new List<OrchestrationPortBindingDto>();

            foreach (var port in ports)
            {
                var portName = port.Attribute("Name")?.Value ?? "Unknown";
                var bindingOption = port.Attribute("BindingOption")?.Value;

                // BindingOption "1" becomes Physical and "0" becomes Logical. Any other value is
                // passed through as written, and a missing attribute becomes "Unknown". Example:
                // BindingOption="2" gives BindingType "2".
                var bindingType = bindingOption switch
                {
                    "1" => "Physical",
                    "0" => "Logical",
                    _ => port.Attribute("BindingOption")?.Value ?? "Unknown"
                };

                // Each reference is read from the Name attribute of a direct child element; a
                // missing child or attribute leaves that field null.
                var sendPortName = port.Element("SendPortRef")?.Attribute("Name")?.Value;
                var receivePortName = port.Element("ReceivePortRef")?.Attribute("Name")?.Value;
                var sendPortGroupName = port.Element("SendPortGroupRef")?.Attribute("Name")?.Value;

                results.Add(new OrchestrationPortBindingDto(
                    PortName: portName,
                    BindingType: bindingType,
                    SendPortName: sendPortName,
                    ReceivePortName: receivePortName,
                    SendPortGroupName: sendPortGroupName));
            }

            return results;
        }
        catch (Exception)
        {
            // Any exception, including malformed XML, returns an empty list, so a parse failure
            // looks the same as having no port bindings.
            return [];
        }
    }

    /// <summary>
    /// Gets the names of applications referenced by a specific application.
    /// Targets SQL Server 2016 (compat level 130).
    /// </summary>
    public async Task<List<string>> GetReferencedApplicationNamesAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        // Resolves the application by name inside one join and returns names rather than IDs,
        // ordered by referenced application name. An unknown application, or one without
        // references, gives an empty list.
        await using var connection = await OpenConnectionAsync(environment, ct);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText =
            """
            SELECT a2.nvcName AS ReferencedApplicationName
            FROM bts_application a1
            INNER JOIN bts_application_reference r ON r.nApplicationID = a1.nID
            INNER JOIN bts_application a2 ON a2.nID = r.nReferencedApplicationID
            WHERE a1.nvcName = @ApplicationName
            ORDER BY a2.nvcName;
            """;
        cmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });

        var names = new List<string>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Ordinal 0 is ReferencedApplicationName, the only selected column.
            names.Add(reader.GetString(0));
        }

        return names;
    }
}
