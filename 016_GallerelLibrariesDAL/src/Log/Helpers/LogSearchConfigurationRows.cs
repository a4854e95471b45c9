using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Log.Helpers;

/// <summary>
/// Configuration-database SELECTs that support the log search picklist flow,
/// one table-valued-parameter query per step.
/// </summary>
internal sealed class LogSearchConfigurationRows : DataAccess
{
    private const int CommandTimeoutSeconds = 60;

    /// <summary>
    /// Sentinel for a missing service; no real service id is ever <c>-1</c>.
    /// </summary>
    internal const int NoService = -1;

    internal LogSearchConfigurationRows(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// The configuration database's <c>[MessageTypes].[Name]</c> capacity and collation.
    /// </summary>
    internal (int MaxLength, string Collation)? MessageTypeNameColumn() => NameColumnOf("[dbo].[MessageTypes]");

    /// <summary>
    /// The name column's capacity (in characters) and collation of <paramref name="table"/> in the connected configuration database,
    /// read from <c>sys.columns</c>. Returns null when the column is not found or has no collation.
    /// </summary>
    internal (int MaxLength, string Collation)? NameColumnOf(string table)
    {
        // Parameterized metadata lookup: the table flows in as a value and is bound by parameter, never concatenated into the SQL string.
        DynamicParameters parameters = new();
        parameters.Add("@table", table, DbType.String);

        using var connection = CreateConnection();
        var column = connection.Query<NameColumn>(@"
SELECT CONVERT(INT, [c].[max_length]) AS [MaxLength], [c].[collation_name] AS [Collation]
FROM sys.columns AS [c]
WHERE [c].[object_id] = OBJECT_ID(@table) AND [c].[name] = N'Name';", parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).FirstOrDefault();

        // max_length is a byte count; halved to characters for an NVARCHAR column.
        return column != null && column.MaxLength > 0 && !string.IsNullOrWhiteSpace(column.Collation) ? (column.MaxLength / 2, column.Collation) : null;
    }

    // The configuration picklist steps. Each returns rows of column values: A is the identifier
    // value the step reads, Text is the label the picklist renders.
    internal IReadOnlyList<object?[]> MessageTypeIdAndName(IReadOnlyCollection<int>? messageTypeIds, int maxRows)
    {
        DynamicParameters parameters = new();
        parameters.Add("@take", maxRows + 1);
        // 'Name' is aliased to Text, the value the picklist renders.
        var sql = "SELECT TOP (@take) [MT].[MessageTypeId] AS [A], [MT].[Name] AS [Text] FROM [MessageTypes] AS [MT] WITH (NOLOCK)";
        if (messageTypeIds is not null && messageTypeIds.Count > 0)
        {
            sql += " WHERE [MT].[MessageTypeId] IN (SELECT [Id] FROM @ids)";
            IdArrayTableType.AddIdTableValuedParameter(parameters, messageTypeIds, "ids");
        }
        using var connection = CreateConnection();
        return connection.Query<Row>(sql, parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).Select(r => new object?[] { r.A, r.Text }).ToList();
    }

    internal IReadOnlyList<object?[]> TransportContractId(IReadOnlyCollection<int>? transportContractIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [TC].[TransportContractId] AS [A], 0 AS [B] FROM [TransportContracts] AS [TC] WITH (NOLOCK)" + (transportContractIds is not null && transportContractIds.Count > 0 ? " WHERE [TC].[TransportContractId] IN (SELECT [Id] FROM @ids)" : string.Empty), transportContractIds, maxRows, 1);

    internal IReadOnlyList<object?[]> TransportContractIdAndEndPointId(IReadOnlyCollection<int>? transportContractIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [EPITC].[TransportContractId] AS [A], [EPITC].[EndPointId] AS [B] FROM [EndPointsInTransportContracts] AS [EPITC] WITH (NOLOCK)" + (transportContractIds is not null && transportContractIds.Count > 0 ? " WHERE [EPITC].[TransportContractId] IN (SELECT [Id] FROM @ids)" : string.Empty), transportContractIds, maxRows, 2);

    internal IReadOnlyList<object?[]> TransportContractIdAndMessageTypeId(IReadOnlyCollection<int>? transportContractIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [MTITC].[TransportContractId] AS [A], [MTITC].[MessageTypeId] AS [B] FROM [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK)" + (transportContractIds is not null && transportContractIds.Count > 0 ? " WHERE [MTITC].[TransportContractId] IN (SELECT [Id] FROM @ids)" : string.Empty), transportContractIds, maxRows, 2);

    // The service-keyed picklist steps share one JOIN on [Services] with its soft-delete predicate,
    // and project the parent transport contract alongside the resource id.
    internal IReadOnlyList<object?[]> ServiceTransportContractIdAndEndPointId(IReadOnlyCollection<int>? serviceIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [EPITC].[TransportContractId] AS [A], [EPITC].[EndPointId] AS [B]\r\nFROM [EndPointsInTransportContracts] AS [EPITC] WITH (NOLOCK)\r\nJOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON TC.[TransportContractId] = EPITC.[TransportContractId]\r\nJOIN [Services] AS [S] WITH (NOLOCK) ON S.[ServiceId] = TC.[ServiceId] AND S.[IsDeleted] = 0" + ServiceLimit(serviceIds), serviceIds, maxRows, 2);

    internal IReadOnlyList<object?[]> ServiceTransportContractIdAndMessageTypeId(IReadOnlyCollection<int>? serviceIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [MTITC].[TransportContractId] AS [A], [MTITC].[MessageTypeId] AS [B]\r\nFROM [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK)\r\nJOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON TC.[TransportContractId] = MTITC.[TransportContractId]\r\nJOIN [Services] AS [S] WITH (NOLOCK) ON S.[ServiceId] = TC.[ServiceId] AND S.[IsDeleted] = 0" + ServiceLimit(serviceIds), serviceIds, maxRows, 2);

    internal IReadOnlyList<object?[]> LogStatusAndCodeTypeAndLogAgentValueId(int maxRows)
    {
        DynamicParameters parameters = new();
        parameters.Add("@take", maxRows + 1);
        using var connection = CreateConnection();
        return connection.Query<Row>(@"SELECT TOP (@take) LSC.[LogStatus] AS [A], LSC.[LogStatusCodeType] AS [B], LS.[LogAgentValueId] AS [C]
FROM [LogStatusCodes] LSC WITH (NOLOCK)
JOIN [LogAgentSources] LS WITH (NOLOCK) ON (LS.[LogAgentSourceId]=LSC.[LogAgentSourceId])", parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).Select(r => new object?[] { r.A, r.B, r.C }).ToList();
    }

    /// <summary>
    /// The service constraint shared by the service-keyed picklist steps. It adds nothing when the service list is absent or empty, and otherwise restricts the source table by its parent transport contract's <c>ServiceId</c>.
    /// </summary>
    private static string ServiceLimit(IReadOnlyCollection<int>? serviceIds) => serviceIds is not null && serviceIds.Count > 0 ? "\nWHERE TC.[ServiceId] IN (SELECT [Id] FROM @ids)" : string.Empty;

    /// <summary>
    /// The transport-contract primary key and its parent service identifier, for services that are not deleted.
    /// </summary>
    internal IReadOnlyList<object?[]> ServiceTransportContractIdAndServiceId(IReadOnlyCollection<int>? serviceIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [TC].[TransportContractId] AS [A], [TC].[ServiceId] AS [B]\r\nFROM [TransportContracts] AS [TC] WITH (NOLOCK)\r\nJOIN [Services] AS [S] WITH (NOLOCK) ON S.[ServiceId] = TC.[ServiceId] AND S.[IsDeleted] = 0" + ServiceLimit(serviceIds), serviceIds, maxRows, 2);

    /// <summary>
    /// The <c>Services</c> primary key as <c>A</c>, for services that are not deleted, optionally restricted to the given ids.
    /// </summary>
    internal IReadOnlyList<object?[]> ServiceId(IReadOnlyCollection<int>? serviceIds, int maxRows) =>
        Numbers("SELECT TOP (@take) [TC].[ServiceId] AS [A], 0 AS [B] FROM [Services] AS [TC] WITH (NOLOCK) WHERE [TC].[IsDeleted] = 0" + (serviceIds is not null && serviceIds.Count > 0 ? " AND [TC].[ServiceId] IN (SELECT [Id] FROM @ids)" : string.Empty), serviceIds, maxRows, 1);

    internal IReadOnlyList<object?[]> LogAgentSourceIdAndLogAgentValueId(int maxRows) =>
        Numbers("SELECT TOP (@take) LGS.[LogAgentSourceId] AS [A], LGS.[LogAgentValueId] AS [B] FROM [LogAgentSources] LGS WITH (NOLOCK)", null, maxRows, 2);

    internal IReadOnlyList<object?[]> LogStatusCodeIdAndLogAgentSourceIdAndLogStatusAndCodeType(int maxRows) =>
        Numbers("SELECT TOP (@take) LSC.[LogStatusCodeId] AS [A], LSC.[LogAgentSourceId] AS [B], LSC.[LogStatus] AS [C], LSC.[LogStatusCodeType] AS [D] FROM [LogStatusCodes] LSC WITH (NOLOCK)", null, maxRows, 4);

    internal IReadOnlyList<object?[]> EndPointIdAndName(int maxRows) =>
        Named("SELECT TOP (@take) [EP].[EndPointId] AS [A], [EP].[Name] AS [Text] FROM [EndPoints] AS [EP] WITH (NOLOCK)", maxRows);

    /// <summary>
    /// <c>[Services]</c> identifier, its owning <c>SystemId</c>, and name. Restricted to services that are not deleted.
    /// </summary>
    internal IReadOnlyList<object?[]> ServiceIdAndSystemIdAndName(int maxRows)
    {
        DynamicParameters parameters = new();
        parameters.Add("@take", maxRows + 1);
        // 'Name' is aliased to Text, the value the picklist renders.
        using var connection = CreateConnection();
        return connection.Query<Row>("SELECT TOP (@take) [S].[ServiceId] AS [A], [S].[SystemId] AS [N], [S].[Name] AS [Text] FROM [Services] AS [S] WITH (NOLOCK) WHERE [S].[IsDeleted] = 0", parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).Select(r => new object?[] { r.A, r.N, r.Text }).ToList();
    }

    /// <summary>
    /// <c>[Systems]</c> identifier and name, restricted to systems that are not deleted.
    /// </summary>
    internal IReadOnlyList<object?[]> SystemIdAndName(int maxRows) =>
        Named("SELECT TOP (@take) [SY].[SystemId] AS [A], [SY].[Name] AS [Text] FROM [Systems] AS [SY] WITH (NOLOCK) WHERE [SY].[IsDeleted] = 0", maxRows);

    /// <summary>
    /// <c>[Integrations]</c> identifier and name, restricted to integrations that are not deleted.
    /// </summary>
    internal IReadOnlyList<object?[]> IntegrationIdAndName(int maxRows) =>
        Named("SELECT TOP (@take) [I].[IntegrationId] AS [A], [I].[Name] AS [Text] FROM [Integrations] AS [I] WITH (NOLOCK) WHERE [I].[IsDeleted] = 0", maxRows);

    /// <summary>
    /// <c>[ServicesInIntegrations]</c> relationship rows.
    /// </summary>
    internal IReadOnlyList<object?[]> ServiceIdAndIntegrationId(int maxRows) =>
        Numbers("SELECT TOP (@take) [SI].[ServiceId] AS [A], [SI].[IntegrationId] AS [B] FROM [ServicesInIntegrations] AS [SI] WITH (NOLOCK)", null, maxRows, 2);

    /// <summary>
    /// The distinct endpoint identifier, message type identifier, and service identifier reachable through a shared transport contract,
    /// the last defaulted to <see cref="NoService"/> when the contract is not under a service.
    /// </summary>
    internal IReadOnlyList<object?[]> EndPointIdAndMessageTypeIdAndServiceId(int maxRows) =>
        Numbers($"SELECT DISTINCT TOP (@take) [EPITC].[EndPointId] AS [A], [MTITC].[MessageTypeId] AS [B], ISNULL([TC].[ServiceId], {NoService}) AS [C]\r\nFROM [EndPointsInTransportContracts] AS [EPITC] WITH (NOLOCK)\r\nJOIN [MessageTypesInTransportContracts] AS [MTITC] WITH (NOLOCK) ON (MTITC.[TransportContractId]=EPITC.[TransportContractId])\r\nJOIN [TransportContracts] AS [TC] WITH (NOLOCK) ON (TC.[TransportContractId]=EPITC.[TransportContractId])", null, maxRows, 3);

    private IReadOnlyList<object?[]> Named(string sql, int maxRows)
    {
        DynamicParameters parameters = new();
        parameters.Add("@take", maxRows + 1);
        // 'Name' is aliased to Text, the value the picklist renders.
        using var connection = CreateConnection();
        return connection.Query<Row>(sql, parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).Select(r => new object?[] { r.A, r.Text }).ToList();
    }

    private IReadOnlyList<object?[]> Numbers(string sql, IReadOnlyCollection<int>? ids, int maxRows, int columns)
    {
        DynamicParameters parameters = new();
        parameters.Add("@take", maxRows + 1);
        if (ids is not null && ids.Count > 0)
        {
            IdArrayTableType.AddIdTableValuedParameter(parameters, ids, "ids");
        }
        using var connection = CreateConnection();
        return connection.Query<Row>(sql, parameters, commandType: CommandType.Text, commandTimeout: CommandTimeoutSeconds).Select(r => columns == 1 ? new object?[] { r.A } : columns == 2 ? new object?[] { r.A, r.B } : columns == 3 ? new object?[] { r.A, r.B, r.C } : new object?[] { r.A, r.B, r.C, r.D }).ToList();
    }

    private sealed class Row
    {
        public long A { get; set; }

        public long B { get; set; }

        public long C { get; set; }

        public long D { get; set; }

        public long? N { get; set; }

        public string? Text { get; set; }
    }

    private sealed class NameColumn
    {
        public int MaxLength { get; set; }

        public string? Collation { get; set; }
    }
}
