/*
 * Generates the T-SQL text and Dapper parameters for a paged search over related map entities. The
 * traversal step expands a frontier table across one relation edge at a time, with a depth limit
 * and a direction limit. Discovered relations and eligible nodes are then written to work tables,
 * and the eligible nodes are ranked into a page. Per-type result SELECTs follow, with counts and
 * display columns. GetQuery is the entry point: it resets per-call filter state, refreshes the
 * relation structure, and normalizes the selected types before BuildPagedSearchQuery assembles
 * everything. Filters whose MapifyFieldId matches the field named "ExactMatch" are turned into id
 * comparisons built from JSON tuples. This uses the map type in _currentFilterMapType and the
 * caches _exactMatchMapifyFieldId and _mapifyFieldNamesById.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Gallerel;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log.Helpers;

namespace Gallerel.Libraries.DAL.Helpers
{
	public partial class RepositoryRelationsHelper : FlowSearchHelper
	{
        /// <summary>
        /// Builds the candidate moves for one traversal step across a single edge. Each distinct
        /// From/To id pair from the edge's path yields two rows through CROSS APPLY: direction 1
        /// moves From to To, and direction 2 moves To to From. Each row is joined to the frontier
        /// rows that stand on its current end. A frontier row continues only while its VisibleDepth
        /// is below maxVisibleDepth. For example, with maxVisibleDepth 3 a row at depth 2 continues
        /// and a row at depth 3 does not. Unless backwards traversal is allowed, its DirectionLock
        /// must also be 0 or equal the move's direction.
        /// </summary>
        private string BuildTraversalPairsQuery(
            (MapType From, MapType To) edge,
            bool forwardNextTypeIsSelected,
            bool backwardNextTypeIsSelected,
            int maxVisibleDepth,
            bool allowBackwardsTraversal)
        {
            // The flag is written into the SQL as a literal 1 or 0. When it is 1, the "1 = 1" term
            // makes the direction check pass for every row. When it is 0, the DirectionLock
            // comparison decides.
            var allowBackwards = allowBackwardsTraversal ? 1 : 0;
            // The [FromId] and [ToId] aliases are referenced by name in the CROSS APPLY rows
            // below, so they must stay in step with them. The To side is read through
            // TargetAlias(edge.From, edge.To), the same alias BuildDiscoveredRelationInsertSql
            // uses for the target endpoint.
            var baseTraversalPathQuery = $"SELECT DISTINCT {Aliases[edge.From]}.{ColumnNames[edge.From]} AS [FromId], {TargetAlias(edge.From, edge.To)}.{ColumnNames[edge.To]} AS [ToId]";
            // A one-element path makes BuildPathQuery emit the join for this edge only. The
            // callback adds the include-deleted condition for the first edge's table.
            var singleSelectedEdgePath = BuildPathQuery(
                [edge],
                baseTraversalPathQuery,
                (firstEdge, where) => AddIncludeDeletedWhereClause(firstEdge.TableName, firstEdge.Alias, where));

            // Frontier state comes first, then the move. NextTypeIsSelected is a literal 1 or 0
            // per direction, taken from the two flags, so each row says whether the node it
            // reaches is of a selected type. DirectionValue 1 or 2 is the value later compared
            // against DirectionLock.
            return $@"SELECT
    Frontier.[LastVisibleType],
    Frontier.[LastVisibleId],
    Frontier.[VisibleDepth],
    Frontier.[DirectionLock],
    TraversalPair.[CurrentType],
    TraversalPair.[CurrentId],
    TraversalPair.[NextType],
    TraversalPair.[NextId],
    TraversalPair.[DirectionValue],
    TraversalPair.[NextTypeIsSelected]
FROM (
{IndentSql(singleSelectedEdgePath)}
) BaseTraversal
CROSS APPLY (VALUES
    ({(int)edge.From}, BaseTraversal.[FromId], {(int)edge.To}, BaseTraversal.[ToId], 1, {(forwardNextTypeIsSelected ? 1 : 0)}),
    ({(int)edge.To}, BaseTraversal.[ToId], {(int)edge.From}, BaseTraversal.[FromId], 2, {(backwardNextTypeIsSelected ? 1 : 0)})
) TraversalPair ([CurrentType], [CurrentId], [NextType], [NextId], [DirectionValue], [NextTypeIsSelected])
INNER JOIN {FrontierTableName} Frontier ON Frontier.[CurrentType] = TraversalPair.[CurrentType]
    AND Frontier.[CurrentId] = TraversalPair.[CurrentId]
WHERE Frontier.[VisibleDepth] < {maxVisibleDepth}
  AND ({allowBackwards} = 1 OR Frontier.[DirectionLock] = 0 OR Frontier.[DirectionLock] = TraversalPair.[DirectionValue])";
        }

        /// <summary>
        /// Inserts the direct relations found along the given path from `from` to `to`. A relation
        /// is kept only when both of its endpoints are already rows of the discovered-nodes table.
        /// </summary>
        private string BuildDiscoveredRelationInsertSql(
            MapType from,
            MapType to,
            List<(MapType From, MapType To)> path)
        {
            // The SELECT produced here feeds the INSERT column list below directly, so it must
            // yield Id, Type, OtherId, OtherType and RelationType in that order.
            var pathQuery = Select(from, to, RelationType.DirectRelations);
            var relationQuery = BuildPathQuery(
                path,
                pathQuery,
                (firstEdge, where) =>
                {
                    // Both endpoints are checked with EXISTS against DiscoveredNodesTableName, so
                    // relations to nodes the traversal never reached are not recorded. The
                    // include-deleted condition is applied to the first edge's table.
                    AddIncludeDeletedWhereClause(firstEdge.TableName, firstEdge.Alias, where);
                    where.Add(BuildNodeSetMembershipPredicate(from, Aliases[from], DiscoveredNodesTableName));
                    where.Add(BuildNodeSetMembershipPredicate(to, TargetAlias(from, to), DiscoveredNodesTableName));
                });

            return $@"INSERT INTO {DiscoveredRelationsTableName} ([Id], [Type], [OtherId], [OtherType], [RelationType])
{relationQuery};";
        }

        /// <summary>
        /// Returns a correlated EXISTS predicate that holds when the entity at alias.column, with
        /// the given type, is present in nodeTableName. The MapType is written as its integer value
        /// to match the stored [Type] column. Because EXISTS is used, duplicate rows in the node
        /// table do not multiply the outer rows.
        /// </summary>
        private string BuildNodeSetMembershipPredicate(MapType mapType, string alias, string nodeTableName) =>
            $@"EXISTS (
        SELECT 1
        FROM {nodeTableName} NodeMembership
        WHERE NodeMembership.[Type] = {(int)mapType}
            AND NodeMembership.[Id] = {alias}.{ColumnNames[mapType]}
)";

        /// <summary>
        /// Collapses discovered nodes to one row per (Type, Id) that keeps the smallest depth. For
        /// example, a node reached at depths 2 and 1 is stored with VisibleDepth 1. It then stores
        /// the number of eligible nodes in the total-count variable.
        /// </summary>
        private static string BuildEligibleNodeMaterializationSql(bool onlyWithRelations)
        {
            // When onlyWithRelations is set, only nodes that appear at either end of some
            // discovered relation are kept. Otherwise the empty string leaves a plain GROUP BY.
            var relationFilter = onlyWithRelations
                ? @"WHERE EXISTS (
    SELECT 1
    FROM #DiscoveredRelations Relation
    WHERE (Relation.[Type] = Discovered.[Type] AND Relation.[Id] = Discovered.[Id])
       OR (Relation.[OtherType] = Discovered.[Type] AND Relation.[OtherId] = Discovered.[Id])
)"
                : string.Empty;

            // The count is read after the INSERT in the same batch, so it reflects the relation
            // filter. COUNT_BIG returns a bigint, which keeps large counts from overflowing an
            // int.
            return $@"INSERT INTO {EligibleNodesTableName} ([Type], [Id], [VisibleDepth])
SELECT
    Discovered.[Type],
    Discovered.[Id],
    MIN(Discovered.[VisibleDepth]) AS [VisibleDepth]
FROM {DiscoveredNodesTableName} Discovered
{relationFilter}
GROUP BY Discovered.[Type], Discovered.[Id];

SET {TotalEligibleNodeCountVariableName} = ISNULL((SELECT COUNT_BIG(1) FROM {EligibleNodesTableName}), 0);";
        }

        /// <summary>
        /// Builds the page from the eligible nodes. First every candidate is copied with its
        /// display name; then the candidates are ranked and only rows whose rank falls inside the
        /// requested 1-based page are kept.
        /// </summary>
        private string BuildPagedNodeMaterializationSql(
            List<MapType> selectedTypes,
            int page,
            int numberOfItems)
        {
            // The 1L makes the multiplication long, so large page numbers do not overflow int. For
            // example, page 3 with numberOfItems 20 gives startRow (2 * 20) + 1 = 41 and endRow
            // 60. Page 0 with 20 gives rows -19 through 0, which matches no ROW_NUMBER value
            // because numbering starts at 1.
            var startRow = ((page - 1L) * numberOfItems) + 1;
            var endRow = startRow + numberOfItems - 1;
            // One candidate SELECT per selected type, combined with UNION ALL, so names from
            // different tables land in one Name column.
            var candidateSelectSql = BuildEligibleNodeUnionSql(selectedTypes);

            // Names are materialized first so that ROW_NUMBER can sort names that come from
            // different entity tables in one ordering. Ordering by VisibleDepth, Name, Id and then
            // Type gives ties a fixed order, so consecutive pages neither overlap nor skip rows.
            // The semicolon before WITH ensures the CTE begins a new statement.
            return $@"INSERT INTO {PagedNodeCandidatesTableName} ([Type], [Id], [VisibleDepth], [Name])
{candidateSelectSql};

;WITH RankedNodes AS (
    SELECT
        Candidate.[Type],
        Candidate.[Id],
        Candidate.[VisibleDepth],
        Candidate.[Name],
        ROW_NUMBER() OVER (ORDER BY Candidate.[VisibleDepth], Candidate.[Name], Candidate.[Id], Candidate.[Type]) AS [RowNumber]
    FROM {PagedNodeCandidatesTableName} Candidate
)
INSERT INTO {PagedNodesTableName} ([Type], [Id], [VisibleDepth], [Name])
SELECT
    RankedNode.[Type],
    RankedNode.[Id],
    RankedNode.[VisibleDepth],
    RankedNode.[Name]
FROM RankedNodes RankedNode
WHERE RankedNode.[RowNumber] BETWEEN {startRow} AND {endRow};";
        }

        /// <summary>
        /// Each part filters EligibleNode.[Type] to its own type, so the parts are disjoint and
        /// UNION ALL adds no duplicates. An empty selectedTypes gives an empty string.
        /// </summary>
        private string BuildEligibleNodeUnionSql(List<MapType> selectedTypes)
        {
            var candidateQueries = selectedTypes
                .Select(BuildEligibleNodeQuerySql)
                .ToList();

            return string.Join("\nUNION ALL\n", candidateQueries);
        }

        /// <summary>
        /// Returns the eligible nodes of one type with their display name. The INNER JOIN to the
        /// entity table drops eligible rows whose entity row is not found.
        /// </summary>
        private string BuildEligibleNodeQuerySql(MapType mapType)
        {
            // For MapifyField the name comes from BuildDisplayFieldJoinedNameSql: the first
            // non-null Name among the left-joined tables, taken in the order the aliases are
            // passed.
            if (mapType == MapType.MapifyField)
            {
                return $@"SELECT
    EligibleNode.[Type],
    EligibleNode.[Id],
    EligibleNode.[VisibleDepth],
    {BuildDisplayFieldJoinedNameSql("DFSF", "DFED", "DFEC", "DFR", "DFRD", "DFRDV", "DFMF")} AS [Name]
FROM {EligibleNodesTableName} EligibleNode
INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON {Aliases[mapType]}.{ColumnNames[mapType]} = EligibleNode.[Id]
LEFT JOIN [SearchFields] {"DFSF"} WITH (NOLOCK) ON {"DFSF"}.[SearchFieldId] = {Aliases[mapType]}.[SearchFieldId]
LEFT JOIN [EventDetails] {"DFED"} WITH (NOLOCK) ON {"DFED"}.[EventDetailId] = {Aliases[mapType]}.[EventDetailId]
LEFT JOIN [EventComments] {"DFEC"} WITH (NOLOCK) ON {"DFEC"}.[EventCommentId] = {Aliases[mapType]}.[EventCommentId]
LEFT JOIN [Repositories] {"DFR"} WITH (NOLOCK) ON {"DFR"}.[RepositoryId] = {Aliases[mapType]}.[RepositoryId]
LEFT JOIN [ResourceDetails] {"DFRD"} WITH (NOLOCK) ON {"DFRD"}.[ResourceDetailId] = {Aliases[mapType]}.[ResourceDetailId]
LEFT JOIN [ResourceDynamicValues] {"DFRDV"} WITH (NOLOCK) ON {"DFRDV"}.[ResourceDynamicValueId] = {Aliases[mapType]}.[ResourceDynamicValueId]
LEFT JOIN [MapifyFields] {"DFMF"} WITH (NOLOCK) ON {"DFMF"}.[MapifyFieldId] = {Aliases[mapType]}.[MapifyFieldId]
WHERE EligibleNode.[Type] = {(int)mapType}";
            }

            // Every other type takes its name expression from GetNodeNameSql, applied to the
            // type's own alias.
            return $@"SELECT
    EligibleNode.[Type],
    EligibleNode.[Id],
    EligibleNode.[VisibleDepth],
    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name]
FROM {EligibleNodesTableName} EligibleNode
INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON {Aliases[mapType]}.{ColumnNames[mapType]} = EligibleNode.[Id]
WHERE EligibleNode.[Type] = {(int)mapType}";
        }

        /// <summary>
        /// Yields the result-set SELECTs for the current page, ordered by depth and then name. When
        /// MapifyField is among the selected types, exactly one SELECT is yielded and no other type
        /// gets its own result set. Otherwise one SELECT is yielded per selected type, in
        /// selectedTypes order. This is the count GetQuery reports through numberOfSelectQueries.
        /// </summary>
        private IEnumerable<string> BuildPagedSelectionQueries(List<MapType> selectedTypes)
        {
            // Joining back to the eligible nodes keeps only paged rows that are still present
            // there as the same (Type, Id).
            var pagedNodeVisibleDepthJoinSql = $"INNER JOIN {EligibleNodesTableName} EligibleNode WITH (NOLOCK) ON EligibleNode.[Type] = PagedNode.[Type] AND EligibleNode.[Id] = PagedNode.[Id]";

            if (selectedTypes.Contains(MapType.MapifyField))
            {
                // The single integer value fills Type, NodeType, InformationType and SourceType,
                // and it is passed to every count helper.
                var displayNodeType = (int)MapType.MapifyField;
                // Uses the same column names as the per-type branch below. Fields that MapifyField
                // does not have are filled with 0 or NULL constants, and MapifyField Name and
                // Description are reused for the search-field, dynamic-value, event-detail and
                // event-comment columns.
                yield return $@"SELECT
    PagedNode.[Id],
    PagedNode.[Name],
    {displayNodeType} AS [Type],
    {GetStatisticalCountSelectSql(displayNodeType)} AS [StatisticalCount],
    {GetOperationsCountSelectSql(displayNodeType)} AS [OperationsCount],
    {GetInformationCountSelectSql(displayNodeType)} AS [InformationCount],
    {GetWarningsCountSelectSql(displayNodeType)} AS [WarningsCount],
    {GetErrorCountSelectSql(displayNodeType)} AS [ErrorCount],
    {GetCriticalCountSelectSql(displayNodeType)} AS [CriticalCount],
    {GetSuccessCountSelectSql(displayNodeType)} AS [SuccessCount],
    {GetCancelledCountSelectSql(displayNodeType)} AS [CancelledCount],
    {GetResubmittedCountSelectSql(displayNodeType)} AS [ResubmittedCount],
    {GetIgnoredCountSelectSql(displayNodeType)} AS [IgnoredCount],
    {GetAbortedCountSelectSql(displayNodeType)} AS [AbortedCount],
    {GetPausedCountSelectSql(displayNodeType)} AS [PausedCount],
    {GetInProcessCountSelectSql(displayNodeType)} AS [InProcessCount],
    {GetQueuedCountSelectSql(displayNodeType)} AS [QueuedCount],
    0 AS [ProcessedFiles],
    0 AS [StartedFiles],
    0 AS [ProcessingFilesCurrent],
    NULL AS [ProcessingTimeAverageMilliseconds],
    NULL AS [ProcessingTimeLongestTransactionMilliseconds],
    NULL AS [ProcessingTimeLongestTransactionID],
    NULL AS [ProcessingTimeLongestTransactionDate],
    NULL AS [ProcessingTimeShortestTransactionMilliseconds],
    NULL AS [ProcessingTimeShortestTransactionID],
    NULL AS [ProcessingTimeShortestTransactionDate],
    {displayNodeType} AS [NodeType],
    PagedNode.[VisibleDepth] AS [NodeVisibleDepth],
    {displayNodeType} AS [InformationType],
    MF.[Name] AS [InformationName],
    MF.[Description] AS [InformationDescription],
    {displayNodeType} AS [SourceType],
    MF.[MapifyFieldId] AS [SourceId],
    MF.[Name] AS [SourceName],
    MF.[Description] AS [SourceDescription],
    NULL AS [InformationResourceType],
    NULL AS [ConnectionStateDetectionPollingIntervalInMilliseconds],
    NULL AS [ConnectionStateDetectionDownIntervalInMilliseconds],
    NULL AS [ConnectionStateDetectionAddress],
    NULL AS [ResourceTypeHost],
    NULL AS [ResourceTypePort],
    NULL AS [ResourceTypePollingInterval],
    NULL AS [ResourceTypeTimeout],
    NULL AS [ResourceTypeRetries],
    NULL AS [ResourceTypeScheduledTimeForRestart],
    NULL AS [ResourceTypeTimezone],
    NULL AS [InformationProcessId],
    0 AS [InformationConnectedToConcurrentProcesses],
    0 AS [InformationAddStatistics],
    0 AS [InformationHasBam],
    NULL AS [InformationPrimaryBamDefinition],
    NULL AS [InformationPrimaryBamView],
    NULL AS [InformationSecondaryBamDefinition],
    NULL AS [InformationSecondaryBamView],
    NULL AS [InformationScheduledTimeForRestartEnabled],
    NULL AS [InformationEnabled],
    NULL AS [InformationIsAzureFunction],
    NULL AS [InformationIsAws],
    NULL AS [InformationHasOrchestration],
    NULL AS [InformationSendPortSignaling],
    NULL AS [InformationReceivePortSignaling],
    NULL AS [InformationTextOnlySignal],
    NULL AS [InformationIsSendingQueueEventMessages],
    NULL AS [InformationSignalMessageFormatType],
    0 AS [InformationShowErrorAsWarning],
    NULL AS [InformationChildApplicationLoadPattern],
    NULL AS [InformationApplicationState],
    NULL AS [InformationIsExecutingMaps],
    0 AS [InformationProcessUnmappedMessages],
    NULL AS [InformationStatisticsDisabledUntil],
    NULL AS [InformationConnectionState],
    NULL AS [InformationAlertsSilencedUntil],
    NULL AS [InformationLastHeardFrom],
    MF.[Name] AS [InformationSearchField],
    MF.[Description] AS [InformationSearchData],
    NULL AS [InformationSearchTimeStamp],
    MF.[Name] AS [InformationResourceDynamicValueName],
    MF.[Description] AS [InformationResourceDynamicValueValue],
    MF.[Name] AS [InformationEventDetailHeader],
    MF.[Description] AS [InformationEventDetailData],
    JSON_OBJECT('e': MF.[Name], 'a': MF.[Description]) AS [InformationEventDetailAttachments],
    MF.[Name] AS [InformationEventCommentText],
    0 AS [InformationEventCommentIsEndPoint],
    NULL AS [InformationMessageDownloaderCheckNextIntervalTime],
    NULL AS [InformationMessageDownloaderLastCheckResponse],
    NULL AS [InformationMessageDownloaderLastCheckDate],
    NULL AS [InformationMessageUploaderCheckNextIntervalTime],
    NULL AS [SourceResourceType],
    NULL AS [InformationConfiguredLogProviderType],
    NULL AS [InformationConfiguredLogProviderUri],
    NULL AS [InformationConfiguredLogProviderTransportPriority],
    NULL AS [InformationConfiguredLogProviderResilientQueueEnabled],
    NULL AS [InformationConfiguredLogProviderCapturePayload],
    NULL AS [InformationConfiguredLogProviderCaptureContext],
    NULL AS [InformationConfiguredLogProviderCaptureMetrics],
    NULL AS [InformationConfiguredLogProviderRetentionDays],
    NULL AS [InformationConfiguredLogProviderAllowDirectStoreQuery],
    NULL AS [InformationConfiguredLogProviderAllowDirectCustomMetricsQuery],
    NULL AS [InformationConfiguredLogProviderDirectQueryPageSize],
    NULL AS [InformationRuntimeLogProviderType],
    NULL AS [InformationRuntimeLogProviderUri],
    NULL AS [InformationRuntimeLogProviderTransportPriority],
    NULL AS [InformationRuntimeLogProviderResilientQueueEnabled],
    NULL AS [InformationRuntimeLogProviderCapturePayload],
    NULL AS [InformationRuntimeLogProviderCaptureContext],
    NULL AS [InformationRuntimeLogProviderCaptureMetrics],
    NULL AS [InformationRuntimeLogProviderRetentionDays],
    NULL AS [InformationRuntimeLogProviderAllowDirectStoreQuery],
    NULL AS [InformationRuntimeLogProviderAllowDirectCustomMetricsQuery],
    NULL AS [InformationRuntimeLogProviderDirectQueryPageSize],
    NULL AS [InformationRuntimeDataSources]
FROM {PagedNodesTableName} PagedNode WITH (NOLOCK)
INNER JOIN [MapifyFields] MF WITH (NOLOCK) ON MF.[MapifyFieldId] = PagedNode.[Id]
{pagedNodeVisibleDepthJoinSql}
ORDER BY PagedNode.[VisibleDepth] ASC, PagedNode.[Name] ASC";
                // Ends the sequence so that no per-type SELECTs follow the MapifyField one.
                yield break;
            }

            // The alias map is filled only when one of the six display-field types is selected;
            // otherwise it is empty. The switch that builds displayFieldJoinSql reads it only for
            // those same six types, so every key it looks up is present.
            var displayFieldAliases = selectedTypes.Contains(MapType.SearchField) || selectedTypes.Contains(MapType.EventDetail) || selectedTypes.Contains(MapType.EventComment) || selectedTypes.Contains(MapType.Repository) || selectedTypes.Contains(MapType.ResourceDetail) || selectedTypes.Contains(MapType.ResourceDynamicValue)
                ? new Dictionary<MapType, string>
                {
                    [MapType.SearchField] = "DSF",
                    [MapType.EventDetail] = "DED",
                    [MapType.EventComment] = "DEC",
                    [MapType.Repository] = "DR",
                    [MapType.ResourceDetail] = "DRD",
                    [MapType.ResourceDynamicValue] = "DRDV"
                }
                : [];

            // Each column value below is a SQL fragment chosen by nodeType. Types without the
            // field get the literal "NULL", "''" or "0", so every SELECT keeps the same column
            // names.
            foreach (var nodeType in selectedTypes)
            {
                var alias = Aliases[nodeType];
                var primaryAlias = DisplayAliasFor("I", nodeType);
                var secondaryAlias = DisplayAliasFor("S", nodeType);
                var sourceAlias = DisplayAliasFor("O", nodeType);
                var resourceAlias = DisplayAliasFor("RES", nodeType);
                var repositoryAlias = DisplayAliasFor("R", nodeType);
                var resourceDetailAlias = DisplayAliasFor("RD", nodeType);
                // For types without a dedicated name column, the entity id is cast to nvarchar(50)
                // and shown as the name.
                var informationName = nodeType switch
                {
                    MapType.SearchField => $"{primaryAlias}.[Name]",
                    MapType.EventDetail => $"{primaryAlias}.[Header]",
                    MapType.EventComment => $"{primaryAlias}.[Text]",
                    MapType.Repository => $"{primaryAlias}.[Name]",
                    MapType.ResourceDetail => $"{primaryAlias}.[Name]",
                    MapType.ResourceDynamicValue => $"{primaryAlias}.[Name]",
                    _ => $"CAST({alias}.[{ColumnNames[nodeType]}] AS nvarchar(50))"
                };
                // The description, search, dynamic-value, event-detail and event-comment columns
                // that follow each read a real column only for the types listed in their switch or
                // condition. For every other type they return an empty string, NULL, or 0 for
                // IsEndPoint.
                var informationDescription = nodeType switch
                {
                    MapType.EventDetail => $"{primaryAlias}.[Detail]",
                    MapType.ResourceDetail => $"{primaryAlias}.[Uri]",
                    _ => "''"
                };
                var informationSearchField = nodeType switch
                {
                    MapType.SearchField => $"{primaryAlias}.[Name]",
                    MapType.ResourceDetail => $"{primaryAlias}.[Name]",
                    _ => "''"
                };
                var informationSearchData = nodeType switch
                {
                    MapType.SearchField => $"{primaryAlias}.[Value]",
                    MapType.ResourceDetail => $"{primaryAlias}.[Uri]",
                    _ => "''"
                };
                var informationSearchTimeStamp = nodeType switch
                {
                    MapType.SearchField => $"{primaryAlias}.[Date]",
                    MapType.ResourceDetail => $"{primaryAlias}.[CacheUpdated]",
                    _ => "NULL"
                };
                var informationResourceDynamicValueName = nodeType == MapType.ResourceDynamicValue
                    ? $"{primaryAlias}.[Name]"
                    : "''";
                var informationResourceDynamicValueValue = nodeType switch
                {
                    MapType.ResourceDynamicValue => $"{primaryAlias}.[Value]",
                    _ => "''"
                };
                var informationEventDetailHeader = nodeType == MapType.EventDetail
                    ? $"{primaryAlias}.[Header]"
                    : "''";
                var informationEventDetailData = nodeType == MapType.EventDetail
                    ? $"{primaryAlias}.[Detail]"
                    : "''";
                var informationEventDetailAttachments = nodeType == MapType.EventDetail
                    ? $"{primaryAlias}.[Attachments]"
                    : "''";
                var informationEventCommentText = nodeType switch
                {
                    MapType.EventComment => $"{primaryAlias}.[Text]",
                    _ => "''"
                };
                var informationEventCommentIsEndPoint = nodeType switch
                {
                    MapType.EventComment => $"{primaryAlias}.[IsEndPoint]",
                    _ => "0"
                };
                // Resource reads the BAM columns spelled [PrimaryBAMDefinition] and so on, while
                // every other type reads the [PrimaryBamDefinition]-style names; the four
                // expressions follow the same rule.
                var primaryBamDefinition = nodeType == MapType.Resource
                    ? $"{primaryAlias}.[PrimaryBAMDefinition]"
                    : $"{primaryAlias}.[PrimaryBamDefinition]";
                var primaryBamView = nodeType == MapType.Resource
                    ? $"{primaryAlias}.[PrimaryBAMView]"
                    : $"{primaryAlias}.[PrimaryBamView]";
                var secondaryBamDefinition = nodeType == MapType.Resource
                    ? $"{primaryAlias}.[SecondaryBAMDefinition]"
                    : $"{primaryAlias}.[SecondaryBamDefinition]";
                var secondaryBamView = nodeType == MapType.Resource
                    ? $"{primaryAlias}.[SecondaryBAMView]"
                    : $"{primaryAlias}.[SecondaryBamView]";
                // The same source-type expression fills both InformationType and SourceType in the
                // SELECT below.
                var informationSourceType = GetDisplaySourceTypeSql(nodeType);
                var informationSourceId = GetDisplaySourceIdSql(nodeType);
                var informationSourceName = GetDisplaySourceNameSql(nodeType);
                var informationSourceDescription = GetDisplaySourceDescriptionSql(nodeType);
                // This value also acts as a switch. It is the literal "NULL" for every type except
                // Resource, ResourceDetail and ResourceDynamicValue. The string comparisons with
                // "NULL" below use it to decide whether the resource-type property columns and the
                // extra frontier join are emitted, so the literal must stay exactly "NULL".
                var informationResourceType = nodeType switch
                {
                    MapType.Resource => $"CAST(JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.Type') as [int])",
                    MapType.ResourceDetail => $"CAST(JSON_VALUE({resourceDetailAlias}.[Properties], '$.Operation.Type') as [int])",
                    MapType.ResourceDynamicValue => $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.Operation.Type') as [int])",
                    _ => "NULL"
                };
                // The connection-state columns read different sources per type. For example, the
                // polling interval comes from the Resource's PollingInterval or from the
                // ResourceDetail's CacheInterval.
                var connectionStateDetectionPollingInterval = nodeType switch
                {
                    MapType.Resource => $"{primaryAlias}.[PollingInterval]",
                    MapType.ResourceDetail => $"{resourceDetailAlias}.[CacheInterval]",
                    _ => "NULL"
                };
                var connectionStateDetectionDownInterval = nodeType switch
                {
                    MapType.Resource => $"{secondaryAlias}.[Interval]",
                    MapType.ResourceDetail => $"{resourceDetailAlias}.[DownInterval]",
                    MapType.ResourceDynamicValue => $"{repositoryAlias}.[CacheInterval]",
                    _ => "NULL"
                };
                var connectionStateDetectionAddress = nodeType switch
                {
                    MapType.Resource => $"{primaryAlias}.[ConnectionStateDetectionProperties]",
                    MapType.ResourceDetail => $"{resourceDetailAlias}.[Uri]",
                    MapType.ResourceDynamicValue => $"{repositoryAlias}.[Uri]",
                    _ => "NULL"
                };
                // For example, a SearchField node has informationResourceType "NULL", so this and
                // the six resource-type property columns after it are all "NULL". For the three
                // resource types they are read from JSON_VALUE over [Properties].
                var resourceTypeHost = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.HostName') as [nvarchar](max))";
                var resourceTypePort = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.Port') as [nvarchar](max))";
                var resourceTypePollingInterval = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.PollingInterval') as [nvarchar](max))";
                var resourceTypeTimeout = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.Timeout') as [nvarchar](max))";
                var resourceTypeRetries = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.Retries') as [int])";
                var resourceTypeScheduledTimeForRestart = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.ScheduledTimeForRestart') as [nvarchar](max))";
                var resourceTypeTimezone = informationResourceType == "NULL"
                    ? "NULL"
                    : $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.Timezone') as [nvarchar](max))";
                // The process id and the flags that follow come from the Resource's JSON for
                // Resource nodes and from same-named columns for other types. Where ISNULL(..., 0)
                // is used, a missing value becomes bit 0.
                var informationProcessId = nodeType == MapType.Resource
                    ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.ProcessId') as [nvarchar](max))"
                    : "NULL";
                var informationConnectedToConcurrentProcesses = nodeType == MapType.Resource
                    ? $"CAST(ISNULL(JSON_VALUE({primaryAlias}.[Properties], '$.ConnectedToConcurrentProcesses'), 0) as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[ConnectedToConcurrentProcesses], 0) as [bit])";
                var informationAddStatistics = nodeType == MapType.Resource
                    ? $"CAST(ISNULL(JSON_VALUE({primaryAlias}.[Properties], '$.AddStatistics'), 0) as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[AddStatistics], 0) as [bit])";
                var informationHasBam = nodeType == MapType.Resource
                    ? $"CAST(ISNULL(JSON_VALUE({primaryAlias}.[Properties], '$.HasBAM'), 0) as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[HasBam], 0) as [bit])";
                var informationScheduledTimeForRestartEnabled = nodeType == MapType.Resource
                    ? $"CAST(ISNULL(JSON_VALUE({primaryAlias}.[Properties], '$.ScheduledTimeForRestartEnabled'), 0) as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[ScheduledTimeForRestartEnabled], 0) as [bit])";
                // For Resource, these values come from [ResourceTypeProperties] through JSON_VALUE
                // without a cast, except where a cast is written. Other types read a column and
                // cast it to bit, with 0 for NULL.
                var informationEnabled = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.Enabled')"
                    : $"CAST(ISNULL({primaryAlias}.[Enabled], 0) as [bit])";
                var informationIsAzureFunction = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.IsAzureFunction')"
                    : $"CAST(ISNULL({primaryAlias}.[IsAzureFunction], 0) as [bit])";
                var informationIsAws = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.IsAWS')"
                    : $"CAST(ISNULL({primaryAlias}.[IsAws], 0) as [bit])";
                var informationHasOrchestration = nodeType == MapType.Resource
                    ? $"CAST(JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.HasOrchestration') as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[HasOrchestration], 0) as [bit])";
                var informationSendPortSignaling = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.SendPortSignaling')"
                    : $"CAST(ISNULL({primaryAlias}.[SendPortSignaling], 0) as [bit])";
                var informationReceivePortSignaling = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.ReceivePortSignaling')"
                    : $"CAST(ISNULL({primaryAlias}.[ReceivePortSignaling], 0) as [bit])";
                var informationTextOnlySignal = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.TextOnlySignal')"
                    : $"CAST(ISNULL({primaryAlias}.[TextOnlySignal], 0) as [bit])";
                var informationIsSendingQueueEventMessages = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.IsSendingQueueEventMessages')"
                    : $"CAST(ISNULL({primaryAlias}.[IsSendingQueueEventMessages], 0) as [bit])";
                // The format type and the load pattern are cast to int only for non-Resource
                // types; Resource returns the JSON_VALUE text as it is.
                var informationSignalMessageFormatType = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.SignalMessageFormatType')"
                    : $"CAST({primaryAlias}.[SignalMessageFormatType] as [int])";
                var informationShowErrorAsWarning = nodeType == MapType.Resource
                    ? $"CAST(ISNULL(JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.ShowErrorAsWarning'), 0) as [bit])"
                    : $"CAST(ISNULL({primaryAlias}.[ShowErrorAsWarning], 0) as [bit])";
                var informationChildApplicationLoadPattern = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.ChildApplicationLoadPattern')"
                    : $"CAST({primaryAlias}.[ChildApplicationLoadPattern] as [int])";
                // Application state exists only for Resource; other types get NULL.
                var informationApplicationState = nodeType == MapType.Resource
                    ? $"CAST({primaryAlias}.[ApplicationState] as [int])"
                    : "NULL";
                // For non-Resource types, the map-execution, unmapped-message and
                // statistics-disabled values are read through the repository alias instead of the
                // primary alias.
                var informationIsExecutingMaps = nodeType == MapType.Resource
                    ? $"CAST(ISNULL({primaryAlias}.[IsExecutingMaps], 0) as [bit])"
                    : $"CAST(ISNULL({repositoryAlias}.[IsExecutingMaps], 0) as [bit])";
                var informationProcessUnmappedMessages = nodeType == MapType.Resource
                    ? $"JSON_VALUE({primaryAlias}.[ResourceTypeProperties], '$.ProcessUnmappedMessages')"
                    : $"CAST(ISNULL({repositoryAlias}.[ProcessUnmappedMessages], 0) as [bit])";
                // DataSources is returned as nvarchar(max) only for Repository nodes and fills the
                // InformationRuntimeDataSources column.
                var informationRepositoryDataSources = nodeType == MapType.Repository
                    ? $"CAST({primaryAlias}.[DataSources] as [nvarchar](max))"
                    : "NULL";
                var informationStatisticsDisabledUntil = nodeType == MapType.Resource
                    ? $"CAST({primaryAlias}.[StatisticsDisabledUntil] as [datetime2])"
                    : $"CAST({repositoryAlias}.[StatisticsDisabledUntil] as [datetime2])";
                // Connection state and alert silencing read Resource or ResourceDetail columns.
                // LastHeardFrom is read only for Resource; ResourceDetail and every other type get
                // NULL.
                var informationConnectionState = nodeType switch
                {
                    MapType.Resource => $"CAST({primaryAlias}.[ConnectionState] as [int])",
                    MapType.ResourceDetail => $"CAST({resourceDetailAlias}.[State] as [int])",
                    _ => "NULL"
                };
                var informationAlertsSilencedUntil = nodeType switch
                {
                    MapType.Resource => $"CAST({primaryAlias}.[AlertsSilencedUntil] as [datetime2])",
                    MapType.ResourceDetail => $"CAST({resourceDetailAlias}.[AlertsSilencedUntil] as [datetime2])",
                    _ => "NULL"
                };
                var informationLastHeardFrom = nodeType switch
                {
                    MapType.Resource => $"CAST({primaryAlias}.[LastHeardFrom] as [datetime2])",
                    MapType.ResourceDetail => "NULL",
                    _ => "NULL"
                };
                var nodeVisibleDepthJoinSql = $"INNER JOIN {EligibleNodesTableName} EligibleNode WITH (NOLOCK) ON EligibleNode.[Type] = PagedNode.[Type] AND EligibleNode.[Id] = PagedNode.[Id]";
                // Inner join to the type's own table by id; paged rows with no matching entity row
                // are dropped from this result set.
                var nodeTypeJoinSql = $"INNER JOIN {TableNames[nodeType]} {alias} WITH (NOLOCK) ON {alias}.{ColumnNames[nodeType]} = PagedNode.[Id]";
                // Emitted only when informationResourceType is not "NULL". It left-joins the
                // frontier row whose last visible node is the Resource referenced by this entity's
                // [ResourceId].
                var informationResourceTypeJoinSql = informationResourceType == "NULL" ? string.Empty : $"LEFT JOIN {FrontierTableName} {resourceAlias} WITH (NOLOCK) ON {resourceAlias}.[LastVisibleType] = {(int)MapType.Resource} AND {resourceAlias}.[LastVisibleId] = {alias}.[ResourceId]";
                // Left-joins the display-field table for the six types that have one, using the
                // aliases from displayFieldAliases. Every other type gets no join.
                var displayFieldJoinSql = nodeType switch
                {
                    MapType.SearchField => $"LEFT JOIN {TableNames[MapType.SearchField]} {displayFieldAliases[MapType.SearchField]} WITH (NOLOCK) ON {displayFieldAliases[MapType.SearchField]}.[SearchFieldId] = {alias}.[SearchFieldId]",
                    MapType.EventDetail => $"LEFT JOIN {TableNames[MapType.EventDetail]} {displayFieldAliases[MapType.EventDetail]} WITH (NOLOCK) ON {displayFieldAliases[MapType.EventDetail]}.[EventDetailId] = {alias}.[EventDetailId]",
                    MapType.EventComment => $"LEFT JOIN {TableNames[MapType.EventComment]} {displayFieldAliases[MapType.EventComment]} WITH (NOLOCK) ON {displayFieldAliases[MapType.EventComment]}.[EventCommentId] = {alias}.[EventCommentId]",
                    MapType.Repository => $"LEFT JOIN {TableNames[MapType.Repository]} {displayFieldAliases[MapType.Repository]} WITH (NOLOCK) ON {displayFieldAliases[MapType.Repository]}.[RepositoryId] = {alias}.[RepositoryId]",
                    MapType.ResourceDetail => $"LEFT JOIN {TableNames[MapType.ResourceDetail]} {displayFieldAliases[MapType.ResourceDetail]} WITH (NOLOCK) ON {displayFieldAliases[MapType.ResourceDetail]}.[ResourceDetailId] = {alias}.[ResourceDetailId]",
                    MapType.ResourceDynamicValue => $"LEFT JOIN {TableNames[MapType.ResourceDynamicValue]} {displayFieldAliases[MapType.ResourceDynamicValue]} WITH (NOLOCK) ON {displayFieldAliases[MapType.ResourceDynamicValue]}.[ResourceDynamicValueId] = {alias}.[ResourceDynamicValueId]",
                    _ => string.Empty
                };

                // Frontier columns under sourceAlias are left-joined on the node's own type and
                // id, so SourceResourceType is NULL for nodes with no frontier row. The ORDER BY
                // matches the paging order of depth and then name.
                yield return $@"SELECT
    PagedNode.[Id],
    PagedNode.[Name],
    {(int)nodeType} AS [Type],
    {GetStatisticalCountSelectSql((int)nodeType)} AS [StatisticalCount],
    {GetOperationsCountSelectSql((int)nodeType)} AS [OperationsCount],
    {GetInformationCountSelectSql((int)nodeType)} AS [InformationCount],
    {GetWarningsCountSelectSql((int)nodeType)} AS [WarningsCount],
    {GetErrorCountSelectSql((int)nodeType)} AS [ErrorCount],
    {GetCriticalCountSelectSql((int)nodeType)} AS [CriticalCount],
    {GetSuccessCountSelectSql((int)nodeType)} AS [SuccessCount],
    {GetCancelledCountSelectSql((int)nodeType)} AS [CancelledCount],
    {GetResubmittedCountSelectSql((int)nodeType)} AS [ResubmittedCount],
    {GetIgnoredCountSelectSql((int)nodeType)} AS [IgnoredCount],
    {GetAbortedCountSelectSql((int)nodeType)} AS [AbortedCount],
    {GetPausedCountSelectSql((int)nodeType)} AS [PausedCount],
    {GetInProcessCountSelectSql((int)nodeType)} AS [InProcessCount],
    {GetQueuedCountSelectSql((int)nodeType)} AS [QueuedCount],
    CAST(ISNULL({alias}.[ProcessedFiles], 0) AS bigint) AS [ProcessedFiles],
    CAST(ISNULL({alias}.[StartedFiles], 0) AS bigint) AS [StartedFiles],
    CAST(ISNULL({alias}.[ProcessingFilesCurrent], 0) AS int) AS [ProcessingFilesCurrent],
    CAST({alias}.[ProcessingTimeAverageMilliseconds] AS bigint) AS [ProcessingTimeAverageMilliseconds],
    CAST({alias}.[ProcessingTimeLongestTransactionMilliseconds] AS bigint) AS [ProcessingTimeLongestTransactionMilliseconds],
    CAST({alias}.[ProcessingTimeLongestTransactionID] AS uniqueidentifier) AS [ProcessingTimeLongestTransactionID],
    CAST({alias}.[ProcessingTimeLongestTransactionDate] AS datetime2) AS [ProcessingTimeLongestTransactionDate],
    CAST({alias}.[ProcessingTimeShorttestTransactionMilliseconds] AS bigint) AS [ProcessingTimeShortestTransactionMilliseconds],
    CAST({alias}.[ProcessingTimeShorttestTransactionID] AS uniqueidentifier) AS [ProcessingTimeShortestTransactionID],
    CAST({alias}.[ProcessingTimeShorttestTransactionDate] AS datetime2) AS [ProcessingTimeShortestTransactionDate],
    {(int)nodeType} AS [NodeType],
    PagedNode.[VisibleDepth] AS [NodeVisibleDepth],
    {informationSourceType} AS [InformationType],
    {informationName} AS [InformationName],
    {informationDescription} AS [InformationDescription],
    {informationSourceType} AS [SourceType],
    {informationSourceId} AS [SourceId],
    {informationSourceName} AS [SourceName],
    {informationSourceDescription} AS [SourceDescription],
    {informationResourceType} AS [InformationResourceType],
    {connectionStateDetectionPollingInterval} AS [ConnectionStateDetectionPollingIntervalInMilliseconds],
    {connectionStateDetectionDownInterval} AS [ConnectionStateDetectionDownIntervalInMilliseconds],
    {connectionStateDetectionAddress} AS [ConnectionStateDetectionAddress],
    {resourceTypeHost} AS [ResourceTypeHost],
    {resourceTypePort} AS [ResourceTypePort],
    {resourceTypePollingInterval} AS [ResourceTypePollingInterval],
    {resourceTypeTimeout} AS [ResourceTypeTimeout],
    {resourceTypeRetries} AS [ResourceTypeRetries],
    {resourceTypeScheduledTimeForRestart} AS [ResourceTypeScheduledTimeForRestart],
    {resourceTypeTimezone} AS [ResourceTypeTimezone],
    {informationProcessId} AS [InformationProcessId],
    {informationConnectedToConcurrentProcesses} AS [InformationConnectedToConcurrentProcesses],
    {informationAddStatistics} AS [InformationAddStatistics],
    {informationHasBam} AS [InformationHasBam],
    {primaryBamDefinition} AS [InformationPrimaryBamDefinition],
    {primaryBamView} AS [InformationPrimaryBamView],
    {secondaryBamDefinition} AS [InformationSecondaryBamDefinition],
    {secondaryBamView} AS [InformationSecondaryBamView],
    {informationScheduledTimeForRestartEnabled} AS [InformationScheduledTimeForRestartEnabled],
    {informationEnabled} AS [InformationEnabled],
    {informationIsAzureFunction} AS [InformationIsAzureFunction],
    {informationIsAws} AS [InformationIsAws],
    {informationHasOrchestration} AS [InformationHasOrchestration],
    {informationSendPortSignaling} AS [InformationSendPortSignaling],
    {informationReceivePortSignaling} AS [InformationReceivePortSignaling],
    {informationTextOnlySignal} AS [InformationTextOnlySignal],
    {informationIsSendingQueueEventMessages} AS [InformationIsSendingQueueEventMessages],
    {informationSignalMessageFormatType} AS [InformationSignalMessageFormatType],
    {informationShowErrorAsWarning} AS [InformationShowErrorAsWarning],
    {informationChildApplicationLoadPattern} AS [InformationChildApplicationLoadPattern],
    {informationApplicationState} AS [InformationApplicationState],
    {informationIsExecutingMaps} AS [InformationIsExecutingMaps],
    {informationProcessUnmappedMessages} AS [InformationProcessUnmappedMessages],
    {informationStatisticsDisabledUntil} AS [InformationStatisticsDisabledUntil],
    {informationConnectionState} AS [InformationConnectionState],
    {informationAlertsSilencedUntil} AS [InformationAlertsSilencedUntil],
    {informationLastHeardFrom} AS [InformationLastHeardFrom],
    {informationSearchField} AS [InformationSearchField],
    {informationSearchData} AS [InformationSearchData],
    {informationSearchTimeStamp} AS [InformationSearchTimeStamp],
    {informationResourceDynamicValueName} AS [InformationResourceDynamicValueName],
    {informationResourceDynamicValueValue} AS [InformationResourceDynamicValueValue],
    {informationEventDetailHeader} AS [InformationEventDetailHeader],
    {informationEventDetailData} AS [InformationEventDetailData],
    {informationEventDetailAttachments} AS [InformationEventDetailAttachments],
    {informationEventCommentText} AS [InformationEventCommentText],
    {informationEventCommentIsEndPoint} AS [InformationEventCommentIsEndPoint],
    {(nodeType == MapType.Repository ? $"CAST({primaryAlias}.[MessageDownloaderCheckNextIntervalTime] as [int])" : "NULL")} AS [InformationMessageDownloaderCheckNextIntervalTime],
    {(nodeType == MapType.Repository ? $"CAST({primaryAlias}.[MessageDownloaderLastCheckResponse] as [int])" : "NULL")} AS [InformationMessageDownloaderLastCheckResponse],
    {(nodeType == MapType.Repository ? $"CAST({primaryAlias}.[MessageDownloaderLastCheckDate] as [datetime2])" : "NULL")} AS [InformationMessageDownloaderLastCheckDate],
    {(nodeType == MapType.ResourceDynamicValue ? $"CAST({primaryAlias}.[MessageUploaderCheckNextIntervalTime] as [int])" : "NULL")} AS [InformationMessageUploaderCheckNextIntervalTime],
    {sourceAlias}.[ResourceType] AS [SourceResourceType],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderType') as [nvarchar](50))" : "NULL")} AS [InformationConfiguredLogProviderType],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.Uri') as [nvarchar](max))" : "NULL")} AS [InformationConfiguredLogProviderUri],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.TransportPriority') as [nvarchar](50))" : "NULL")} AS [InformationConfiguredLogProviderTransportPriority],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.ResilientQueueEnabled') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderResilientQueueEnabled],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.CapturePayload') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderCapturePayload],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.CaptureContext') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderCaptureContext],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.CaptureMetrics') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderCaptureMetrics],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.RetentionDays') as [int])" : "NULL")} AS [InformationConfiguredLogProviderRetentionDays],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.AllowDirectStoreQuery') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderAllowDirectStoreQuery],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.AllowDirectCustomMetricsQuery') as [bit])" : "NULL")} AS [InformationConfiguredLogProviderAllowDirectCustomMetricsQuery],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[Properties], '$.LogProvider.ProviderSettings.DirectQueryPageSize') as [int])" : "NULL")} AS [InformationConfiguredLogProviderDirectQueryPageSize],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.ProviderType') as [nvarchar](50))" : "NULL")} AS [InformationRuntimeLogProviderType],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.ConnectionString') as [nvarchar](max))" : "NULL")} AS [InformationRuntimeLogProviderUri],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.TransportPriority') as [nvarchar](50))" : "NULL")} AS [InformationRuntimeLogProviderTransportPriority],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.ResilientQueueEnabled') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderResilientQueueEnabled],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.CapturePayload') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderCapturePayload],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.CaptureContext') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderCaptureContext],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.CaptureMetrics') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderCaptureMetrics],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.RetentionDays') as [int])" : "NULL")} AS [InformationRuntimeLogProviderRetentionDays],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.AllowDirectStoreQuery') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderAllowDirectStoreQuery],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.AllowDirectCustomMetricsQuery') as [bit])" : "NULL")} AS [InformationRuntimeLogProviderAllowDirectCustomMetricsQuery],
    {(nodeType == MapType.Repository ? $"CAST(JSON_VALUE({primaryAlias}.[DataSources], '$.LogProvider.DirectQueryPageSize') as [int])" : "NULL")} AS [InformationRuntimeLogProviderDirectQueryPageSize],
    {informationRepositoryDataSources} AS [InformationRuntimeDataSources]
FROM {PagedNodesTableName} PagedNode WITH (NOLOCK)
{nodeTypeJoinSql}
{nodeVisibleDepthJoinSql}
LEFT JOIN {FrontierTableName} {sourceAlias} WITH (NOLOCK) ON {sourceAlias}.[LastVisibleType] = PagedNode.[Type] AND {sourceAlias}.[LastVisibleId] = PagedNode.[Id]
{displayFieldJoinSql}
{informationResourceTypeJoinSql}
ORDER BY PagedNode.[VisibleDepth] ASC, PagedNode.[Name] ASC";
            }
        }

        /// <summary>
        /// Returns the first non-null Name across the seven aliases, in the order they are passed.
        /// Moving an argument changes which table's name wins when more than one join matches.
        /// </summary>
        private static string BuildDisplayFieldJoinedNameSql(
            string searchFieldAlias,
            string eventDetailAlias,
            string eventCommentAlias,
            string repositoryAlias,
            string resourceDetailAlias,
            string resourceDynamicValueAlias,
            string mapifyFieldAlias) =>
            $@"COALESCE(
    {searchFieldAlias}.[Name],
    {eventDetailAlias}.[Name],
    {eventCommentAlias}.[Name],
    {repositoryAlias}.[Name],
    {resourceDetailAlias}.[Name],
    {resourceDynamicValueAlias}.[Name],
    {mapifyFieldAlias}.[Name]
)";

        /// <summary>
        /// Reads the variable that BuildEligibleNodeMaterializationSql sets. T-SQL variables last
        /// only for their batch, so this must run in the same batch, after that statement.
        /// </summary>
        private static string BuildTotalCountQuerySql() =>
            $@"SELECT {TotalEligibleNodeCountVariableName} AS [TotalNumberOfItemsAvailable];";

        /// <summary>
        /// Returns the discovered relations that touch at least one eligible node at either end.
        /// DISTINCT collapses relations inserted more than once through different paths, and the
        /// ORDER BY gives a stable order across calls.
        /// </summary>
        private static string BuildPagedRelationQuerySql() =>
            $@"SELECT DISTINCT
    Relation.[Id],
    Relation.[Type],
    Relation.[OtherId],
    Relation.[OtherType],
    Relation.[RelationType]
FROM {DiscoveredRelationsTableName} Relation
WHERE EXISTS (
    SELECT 1 FROM {EligibleNodesTableName} EN
    WHERE EN.[Type] = Relation.[Type] AND EN.[Id] = Relation.[Id]
)
   OR EXISTS (
    SELECT 1 FROM {EligibleNodesTableName} EN
    WHERE EN.[Type] = Relation.[OtherType] AND EN.[Id] = Relation.[OtherId]
)
ORDER BY Relation.[Type], Relation.[Id], Relation.[OtherType], Relation.[OtherId];";

        /// <summary>
        /// Entry point. It validates the input, prepares instance state and returns the full SQL
        /// text. numberOfSelectQueries tells how many per-node result sets the SQL produces.
        /// </summary>
        public string GetQuery(ISearchMapRelationsParameters parameters, out int numberOfSelectQueries)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Stored before RefreshRelationStructure and before any SQL is built, so everything
            // built for this call sees this call's include-deleted choice.
            _includeDeleted = parameters.IncludeDeleted;
            RefreshRelationStructure();

            // Filters and orders the requested types; see GetSelectedTypes.
            var selectedTypes = GetSelectedTypes(parameters.SelectedMapTypes);

            // The list can be empty even when types were requested. For example, a list with only
            // NotProcessable, or only Resource when UseContracts is false, ends up here and
            // throws.
            if (selectedTypes.Count == 0)
            {
                throw new ArgumentException("At least one MapType must be selected", nameof(parameters));
            }

            // These collections live on the instance, so they are cleared here; otherwise a second
            // call on the same helper would carry over the previous call's filters and parameters.
            _filterParameters.Clear();
            _selectionFilterClauses.Clear();
            var filterGroups = parameters.FilterGroups;
            var hasFilterGroups = filterGroups != null && filterGroups.Count > 0;

            if (hasFilterGroups)
            {
                EnsureSupportedFilterTypes(filterGroups);
            }

            // Must agree with BuildPagedSelectionQueries. For example, SearchField and Repository
            // give 2, while any selection that includes MapifyField gives 1.
            numberOfSelectQueries = selectedTypes.Contains(MapType.MapifyField) ? 1 : selectedTypes.Count;
            // A null SelectedRelations is treated as an empty list.
            var selectedRelations = parameters.SelectedRelations ?? [];
            return BuildPagedSearchQuery(parameters, selectedTypes, selectedRelations, filterGroups, hasFilterGroups);
        }

        /// <summary>
        /// Takes over ExactMatch filters on MapifyField and builds an id comparison for them
        /// through BuildExactMatchSql. Every other filter goes to the base implementation. A null
        /// filter throws.
        /// </summary>
        protected internal override string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (filter.FilterType == FilterType.MapifyField && IsExactMatchFilter(filter))
            {
                return BuildExactMatchSql(filter, parameters);
            }

            return base.CreateSQLFromFilter(filter, logDatabase, parameters);
        }

        public DynamicParameters VariableDeclaration(ISearchMapRelationsParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var dynamicParameters = new DynamicParameters();
            var filterParameters = GetFilterParameters(parameters.SelectedMapTypes, parameters.FilterGroups);

            for (var i = 0; i < filterParameters.Count; i++)
            {
                // Numbering starts at 1, so the first value is @value1.
                dynamicParameters.Add($"@value{i + 1}", filterParameters[i]);
            }

            // @includeDeleted is always added, whether or not any filters exist.
            dynamicParameters.Add("@includeDeleted", parameters.IncludeDeleted);

            return dynamicParameters;
        }

        /// <summary>
        /// For each selected origin type, searches depth-first through RelationStructure edges that
        /// appear in selectedRelations. The search passes through unselected types and stops at the
        /// first selected type it reaches, recording origin, target and path. For example, with A
        /// selected, B unselected and C selected, and edges A→B and B→C, it records (A, C, [A→B,
        /// B→C]).
        /// </summary>
        private List<(MapType Origin, MapType FilteredTarget, List<(MapType From, MapType To)> Path)> FindFilteredOnlyEffectiveRelations(
            List<MapType> selectedMapTypes,
            List<(MapType From, MapType To)> selectedRelations)
        {
            var filteredOnly = new List<(MapType Origin, MapType FilteredTarget, List<(MapType From, MapType To)> Path)>();
            var selectedTypeSet = new HashSet<MapType>(selectedMapTypes);

            void FindTargets(MapType origin, MapType current, List<(MapType From, MapType To)> currentPath, HashSet<MapType> visited)
            {
                // Every edge is scanned on each call and filtered by its From side, so a type is
                // tried in the order its edges appear in RelationStructure.
                foreach (var (from, to) in RelationStructure)
                {
                    if (from == current && selectedRelations.Contains((from, to)))
                    {
                        // Self-edges never enter visited and are never followed; they are only
                        // recorded directly.
                        if (from == to)
                        {
                            AddDirectSelfEdge(origin, current, to);
                        }
                        else if (visited.Add(to))
                        {
                            // The path is copied so that sibling branches do not append to the
                            // same list.
                            var newPath = new List<(MapType, MapType)>(currentPath) { (from, to) };

                            if (selectedTypeSet.Contains(to))
                            {
                                // A selected type ends this branch. Types reachable only through
                                // another selected type are not searched from here.
                                filteredOnly.Add((origin, to, newPath)); // stop here
                            }
                            else
                            {
                                FindTargets(origin, to, newPath, visited);
                            }
                        }
                    }
                }
            }

            // Records a self-edge only when the search is still at the origin and the type is
            // selected, giving a one-edge path (type, type).
            void AddDirectSelfEdge(MapType origin, MapType current, MapType type)
            {
                if (current == origin && selectedTypeSet.Contains(type))
                {
                    filteredOnly.Add((origin, type, [(type, type)]));
                }
            }

            foreach (var origin in selectedMapTypes)
            {
                // The origin is marked visited up front, so a cycle back to it is not followed
                // again.
                var visited = new HashSet<MapType> { origin };
                FindTargets(origin, origin, [], visited);
            }

            return filteredOnly;
        }

        /// <summary>
        /// Normalizes the requested types. A null or empty input gives an empty list,
        /// NotProcessable is skipped, and an undefined enum value throws. Duplicates collapse
        /// through the set. The result follows the order of Enum.GetValues rather than the request
        /// order, and Resource is left out when UseContracts is false.
        /// </summary>
        private List<MapType> GetSelectedTypes(List<MapType> selectedMapTypes)
        {
            if (selectedMapTypes == null || selectedMapTypes.Count == 0)
            {
                return [];
            }

            var requestedTypes = new HashSet<MapType>();

            foreach (var mapType in selectedMapTypes)
            {
                if (mapType == MapType.NotProcessable)
                {
                    continue;
                }

                if (!Enum.IsDefined(typeof(MapType), mapType))
                {
                    throw new ArgumentException($"Unsupported MapType value '{mapType}'.", nameof(selectedMapTypes));
                }

                requestedTypes.Add(mapType);
            }

            var orderedSelection = new List<MapType>();

            foreach (var mapType in Enum.GetValues<MapType>())
            {
                if (mapType == MapType.NotProcessable || !requestedTypes.Contains(mapType))
                {
                    continue;
                }

                if (!UseContracts && mapType == MapType.Resource)
                {
                    continue;
                }

                orderedSelection.Add(mapType);
            }

            return orderedSelection;
        }

        /// <summary>
        /// Returns the name of the filter's MapifyField. Without an id, or when there is neither a
        /// cached name nor a field context, it returns an empty string. A missing field is cached
        /// as an empty string, so later calls skip the lookup. When the cache is null nothing is
        /// stored.
        /// </summary>
        private string ResolveMapifyFieldName(Filter filter)
        {
            if (!filter.MapifyFieldId.HasValue)
            {
                return string.Empty;
            }

            if (_mapifyFieldNamesById != null)
            {
                if (_mapifyFieldNamesById.TryGetValue(filter.MapifyFieldId.Value, out var cachedName))
                {
                    return cachedName;
                }
            }

            if (_repositoryMapifyFieldsContext == null)
            {
                return string.Empty;
            }

            var mapifyField = _repositoryMapifyFieldsContext.SelectById(filter.MapifyFieldId.Value);
            var resolvedName = mapifyField?.Name ?? string.Empty;

            if (_mapifyFieldNamesById != null)
            {
                _mapifyFieldNamesById[filter.MapifyFieldId.Value] = resolvedName;
            }

            return resolvedName;
        }

        /// <summary>
        /// True only when the filter has a MapifyFieldId and that id equals the id of the field
        /// named "ExactMatch". If that field cannot be found, no filter counts as ExactMatch.
        /// </summary>
        private bool IsExactMatchFilter(Filter filter)
        {
            if (!filter.MapifyFieldId.HasValue)
            {
                return false;
            }

            var exactMatchMapifyFieldId = GetExactMatchMapifyFieldId();
            if (!exactMatchMapifyFieldId.HasValue)
            {
                return false;
            }

            return filter.MapifyFieldId.Value == exactMatchMapifyFieldId.Value;
        }

        /// <summary>
        /// Looks up the field named "ExactMatch" once and caches its id. A failed lookup caches
        /// nothing, so it is retried on the next call. A successful lookup also stores the field's
        /// name in the name cache.
        /// </summary>
        private int? GetExactMatchMapifyFieldId()
        {
            if (_exactMatchMapifyFieldId.HasValue)
            {
                return _exactMatchMapifyFieldId.Value;
            }

            if (_repositoryMapifyFieldsContext == null)
            {
                return null;
            }

            var mapifyField = _repositoryMapifyFieldsContext.SelectByName("ExactMatch");
            if (mapifyField == null)
            {
                return null;
            }

            _exactMatchMapifyFieldId = mapifyField.MapifyFieldId;

            if (_mapifyFieldNamesById != null)
            {
                _mapifyFieldNamesById[mapifyField.MapifyFieldId] = mapifyField.Name ?? string.Empty;
            }

            return _exactMatchMapifyFieldId.Value;
        }

        private string BuildExactMatchSql(Filter filter, List<string> parameters)
        {
            // The map type is shared instance state that must be set before this filter is
            // translated; without it there is no column to compare, so the method throws.
            if (!_currentFilterMapType.HasValue)
            {
                throw new InvalidOperationException("ExactMatch repository filters require an active map type context.");
            }

            var mathematicalOperator = GetMathematicalOperator(filter.MathematicalOperatorId);
            var ids = GetExactMatchIdsForCurrentMapType(filter, mathematicalOperator, _currentFilterMapType);
            var entityIdColumn = Aliases[_currentFilterMapType.Value] + "." + ColumnNames[_currentFilterMapType.Value];

            if (IsNotInExactMatchOperator(mathematicalOperator))
            {
                if (ids.Count == 0)
                {
                    return "(1 = 1)";
                }

                return $"({entityIdColumn} NOT IN ({JoinExactMatchParameters(ids, parameters)}))";
            }

            if (IsInExactMatchOperator(mathematicalOperator))
            {
                if (ids.Count == 0)
                {
                    return "(1 = 0)";
                }

                return $"({entityIdColumn} IN ({JoinExactMatchParameters(ids, parameters)}))";
            }

            if (ids.Count == 0)
            {
                return IsNotEqualsExactMatchOperator(mathematicalOperator)
                    ? "(1 = 1)"
                    : "(1 = 0)";
            }

            // The id is formatted with the invariant culture and registered through Parameterize.
            // The returned placeholder name is what goes into the SQL.
            var parameterName = Parameterize(ids[0].ToString(CultureInfo.InvariantCulture), parameters);
            var comparisonOperator = IsNotEqualsExactMatchOperator(mathematicalOperator) ? "<>" : "=";

            return $"({entityIdColumn} {comparisonOperator} {parameterName})";
        }

        /// <summary>
        /// Registers a parameter for each id that GetExactMatchIdsForCurrentMapType returns, in
        /// that order, without building any SQL. When there are no ids, no parameters are added.
        /// </summary>
        private void ParameterizeExactMatchFilter(Filter filter, MathematicalOperator mathematicalOperator, List<string> parameters, MapType? currentMapType)
        {
            var ids = GetExactMatchIdsForCurrentMapType(filter, mathematicalOperator, currentMapType);

            foreach (var id in ids)
            {
                Parameterize(id.ToString(CultureInfo.InvariantCulture), parameters);
            }
        }

        /// <summary>
        /// With no current map type, the distinct ids across all tuples are returned; otherwise
        /// only the ids whose tuple map type matches. For example, tuples (3, A), (3, B) and (4, A)
        /// give [3, 4] with no type, and [3, 4] for A.
        /// </summary>
        private List<int> GetExactMatchIdsForCurrentMapType(Filter filter, MathematicalOperator mathematicalOperator, MapType? currentMapType)
        {
            var tuples = ParseExactMatchTuples(filter, mathematicalOperator);

            if (!currentMapType.HasValue)
            {
                return [.. tuples.Select(tuple => tuple.Id).Distinct()];
            }

            return [.. tuples
                .Where(tuple => tuple.MapType == currentMapType.Value)
                .Select(tuple => tuple.Id)
                .Distinct()];
        }

        /// <summary>
        /// A blank value gives no tuples. IN and NOT IN require a JSON array and drop duplicate
        /// tuples; other operators parse one tuple. Only JsonException is wrapped into
        /// ArgumentException, so the array-shape ArgumentException passes through as it is.
        /// </summary>
        private static List<(int Id, MapType MapType)> ParseExactMatchTuples(Filter filter, MathematicalOperator mathematicalOperator)
        {
            if (string.IsNullOrWhiteSpace(filter.Value))
            {
                return [];
            }

            try
            {
                var token = JToken.Parse(filter.Value);

                if (IsInExactMatchOperator(mathematicalOperator) || IsNotInExactMatchOperator(mathematicalOperator))
                {
                    if (token is not JArray array)
                    {
                        throw new ArgumentException("ExactMatch In filters must use JSON arrays of tuples.", nameof(filter));
                    }

                    return [.. array.Select(ParseExactMatchTuple).Distinct()];
                }

                return [ParseExactMatchTuple(token)];
            }
            catch (JsonException jsonException)
            {
                throw new ArgumentException("ExactMatch filter values must be valid JSON tuples.", nameof(filter), jsonException);
            }
        }
    }
}
