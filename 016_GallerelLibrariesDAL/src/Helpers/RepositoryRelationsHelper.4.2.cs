/*
 * Defines which map types may relate to which, and turns a relation search into one T-SQL batch
 * that works over temp tables. The static methods return the fixed edge list, the map types those
 * edges touch, and all map types; in each, ServiceContract appears only when contracts are used.
 * BuildPagedSearchQuery builds the batch. It creates the working tables and seeds #DiscoveredNodes
 * from a filter query per type. It then either walks the selected relations level by level in a
 * WHILE loop over frontier tables, or inserts relations computed in memory, and finally appends
 * materialization, paging, count and relation queries. Every statement reads or writes the shared
 * temp tables, so their order in the batch matters.
 */
using System.Collections.Immutable;
using System.Data;
using Dapper;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Helpers;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    // Defines allow path/relation in the model
    // For later graph traversal: (FromMapType, ToMapType) describes an edge 
    // The selected relation is simply a match against the tuple pair.

    /// <summary>
	/// Returns the structure of the map types.
	/// The return list is in a specified order to ensure consistency between calls.
	/// </summary>
    public static ImmutableList<(MapType, MapType)> GetDefaultRelations(bool useContracts)
    {
        // Sixteen base edges; each is directed From→To, and the tuple order here is the order that
        // callers filtering this list will preserve.
        List<(MapType FromMapType, MapType ToMapType)> relations =
        [
            (MapType.Location, MapType.Endpoint),
            (MapType.Endpoint, MapType.MsgDefinition),
            (MapType.MsgDefinition, MapType.InterchangeProcessType),
            (MapType.InterchangeProcessType, MapType.ServiceInstance),
            (MapType.InterchangeProcessType, MapType.Activity),
            (MapType.MsgDefinition, MapType.Service),
            (MapType.Service, MapType.ServiceOperation),
            // MessageFlow specific is and FlowSegments
            (MapType.MessageFlow, MapType.FlowSegment),
            (MapType.FlowSegment, MapType.Activity),
            // We handle different things for the LatestStates
            (MapType.LatestStateLocation, MapType.LatestEndpointHealthStatus),
            (MapType.LatestStateLocation, MapType.LatestLocationHealthStatus),
            (MapType.LatestStateLocation, MapType.LatestLocationActivityHealthStatus),
            (MapType.LatestStateMessageFlow, MapType.MessageFlow),
            (MapType.LatestStateMessageFlow, MapType.LatestStateLocation),
            (MapType.LatestStateServiceInstance, MapType.LatestLocationActivityHealthStatus),
            (MapType.LatestStateServiceInstance, MapType.ServiceInstance),
        ];

        // Depending on search-type, we should not accept return Contract relations.
        if (useContracts)
        {
            // Add new edges
            relations.AddRange(
            [
                (MapType.ServiceContract, MapType.MsgDefinition),
                (MapType.ServiceContract, MapType.Endpoint),
                (MapType.ServiceContract, MapType.InterchangeProcessType),
                (MapType.ServiceContract, MapType.ProcessingContext)
            ]);
        }

        // Each call builds a fresh list, and the immutable copy keeps callers from changing the
        // shared edge order; with contracts the list holds 20 edges, the four ServiceContract
        // edges last.
        return relations.ToImmutableList();
    }

    /// <summary>
    /// Flattens every edge into its two endpoints and removes repeats with Distinct, which keeps
    /// first-seen order, so the result starts Location, Endpoint, MsgDefinition,
    /// InterchangeProcessType and so on. ServiceContract shows up only through the contract edges,
    /// so it is present only when useContracts is true.
    /// </summary>
    public static ImmutableList<MapType> GetDefaultSelectedMapTypes(bool useContracts)
    {
        var selectedMapTypes = GetDefaultRelations(useContracts)
            .SelectMany(tpl => new List<MapType> { tpl.Item1, tpl.Item2 }).Distinct().ToImmutableList();

        return selectedMapTypes;
    }

    /// <summary>
    /// Unlike GetDefaultSelectedMapTypes, this returns every enum value in declaration order,
    /// including types that no edge in GetDefaultRelations touches.
    /// </summary>
    public static ImmutableList<MapType> GetAllMapTypes(bool useContracts)
    {
        // Return all Maptypes, ServiceContract only when contracts are used
        var allMapTypes = Enum.GetValues<MapType>()
            .Where(e => e != MapType.ServiceContract || useContracts).ToImmutableList();

        return allMapTypes;
    }

    /// <summary>
    /// Assembles the whole search as one batch of SQL statements; each Build* helper returns a
    /// fragment that relies on the temp tables created by the first fragment.
    /// </summary>
    private string BuildPagedSearchQuery(ISearchMapRelationsParameters parameters, List<MapType> selectedTypes,
        List<(MapType FromMapType, MapType ToMapType)> selectedRelations, List<FilterGroup> filterGroups, bool hasFilters)
    {
        // Relations are only walked when the caller asks for related items and there are filters;
        // without filters every node is already a seed, so nothing is expanded.
        var includeRelations = parameters.IncludeRelated && hasFilters;
        // Seed depth marks the seeds: 0 when filtered, -1 otherwise. The frontier seed step later
        // selects seeds by this value, and that step only runs when filters exist.
        var visibleDepth = hasFilters
            ? 0
            : -1;
        // A negative SearchDepth is treated as 0, which skips the discovery loop below.
        var searchDepth = Math.Max(parameters.SearchDepth, 0);
        var pagingSettings = GetPagingSettings(parameters);
        var requestedPage = pagingSettings.Page;
        var requestedPageSize = pagingSettings.PageSize;
        // Page numbers of 0 or less fall back to the first page.
        var effectivePage = requestedPage > 0 ? requestedPage : 1;
        // A page size of 0 or less means no limit; for example, page 1 with size 0 returns every
        // eligible node on one page.
        var effectivePageSize = requestedPageSize > 0 ? requestedPageSize : int.MaxValue;
        // Keeps the order of RelationStructure rather than the caller's order, so candidate
        // statements are emitted in a stable sequence; selected relations that are not in
        // RelationStructure are dropped here.
        var orderedSelectedRelations = this.RelationStructure
            .Where(selectedRelations.Contains)
            .ToList();
        var statements = new List<string> { BuildWorkingTableDeclarationsSql() };

        // One seed id query per selected type; ToDictionary throws if selectedTypes holds the same
        // type twice.
        var seedQueries = selectedTypes.ToDictionary(
            mapType => mapType,
            mapType => this.BuildSeedIdQuery(
                mapType,
                filterGroups,
                this._filterParameters));

        // Every seed row is inserted with the chosen seed depth, whether or not relations are
        // walked later.
        foreach (var (mapType, idQuery) in seedQueries)
        {
            statements.Add(BuildDiscoveredNodeInsertSql(mapType, idQuery, visibleDepth));
        }

        if (includeRelations)
        {
            // Copies the seeds into #Frontier and #SeenStates as the starting states of the walk.
            foreach (var mapType in seedQueries.Keys)
            {
                statements.Add(BuildFrontierSeedInsertSql(mapType, visibleDepth));
            }

            // The loop needs both a positive depth and at least one selected edge in
            // RelationStructure; otherwise only the seeds remain.
            if (searchDepth > 0 && orderedSelectedRelations.Count > 0)
            {
                statements.Add(BuildExpandedDiscoveryLoopSql(
                    orderedSelectedRelations,
                    selectedTypes.ToHashSet(),
                    parameters.SearchDepth,
                    parameters.AllowBackwardsTraversal));
            }
        }
        else
        {
            // Without expansion, relations are worked out in memory from the selected types and
            // relations, and each result becomes its own insert into #DiscoveredRelations.
            var discoveredNeighbors = FindFilteredOnlyEffectiveRelations(selectedTypes, selectedRelations);

            foreach (var (source, target, path) in discoveredNeighbors)
            {
                statements.Add(BuildDiscoveredRelationInsertSql(source, target, path));
            }
        }

        // These steps must follow discovery: eligible nodes are built from what was discovered,
        // paging works on eligible nodes, and the final queries read the paged results.
        statements.Add(BuildEligibleNodeMaterializationSql(parameters.OnlyWithRelations));
        statements.Add(BuildPagedNodeMaterializationSql(selectedTypes, effectivePage, effectivePageSize));

        statements.AddRange(BuildPagedSelectionQueries(selectedTypes));
        statements.Add(BuildTotalCountQuerySql());
        statements.Add(BuildPagedRelationQuerySql());

        // Helpers may return empty fragments, and these are left out so the batch has no blank
        // statements.
        return string.Join("\n\n", statements.Where(statement => !string.IsNullOrWhiteSpace(statement)));
    }

    /// <summary>
    /// Only the concrete SearchMapRelationsParameters carries paging values; any other
    /// implementation gets page 1 with the default item count.
    /// </summary>
    private static (int Page, int PageSize) GetPagingSettings(ISearchMapRelationsParameters parameters)
    {
        if (parameters is SearchMapRelationsParameters defaultParameters)
        {
            return (defaultParameters.Page, defaultParameters.NumberOfItems);
        }

        return (1, SearchMapRelationsParameters.DefaultNumberOfItems);
    }

    /// <summary>
    /// Drops and recreates every working table so the batch can run again on the same connection.
    /// #DiscoveredNodes and #DiscoveredRelations have only nonunique indexes and may hold repeated
    /// rows. The frontier and state tables are keyed on the full walk state (current node, last
    /// visible node, depth, direction lock). #CandidateStates uses IGNORE_DUP_KEY, so duplicate
    /// candidate rows from different edges are silently skipped instead of failing the insert.
    /// </summary>
    private static string BuildWorkingTableDeclarationsSql()
    {
        return """
DROP TABLE IF EXISTS #DiscoveredNodes;
DROP TABLE IF EXISTS #EligibleNodes;
DROP TABLE IF EXISTS #DiscoveredRelations;
DROP TABLE IF EXISTS #Frontier;
DROP TABLE IF EXISTS #NextFrontier;
DROP TABLE IF EXISTS #SeenStates;
DROP TABLE IF EXISTS #CandidateStates;
DROP TABLE IF EXISTS #PagedNodeCandidates;
DROP TABLE IF EXISTS #PagedNodes;

CREATE TABLE #DiscoveredNodes (
    [Type] INT NOT NULL,
    [Id] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    INDEX IX_DiscoveredNodes_TypeId NONCLUSTERED ([Type], [Id])
);

CREATE TABLE #EligibleNodes (
    [Type] INT NOT NULL,
    [Id] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    PRIMARY KEY ([Type], [Id])
);

CREATE TABLE #DiscoveredRelations (
    [Id] INT NOT NULL,
    [Type] INT NOT NULL,
    [OtherId] INT NOT NULL,
    [OtherType] INT NOT NULL,
    [RelationType] INT NOT NULL,
    INDEX IX_DiscoveredRelations_TypeId NONCLUSTERED ([Type], [Id]),
    INDEX IX_DiscoveredRelations_OtherTypeId NONCLUSTERED ([OtherType], [OtherId])
);

CREATE TABLE #Frontier (
    [CurrentType] INT NOT NULL,
    [CurrentId] INT NOT NULL,
    [LastVisibleType] INT NOT NULL,
    [LastVisibleId] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [DirectionLock] TINYINT NOT NULL,
    PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
);

CREATE TABLE #NextFrontier (
    [CurrentType] INT NOT NULL,
    [CurrentId] INT NOT NULL,
    [LastVisibleType] INT NOT NULL,
    [LastVisibleId] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [DirectionLock] TINYINT NOT NULL,
    PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
);

CREATE TABLE #SeenStates (
    [CurrentType] INT NOT NULL,
    [CurrentId] INT NOT NULL,
    [LastVisibleType] INT NOT NULL,
    [LastVisibleId] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [DirectionLock] TINYINT NOT NULL,
    PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
);

CREATE TABLE #CandidateStates (
    [CurrentType] INT NOT NULL,
    [CurrentId] INT NOT NULL,
    [LastVisibleType] INT NOT NULL,
    [LastVisibleId] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [DirectionLock] TINYINT NOT NULL,
    [SourceVisibleType] INT NOT NULL,
    [SourceVisibleId] INT NOT NULL,
    [ReachedVisible] BIT NOT NULL
);

CREATE CLUSTERED INDEX IX_CandidateStates_State ON #CandidateStates ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock]);
CREATE UNIQUE NONCLUSTERED INDEX IX_CandidateStates_UniqueRow ON #CandidateStates ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock], [SourceVisibleType], [SourceVisibleId], [ReachedVisible]) WITH (IGNORE_DUP_KEY = ON);
CREATE NONCLUSTERED INDEX IX_CandidateStates_ReachedVisible ON #CandidateStates ([ReachedVisible]) INCLUDE ([CurrentType], [CurrentId], [VisibleDepth], [SourceVisibleType], [SourceVisibleId]);

CREATE TABLE #PagedNodeCandidates (
    [Type] INT NOT NULL,
    [Id] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    PRIMARY KEY ([Type], [Id])
);

CREATE TABLE #PagedNodes (
    [Type] INT NOT NULL,
    [Id] INT NOT NULL,
    [VisibleDepth] INT NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    PRIMARY KEY ([Type], [Id])
);

DECLARE @TotalEligibleNodeCount BIGINT = 0;
""";
    }

    /// <summary>
    /// The id query is wrapped as a derived table named Seed, so it must return a column named Id;
    /// the type and depth are inlined as constants.
    /// </summary>
    private string BuildDiscoveredNodeInsertSql(MapType mapType, string idQuery, int visibleDepth)
    {
        return $"""
INSERT INTO {DiscoveredNodesTableName} ([Type], [Id], [VisibleDepth])
SELECT {(int)mapType}, Seed.[Id], {visibleDepth}
FROM (
{IndentSql(idQuery)}
) Seed;
""";
    }

    private string BuildFrontierSeedInsertSql(MapType mapType, int visibleDepth)
    {
        // A seed state starts at its own node, which is also its last visible node, at depth 0
        // with direction lock 0 (no direction fixed yet).
        var seedStateQuery = $"""
                              SELECT
                                  {(int)mapType} AS [CurrentType],
                                  Seed.[Id] AS [CurrentId],
                                  {(int)mapType} AS [LastVisibleType],
                                  Seed.[Id] AS [LastVisibleId],
                                  0 AS [VisibleDepth],
                                  0 AS [DirectionLock]
                                  FROM {DiscoveredNodesTableName} Seed
                                  WHERE Seed.[Type] = {(int)mapType}
                                    AND Seed.[VisibleDepth] = {visibleDepth}
                              """;

        // The same rows go into #SeenStates as well as #Frontier, so the walk never re-enters a
        // seed's starting state.
        return $"""
INSERT INTO {FrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
{seedStateQuery};

INSERT INTO {SeenStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
{seedStateQuery};
""";
    }

    /// <summary>
    /// Emits a breadth-first walk: each pass expands every frontier state along every selected
    /// edge, records nodes and relations that reached a visible node, and makes the unseen new
    /// states the next frontier. The loop stops once a pass yields no state that is not already in
    /// #SeenStates.
    /// </summary>
    private string BuildExpandedDiscoveryLoopSql(
        List<(MapType From, MapType To)> orderedSelectedRelations,
        HashSet<MapType> selectedTypeSet,
        int maxVisibleDepth,
        bool allowBackwardsTraversal)
    {
        var candidateQueries = new List<string>();

        // Per edge, forward steps land on edge.To and backward steps on edge.From, so selection is
        // checked for each end separately.
        foreach (var edge in orderedSelectedRelations)
        {
            candidateQueries.Add(BuildCandidateInsertSql(
                edge,
                selectedTypeSet.Contains(edge.To),
                selectedTypeSet.Contains(edge.From),
                maxVisibleDepth,
                allowBackwardsTraversal));
        }

        // Nodes and relations are taken from every visible candidate, including ones whose state
        // was already seen, so #DiscoveredNodes can gain repeated rows. Seen states are recorded
        // before the frontier is replaced, so a state is expanded at most once.
        return $"""
WHILE EXISTS (SELECT 1 FROM {FrontierTableName})
BEGIN
    DELETE FROM {CandidateStatesTableName};

{IndentSql(string.Join("\n\n", candidateQueries))}

    DELETE FROM {NextFrontierTableName};

    INSERT INTO {NextFrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
    SELECT DISTINCT
        Candidate.[CurrentType],
        Candidate.[CurrentId],
        Candidate.[LastVisibleType],
        Candidate.[LastVisibleId],
        Candidate.[VisibleDepth],
        Candidate.[DirectionLock]
    FROM {CandidateStatesTableName} Candidate
    WHERE NOT EXISTS (
        SELECT 1
        FROM {SeenStatesTableName} Seen
        WHERE Seen.[CurrentType] = Candidate.[CurrentType]
          AND Seen.[CurrentId] = Candidate.[CurrentId]
          AND Seen.[LastVisibleType] = Candidate.[LastVisibleType]
          AND Seen.[LastVisibleId] = Candidate.[LastVisibleId]
          AND Seen.[VisibleDepth] = Candidate.[VisibleDepth]
          AND Seen.[DirectionLock] = Candidate.[DirectionLock]
    );

    INSERT INTO {DiscoveredNodesTableName} ([Type], [Id], [VisibleDepth])
    SELECT DISTINCT
        Candidate.[CurrentType],
        Candidate.[CurrentId],
        Candidate.[VisibleDepth]
    FROM {CandidateStatesTableName} Candidate
    WHERE Candidate.[ReachedVisible] = 1;

    INSERT INTO {DiscoveredRelationsTableName} ([Id], [Type], [OtherId], [OtherType], [RelationType])
    SELECT DISTINCT
        Candidate.[SourceVisibleId],
        Candidate.[SourceVisibleType],
        Candidate.[CurrentId],
        Candidate.[CurrentType],
        16
    FROM {CandidateStatesTableName} Candidate
    WHERE Candidate.[ReachedVisible] = 1;

    INSERT INTO {SeenStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
    SELECT
        NextState.[CurrentType],
        NextState.[CurrentId],
        NextState.[LastVisibleType],
        NextState.[LastVisibleId],
        NextState.[VisibleDepth],
        NextState.[DirectionLock]
    FROM {NextFrontierTableName} NextState;

    DELETE FROM {FrontierTableName};

    INSERT INTO {FrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
    SELECT
        NextState.[CurrentType],
        NextState.[CurrentId],
        NextState.[LastVisibleType],
        NextState.[LastVisibleId],
        NextState.[VisibleDepth],
        NextState.[DirectionLock]
    FROM {NextFrontierTableName} NextState;
END
""";
    }

    /// <summary>
    /// Turns one edge into an insert of next states. Example: frontier state at Endpoint 5
    /// (visible, depth 0) and edge Endpoint→MsgDefinition reaching MsgDefinition 9. If
    /// MsgDefinition is selected, the new state has last visible MsgDefinition 9, depth 1, source
    /// Endpoint 5 and ReachedVisible 1. If it is not selected, last visible stays Endpoint 5 at
    /// depth 0, so the walk passes through the hidden node.
    /// </summary>
    private string BuildCandidateInsertSql(
        (MapType From, MapType To) edge,
        bool forwardNextTypeIsSelected,
        bool backwardNextTypeIsSelected,
        int maxVisibleDepth,
        bool allowBackwardsTraversal)
    {
        var allowBackwardsTraversalValue = allowBackwardsTraversal ? 1 : 0;
        // A step is visible only if the next type is selected and the next node is not the last
        // visible node, so stepping straight back to where the walk came from never counts as a
        // new hit.
        var nextIsVisibleExpression = """
                                      CASE
                                          WHEN TraversalPair.[NextTypeIsSelected] = 0 THEN 0
                                          WHEN TraversalPair.[LastVisibleType] = TraversalPair.[NextType] AND TraversalPair.[LastVisibleId] = TraversalPair.[NextId] THEN 0
                                          ELSE 1
                                      END
                                      """;
        // Visible steps move the last visible node forward; hidden steps keep it, so relations
        // always link visible nodes.
        var nextTypeExpression = $"CASE WHEN {nextIsVisibleExpression} = 1 THEN TraversalPair.[NextType] ELSE TraversalPair.[LastVisibleType] END";
        var nextIdExpression = $"CASE WHEN {nextIsVisibleExpression} = 1 THEN TraversalPair.[NextId] ELSE TraversalPair.[LastVisibleId] END";
        // Depth counts only visible steps, so hidden intermediate nodes do not use up search
        // depth.
        var nextDepthExpression = $"TraversalPair.[VisibleDepth] + CASE WHEN {nextIsVisibleExpression} = 1 THEN 1 ELSE 0 END";
        // When backward traversal is allowed the lock stays 0. Otherwise the first step fixes the
        // lock to that pair's DirectionValue, and later steps keep it.
        var nextDirectionLockExpression =
            $"CASE WHEN {allowBackwardsTraversalValue} = 1 THEN 0 WHEN TraversalPair.[DirectionLock] = 0 THEN TraversalPair.[DirectionValue] ELSE TraversalPair.[DirectionLock] END";
        // The traversal query must return NextType, NextId, LastVisibleType, LastVisibleId,
        // VisibleDepth, DirectionLock, DirectionValue and NextTypeIsSelected, because the
        // expressions above read those columns.
        var traversalPairsQuery = BuildTraversalPairsQuery(
            edge,
            forwardNextTypeIsSelected,
            backwardNextTypeIsSelected,
            maxVisibleDepth,
            allowBackwardsTraversal);

        // The source columns take the previous last visible node, which becomes the Id side of the
        // relation the loop records when ReachedVisible is 1.
        return $"""
INSERT INTO {CandidateStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock], [SourceVisibleType], [SourceVisibleId], [ReachedVisible])
SELECT
    TraversalPair.[NextType],
    TraversalPair.[NextId],
    {nextTypeExpression},
    {nextIdExpression},
    {nextDepthExpression},
    {nextDirectionLockExpression},
    TraversalPair.[LastVisibleType],
    TraversalPair.[LastVisibleId],
    {nextIsVisibleExpression}
FROM (
{IndentSql(traversalPairsQuery)}
) TraversalPair;
""";
    }
}
